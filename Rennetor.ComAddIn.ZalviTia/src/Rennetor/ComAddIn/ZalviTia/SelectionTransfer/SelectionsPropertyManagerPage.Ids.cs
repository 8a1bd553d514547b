namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPage
    {
        /// <summary>
        /// Id of the list of selection names, for the handler's callbacks.
        /// </summary>
        public int GetSelectionListID()
        {
            return _SelectionTransferListID;
        }

        /// <summary>
        /// Id of the "generate material selections" checkbox, for the handler's callbacks.
        /// </summary>
        public int GetGenerateMaterialSelectionsCheckBoxId()
        {
            return _CheckBoxID_GenerateMaterialSelections;
        }
    }
}
