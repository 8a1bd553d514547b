using SolidWorks.Interop.sldworks;

namespace Rennetor.ComAddIn.ZalviTia
{
    internal partial class SelectionHandler
    {
        private bool _selectionEventsAttached;

        /// <summary>
        /// Hooks the document's selection notifies to the handlers of this class; a second call
        /// while attached does nothing.
        /// </summary>
        private void AttachSelectionEvents()
        {
            if (_selectionEventsAttached)
                return;

            var partDoc = _rennetorModelDoc as PartDoc;
            if (partDoc != null)
            {
                partDoc.UserSelectionPreNotify += PreSelectionEventHandler;
                partDoc.UserSelectionPostNotify += PostSelectionEventHandler;
                partDoc.ClearSelectionsNotify += ClearSelectionEventHandler;
                partDoc.NewSelectionNotify += SelectEventHandler;
            }
            var assemblyDoc = _rennetorModelDoc as AssemblyDoc;
            if (assemblyDoc != null)
            {
                assemblyDoc.UserSelectionPreNotify += PreSelectionEventHandler;
                assemblyDoc.UserSelectionPostNotify += PostSelectionEventHandler;
                assemblyDoc.ClearSelectionsNotify += ClearSelectionEventHandler;
                assemblyDoc.NewSelectionNotify += SelectEventHandler;
            }
            _selectionEventsAttached = true;
        }

        private void DetachSelectionEvents()
        {
            if (!_selectionEventsAttached)
                return;

            var partDoc = _rennetorModelDoc as PartDoc;
            if (partDoc != null)
            {
                partDoc.UserSelectionPreNotify -= PreSelectionEventHandler;
                partDoc.UserSelectionPostNotify -= PostSelectionEventHandler;
                partDoc.ClearSelectionsNotify -= ClearSelectionEventHandler;
                partDoc.NewSelectionNotify -= SelectEventHandler;
            }
            var assemblyDoc = _rennetorModelDoc as AssemblyDoc;
            if (assemblyDoc != null)
            {
                assemblyDoc.UserSelectionPreNotify -= PreSelectionEventHandler;
                assemblyDoc.UserSelectionPostNotify -= PostSelectionEventHandler;
                assemblyDoc.ClearSelectionsNotify -= ClearSelectionEventHandler;
                assemblyDoc.NewSelectionNotify -= SelectEventHandler;
            }
            _selectionEventsAttached = false;
        }
    }
}
