namespace zalvitia
{
    public partial class ModelSaving
    {
        /// <summary>
        /// From now on, saving the session's model document in SolidWorks (save or save-as) saves
        /// the model to its .mph file.
        /// </summary>
        internal void WatchRennetorModelDoc()
        {
            SetRennetorModelDocEvents(true);
        }
    }
}
