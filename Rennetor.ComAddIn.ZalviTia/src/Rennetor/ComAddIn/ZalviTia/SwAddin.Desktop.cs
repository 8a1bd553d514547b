using System;
using System.IO;
using System.Linq;

using SolidWorks.Interop.sldworks;

using Rennetor.ComAddIn.AddIn.DesktopHostHandling;
using Rennetor.ComAddIn.Csaddinimplementation;
using zalvitia;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// The add-in's side of the simulation desktop: the handlers behind the desktop's commands
    /// (SwAddinBridgeCommands), and the rendering and selection handlers of the RENNETOR model
    /// document they work on.
    /// </summary>
    public partial class SwAddin
    {
        /// <summary>
        /// Tag of the simulation desktop the scene is rendered for.
        /// </summary>
        private const string DesktopTag = "desktop1";

        private IModelDoc2 _rennetorModelDoc;
        private RenderingHandler _renderingHandler;
        private SelectionHandler _selectionHandler;

        /// <summary>
        /// Sets the desktop's commands that the add-in has a handler for. Arguments as the desktop
        /// sends them: HIGHLIGHTSELECTED mark, ids (blank-separated, zero-based), add (true|false),
        /// dimension (0 vertices .. 3 bodies) [, clearAll]; CHANGESELECTIONFILTER dimension;
        /// SETRENDERMODE 0|1|2; PROGRESSCHANGE percent; SETTOGGLESTATE action, state;
        /// OPENLIBRARYMODEL mph. The model file commands are set in AttachModelFileHandling.
        /// </summary>
        private void SetDesktopCommandHandlers()
        {
            SwAddinBridgeCommands.HighlightSelectedDel = args =>
            {
                int[] ids = args[1].Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                ModelDocSelectionHandler().HighlightSelected(int.Parse(args[0]), ids, bool.Parse(args[2]), int.Parse(args[3]), args.Length > 4 && bool.Parse(args[4]));
                return "";
            };
            SwAddinBridgeCommands.ChangeSelectionFilterDel = args =>
            {
                ModelDocSelectionHandler().ChangeSelectionFilter(int.Parse(args[0]));
                return "";
            };
            SwAddinBridgeCommands.SetRenderModeDel = args =>
            {
                ModelDocRenderingHandler().SetRenderMode(int.Parse(args[0]));
                return "";
            };
            SwAddinBridgeCommands.RedrawActiveViewDel = args =>
            {
                ModelDocRenderingHandler().RedrawActiveView();
                return "";
            };
            SwAddinBridgeCommands.ProgressChangeDel = args =>
            {
                _rennetorDesktopHandler.SetProgress(int.Parse(args[0]));
                return "";
            };
            SwAddinBridgeCommands.ShowMessageDel = args =>
            {
                _rennetorDesktopHandler.EmbeddedControlsHandler.ShowMessagesTab();
                return "";
            };
            SwAddinBridgeCommands.ShowResultsDel = args =>
            {
                _rennetorDesktopHandler.EmbeddedControlsHandler.ShowResultsTab();
                return "";
            };
            SwAddinBridgeCommands.ShowTestRunnerDel = args =>
            {
                _rennetorDesktopHandler.EmbeddedControlsHandler.ShowTestRunnerTab();
                return "";
            };
            SwAddinBridgeCommands.SetToggleStateDel = args =>
            {
                _callbackHandler.SetToggleState(args[0], bool.Parse(args[1]));
                return "";
            };
            SwAddinBridgeCommands.OpenLibraryModelDel = args =>
            {
                _callbackHandler.OpenLibraryModel(new FileInfo(args[0]));
                return "";
            };
            _rennetorDesktopHandler.ClosingAction = CloseDesktopViews;
        }

        private SelectionHandler ModelDocSelectionHandler()
        {
            UseRennetorModelDoc();
            return _selectionHandler;
        }

        private RenderingHandler ModelDocRenderingHandler()
        {
            UseRennetorModelDoc();
            return _renderingHandler;
        }

        /// <summary>
        /// Makes the rendering and selection handlers for the RENNETOR model document (the active
        /// document until One-Window names one), again when that document has changed. The entity
        /// map holds the document's features that have a body, in feature order.
        /// </summary>
        private void UseRennetorModelDoc()
        {
            IModelDoc2 doc = (IModelDoc2)zalvitia.BidirectionalInterface.RennetorModelDoc ?? SwApp.ActiveDoc as IModelDoc2;
            if (doc == null)
            {
                throw new InvalidOperationException("No RENNETOR model document is open.");
            }
            if (doc == _rennetorModelDoc)
            {
                return;
            }
            DisposeModelDocHandlers();

            var selectionEntityMap = new SelectionEntityMap();
            for (IFeature feature = doc.FirstFeature(); feature != null; feature = feature.GetNextFeature())
            {
                if (feature.GetBody() != null)
                {
                    selectionEntityMap.AddFeature(feature);
                }
            }
            _renderingHandler = new RenderingHandler(doc, DesktopTag, false, ((IModelView)doc.ActiveView).DisplayMode, _rennetorDesktopHandler.GeometryHandler);
            _selectionHandler = new SelectionHandler(doc, selectionEntityMap);
            _selectionHandler.AttachSelectionEvents();
            if (ModelSaving != null)
            {
                ModelSaving.RenderingHandler = _renderingHandler;
            }
            _rennetorModelDoc = doc;
        }

        private void DisposeModelDocHandlers()
        {
            if (_renderingHandler != null)
            {
                _renderingHandler.Dispose();
                _renderingHandler = null;
            }
            if (_selectionHandler != null)
            {
                _selectionHandler.Dispose();
                _selectionHandler = null;
            }
            _rennetorModelDoc = null;
        }

        /// <summary>
        /// The desktop closes: its views leave their SolidWorks places and the model document's
        /// handlers stop; a new desktop gets new places.
        /// </summary>
        private void CloseDesktopViews()
        {
            DisposeModelDocHandlers();
            _rennetorDesktopHandler.EmbeddedControlsHandler.Dispose();
            _rennetorDesktopHandler.EmbeddedControlsHandler = new EmbeddedControlsHandler(_callbackHandler, ResourceHandler) { Utils = new UtilsBase() };
        }
    }
}
