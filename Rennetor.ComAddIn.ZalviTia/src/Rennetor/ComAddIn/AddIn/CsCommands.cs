using System;

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Calls from the CAD add-in into the simulation desktop. The simulation side assigns each
    /// delegate when its desktop starts; an unassigned one means the desktop is not running.
    /// </summary>
    public static class CsCommands
    {
        public static Action<float> SetWorldScale { get; set; }
        public static Action<string, int, int, int, int> SetReservedArea { get; set; }
        public static Func<string, bool> RenderScene { get; set; }
        public static Action<string> RenderDecorations { get; set; }
        public static Action<string> RepaintNotify { get; set; }
        public static Action<string> DestroyNotify { get; set; }
        public static Action<string> ChangeMeshViewState { get; set; }
        public static Func<string> GetRennetorVersion { get; set; }
        public static Action ClearSelection { get; set; }

        /// <summary>
        /// Vertex, edge, face and solid ids picked in the CAD view, each a space-separated list;
        /// returns the simulation side's verdict ("select", ...).
        /// </summary>
        public static Func<string, string, string, string, string> SwSetSelection { get; set; }

        /// <summary>
        /// Calls from the simulation desktop that the CAD add-in answers.
        /// </summary>
        public static class CsCallbackCommands
        {
            /// <summary>
            /// Asks the add-in how the CAD files are stored with the .mph file given; returns
            /// "Cancel" or "".
            /// </summary>
            public static Func<string, object> PromptForStorage { get; set; }
        }
    }

    /// <summary>
    /// Highlight kinds the simulation side sends with HIGHLIGHTSELECTED.
    /// </summary>
    public enum MgdMarkType
    {
        initial_mark,
        projection_dest_mark,
        pair_mark,
        union_mark,
        pair_and_freeze_mark,
        freezepoint,
        projection_source_mark
    }
}

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Ids of the simulation desktop's modeler.
    /// </summary>
    public static class modeler
    {
        /// <summary>
        /// Entries of the documents-visibility combo box: show the simulation documents or the original CAD documents.
        /// </summary>
        public enum DlgDocsVisibilityComboBoxIndex
        {
            VIS_RENNETOR,
            VIS_ORIGINAL
        }
    }
}
