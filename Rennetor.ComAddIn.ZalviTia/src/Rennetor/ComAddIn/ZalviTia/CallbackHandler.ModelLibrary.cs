using System;
using System.IO;

using Rennetor.ComAddIn.AddIn.UserControls;
using Rennetor.ComAddIn.ZalviTia.Common;

namespace Rennetor.ComAddIn.ZalviTia
{
    public partial class CallbackHandler
    {
        /// <summary>
        /// The Model Library panel shown before the simulation desktop runs (the Application
        /// libraries button, openmodlibButton, while One-Window is not started). A panel that is
        /// still open is brought to the front instead of making a second one. The tree is filtered
        /// to the One-Window models when the library has that filter file.
        /// </summary>
        internal object ShowModelLibraryPreJava()
        {
            if (IsRennetorModelLibraryCreated && !PreRennetorDesktopModelLibraryIsClosed)
            {
                EmbeddedControlsHandler.PreRennetorDesktopModelLibrary.Activate();
                return null;
            }

            // The panel takes its icons from the resources' image list, which is otherwise only loaded
            // when the toolbar's image cache is (re)built, not on a start with a valid cache.
            GetResourceHandler().csResources.GetImageList();
            var modelLibraryControl = new ModelLibraryControl(LocalizationHelper.GetLibraryTranslator());
            modelLibraryControl.AddModelsContent(ModelFilterContent.LiveLinkForSolidWorksOneWindow);
            modelLibraryControl.OpenModelCalled += OpenLibraryModel;
            PreRennetorDesktopModelLibraryIsClosed = false;
            EmbeddedControlsHandler.AddModelLibraryPreJava(SwApp, modelLibraryControl, GetResourceHandler());
            IsRennetorModelLibraryCreated = true;
            return null;
        }

        /// <summary>
        /// Open in the Model Library (or OPENLIBRARYMODEL from the simulation desktop): the model is
        /// marked as coming from the pre-One-Window library, OpenLibraryModelCalled is raised, the
        /// panel closes, and the model is opened in One-Window as a File-open of the .mph would.
        /// </summary>
        internal void OpenLibraryModel(FileInfo mphModelFileInfo)
        {
            loadFromPreOWLibrary = true;
            if (OpenLibraryModelCalled != null)
            {
                OpenLibraryModelCalled(mphModelFileInfo);
            }
            if (IsRennetorModelLibraryCreated && !PreRennetorDesktopModelLibraryIsClosed)
            {
                EmbeddedControlsHandler.PreRennetorDesktopModelLibrary.Close();
            }
            try
            {
                RunOpenOneWindowFileCallback(mphModelFileInfo.FullName);
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }
    }
}
