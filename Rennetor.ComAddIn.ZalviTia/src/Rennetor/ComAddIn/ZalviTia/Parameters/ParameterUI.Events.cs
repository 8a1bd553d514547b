/*
 * Hooks the SolidWorks application's file-open and file-new events, and the selection events of
 * the active part or assembly. The _StartupEventsAttached flag keeps the file events from being
 * subscribed twice. _selectionEventsDoc remembers which document holds the selection handlers, so
 * detaching reaches that document even after another one has become active.
 */
using SolidWorks.Interop.sldworks;

namespace Rennetor.ComAddIn.ZalviTia.Parameters
{
    public partial class ParameterUI
    {
        private bool _StartupEventsAttached;
        private IModelDoc2 _selectionEventsDoc;

        /// <summary>
        /// Opening or creating a document runs FileOpenPostNotify / OnFileNew.
        /// </summary>
        private void AttachStartupEvents()
        {
            // The events are declared on the SldWorks class; when SwApp is not that class, nothing
            // is attached and the flag stays false.
            var sldWorks = SwApp as SldWorks;
            if (sldWorks == null || _StartupEventsAttached)
                return;
            sldWorks.FileOpenPostNotify += FileOpenPostNotify;
            sldWorks.FileNewNotify2 += OnFileNew;
            _StartupEventsAttached = true;
        }

        private void DetachStartupEvents()
        {
            var sldWorks = SwApp as SldWorks;
            if (sldWorks == null || !_StartupEventsAttached)
                return;
            sldWorks.FileOpenPostNotify -= FileOpenPostNotify;
            sldWorks.FileNewNotify2 -= OnFileNew;
            _StartupEventsAttached = false;
        }

        /// <summary>
        /// New selections in the active document reach OnNewSelectionInSWDoc.
        /// </summary>
        private void AttachSWDocSelectionEvent()
        {
            // Detaching first means that repeated calls leave handlers on one document only, the
            // current one.
            DetachSWDocSelectionEvent();
            var doc = SwApp.ActiveDoc as IModelDoc2;
            var partDoc = doc as PartDoc;
            if (partDoc != null)
                partDoc.NewSelectionNotify += OnNewSelectionInSWDoc;
            var assemblyDoc = doc as AssemblyDoc;
            if (assemblyDoc != null)
                assemblyDoc.NewSelectionNotify += OnNewSelectionInSWDoc;
            // Stored even for a drawing or a null document, in which case no handler was attached
            // and the later detach does nothing.
            _selectionEventsDoc = doc;
        }

        private void DetachSWDocSelectionEvent()
        {
            var partDoc = _selectionEventsDoc as PartDoc;
            if (partDoc != null)
                partDoc.NewSelectionNotify -= OnNewSelectionInSWDoc;
            var assemblyDoc = _selectionEventsDoc as AssemblyDoc;
            if (assemblyDoc != null)
                assemblyDoc.NewSelectionNotify -= OnNewSelectionInSWDoc;
            _selectionEventsDoc = null;
        }
    }
}
