using System;
using System.IO;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.Csaddinimplementation;
using Rennetor.ComAddIn.ZalviTia.Common;
using zalvitia;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// The simulation model file (.mph) side of the add-in: the desktop's save, storage-prompt,
    /// preference and model-document commands.
    /// </summary>
    public partial class SwAddin
    {
        private StorageHandler _storageHandler;

        /// <summary>
        /// Saves the model session to .mph files.
        /// </summary>
        public ModelSaving ModelSaving { get; private set; }

        /// <summary>
        /// Run from ConnectToSW: the desktop's SAVECHANGES, PROMPTFORSTORAGE, PREFERENCECHANGED and
        /// SETUPCOMSOLDOC commands reach the model session; the save options start from the settings.
        /// </summary>
        private void AttachModelFileHandling()
        {
            ModelSaving = new ModelSaving();
            _storageHandler = new StorageHandler();
            PreferenceHandler.SyncSaveOptionsSettingToCurrentModelSession();
            CsCommands.CsCallbackCommands.PromptForStorage = mphFile => ModelSaving.PromptForStorage(mphFile);
            SwAddinBridgeCommands.PromptForStorageDel = args => ModelSaving.PromptForStorage(args[0]);
            // Argument "true": save as (a file name is asked for); otherwise the session's .mph file.
            SwAddinBridgeCommands.SaveChangesDel = args => ModelSaving.SaveChanges(args.Length > 0 && args[0].Equals("true", StringComparison.OrdinalIgnoreCase)).ToString();
            SwAddinBridgeCommands.PreferenceChangedDel = args =>
            {
                PreferenceHandler.PreferenceChanged(args[0], args.Length > 1 ? args[1] : null);
                return string.Empty;
            };
            SwAddinBridgeCommands.SetupRennetorModelDocDel = SetupRennetorModelDoc;
        }

        /// <summary>
        /// Starts a model session on the active SolidWorks document. args[0] is the ModelLoadOption:
        /// NewModelFromSolidWorksDoc (default) or MphFromSolidWorksDoc, which first lets the user pick one
        /// of the .mph files recorded in the document (StorageHandler). The session's model document
        /// "RENNETOR Model.sldprt" (in the model document folder; made from the part template when
        /// there is none) is opened, and the SolidWorks document made active again. Returns the .mph
        /// file set for loading, "" for a new model, "Cancel" when no model was chosen, or the error.
        /// </summary>
        private string SetupRennetorModelDoc(string[] args)
        {
            ModelLoadOption option;
            if (args.Length == 0 || !Enum.TryParse(args[0], out option))
            {
                option = ModelLoadOption.NewModelFromSolidWorksDoc;
            }
            var solidWorksDoc = SwApp.ActiveDoc as ModelDoc2;
            if (solidWorksDoc == null)
            {
                return "No_active_document";
            }
            ModelSession.Instance.SolidWorksDoc = solidWorksDoc;
            ModelSession.Instance.SolidWorksDocFileXml = StorageHandler.ReadFromSolidWorksDocFileStorage(solidWorksDoc);
            _storageHandler.AttachStorageEvents(solidWorksDoc);
            BidirectionalSolidWorksDoc = solidWorksDoc;
            MphFileForLoad = string.Empty;
            if (option == ModelLoadOption.MphFromSolidWorksDoc)
            {
                if (!_storageHandler.SelectRennetorModel(solidWorksDoc))
                {
                    return "Cancel";
                }
                ModelSession.Instance.MphFilePath = MphFileForLoad;
            }

            string modelDocPath = Path.Combine(RennetorModelDocExtractDirectory, "RENNETOR Model.sldprt");
            int errors = 0;
            int warnings = 0;
            ModelDoc2 modelDoc;
            if (File.Exists(modelDocPath))
            {
                modelDoc = SwApp.OpenDoc6(modelDocPath, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            }
            else
            {
                Directory.CreateDirectory(RennetorModelDocExtractDirectory);
                modelDoc = SwApp.NewDocument(ResourceHandler.GetEmbeddedPartTemplate(), 0, 0, 0);
                if (modelDoc != null && !modelDoc.Extension.SaveAs(modelDocPath, 0, (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, ref errors, ref warnings))
                {
                    modelDoc = null;
                }
            }
            if (modelDoc == null)
            {
                return "Creating_the_model_document_failed";
            }
            ModelSession.Instance.RennetorModelDoc = modelDoc;
            ModelSaving.WatchRennetorModelDoc();
            SwApp.ActivateDoc3(solidWorksDoc.GetTitle(), false, 0, ref errors);
            return MphFileForLoad;
        }
    }
}
