using System;
using System.IO;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Rennetor.ComAddIn.ZalviTia.Common;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// The document operations of the simulation program's service: open a document, save the
    /// active one, close all, quit SolidWorks. A failure returns 0 and sets getLastError.
    /// </summary>
    public partial class BidirectionalHandler
    {
        /// <summary>
        /// Opens the part (.sldprt) or assembly (.sldasm) silently; it becomes the active document.
        /// </summary>
        public override int openModel(string model)
        {
            try
            {
                string extension = Path.GetExtension(model ?? "").ToLowerInvariant();
                int docType = extension == ".sldasm" ? (int)swDocumentTypes_e.swDocASSEMBLY : extension == ".sldprt" ? (int)swDocumentTypes_e.swDocPART : (int)swDocumentTypes_e.swDocNONE;
                int errors = 0;
                int warnings = 0;
                if (docType != (int)swDocumentTypes_e.swDocNONE
                    && SwApp.OpenDoc6(model, docType, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings) != null)
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            _lastError = "Open_model_failed";
            return 0;
        }

        /// <summary>
        /// Saves the active document silently to the given file (its format by the extension).
        /// </summary>
        public override int saveModel(string filename)
        {
            try
            {
                if (!string.IsNullOrEmpty(filename) && SwApp.ActiveDoc != null && zalvitia.ModelSaving.SaveActiveCadFileAs(filename))
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            _lastError = "Save_model_failed";
            return 0;
        }

        /// <summary>
        /// Closes every open document without saving.
        /// </summary>
        public override int close()
        {
            try
            {
                if (SwApp.CloseAllDocuments(true))
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            _lastError = "Close_failed";
            return 0;
        }

        public override void quit()
        {
            try
            {
                SwApp.ExitApp();
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
                _lastError = "Quit_failed";
            }
        }
    }
}
