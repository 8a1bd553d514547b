/*
 * Connects and disconnects the pre-selection, post-selection, clear-selections and new-selection
 * notifies of the RENNETOR part or assembly document to this class's handlers.
 * _SelectionEventsAttached guards both directions, so the set is added or removed exactly once per
 * change of state. Attach is internal and Detach is private, so unhooking is only done from inside
 * this class.
 */
using SolidWorks.Interop.sldworks;

namespace Rennetor.ComAddIn.ZalviTia
{
    internal partial class SelectionHandler
    {
        /// <summary>
        /// Hooks the document's selection notifies to the handlers of this class; a second call
        /// while attached does nothing. The add-in attaches them when it makes the handler, so
        /// picks in SolidWorks reach the simulation side.
        /// </summary>
        internal void AttachSelectionEvents()
        {
            // The flag is checked before any cast, and no view is needed, unlike the rendering
            // events.
            if (_SelectionEventsAttached)
                return;

            // A document that is neither a part nor an assembly matches neither branch, so no
            // notify is hooked, yet the flag below is still set.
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
            // Set only after both branches, so DetachSelectionEvents removes exactly the handlers
            // that were added here.
            _SelectionEventsAttached = true;
        }

        private void DetachSelectionEvents()
        {
            // Without a matching attach, there is nothing to remove.
            if (!_SelectionEventsAttached)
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
            // Cleared so that AttachSelectionEvents can hook the same document again.
            _SelectionEventsAttached = false;
        }
    }
}
