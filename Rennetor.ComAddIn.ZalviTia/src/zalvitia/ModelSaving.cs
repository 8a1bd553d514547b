/*
 * Saves the current model session to an .mph file. SaveChanges picks the target path, asking with
 * a file dialog when no path is set or on Save As, and hands it to SaveModel. SaveModel clears or
 * confirms a .lock file, lets PromptForStorage apply the save options, writes info.xml through
 * CreateXmlInfoDocToSaveInMph, passes the files from GetFilesToSave to MphDoc and then calls
 * MphDoc.SaveAs. State is shared through the ModelSession singleton: PromptForStorage sets its
 * MphFilePath and save flags, and GetFilesToSave reads them afterwards. SolidWorks save
 * notifications enter through OnSaveOrSaveAsNotify, which keeps a flag between a Save As and the
 * plain Save that follows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Xml;
using System.Windows.Forms;

using SolidWorks.Interop.sldworks;

using Rennetor.ComAddIn.AddIn;
using static Rennetor.ComAddIn.AddIn.CsCommands;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.ZalviTia.Common;
using zalvitia.Forms;
using AddIn = Rennetor.ComAddIn.AddIn;

namespace zalvitia
{
    public partial class ModelSaving
    {
        /// <summary>
        /// One dialog instance is shared by every ModelSaving object and by GetSaveOptionsDialog,
        /// so the same dialog is reused on each save instead of being recreated.
        /// </summary>
        private static readonly SaveOptionsDialog SaveRefDlg = new SaveOptionsDialog();

        /// <summary>
        /// Set by a Save As notification and cleared by the next plain Save notification; if it was
        /// set, that next Save notification returns 1 without saving, so one Save notify after a
        /// Save As is skipped.
        /// </summary>
        private bool saveHandledForSaveAs = false;

        /// <summary>
        /// When true, OnSaveOrSaveAsNotify returns 1 at once and no save takes place.
        /// </summary>
        public bool IsBusySavingData { get; set; }
        /// <summary>
        /// Checked by SaveChanges: if the user cancels the file dialog while this is true,
        /// ModelLoading.CancelLoading is set.
        /// </summary>
        public bool IsStartingNewModelSession { get; set; }
        internal RenderingHandler RenderingHandler { get; set; }

        public enum SaveModelResult
        {
            Ok,    //0
            Cancel,   //1
            Error    //2
        }

        /// <summary>
        /// Builds Root/OWSWMODEL with the SolidWorks and model document paths, stores it in
        /// ModelSession.InfoXml, writes it as info.xml in the resource folder and returns that
        /// path; SaveModel deletes the file once saving is done.
        /// </summary>
        internal static string CreateXmlInfoDocToSaveInMph()
        {
            XmlDocument doc = new XmlDocument();
            doc.CreateXmlDeclaration("1.0", null, null);

            XmlElement root = doc.CreateElement("Root");
            doc.AppendChild(root);

            XmlElement modelNode = doc.CreateElement("OWSWMODEL");

            XmlElement solidWorksDocPathElement = doc.CreateElement("SolidWorksDocPath");
            XmlElement rennetorModelDocPathElement = doc.CreateElement("RennetorModelDocPath");

            // With the SolidWorks document open its live path is used; once it has been closed,
            // the path recorded by OnSolidWorksDocClosing is used; with neither, SolidWorksDocPath
            // stays an empty element.
            if (ModelSession.Instance.SolidWorksDoc != null)
            {
                solidWorksDocPathElement.AppendChild(doc.CreateTextNode(ModelSession.Instance.SolidWorksDocPath));
            }
            else if (ModelSession.Instance.LastClosedSolidWorksDocPath != null)
            {
                solidWorksDocPathElement.AppendChild(doc.CreateTextNode(ModelSession.Instance.LastClosedSolidWorksDocPath));
            }

            rennetorModelDocPathElement.AppendChild(doc.CreateTextNode(ModelSession.Instance.RennetorModelDocPath));

            modelNode.AppendChild(solidWorksDocPathElement);
            modelNode.AppendChild(rennetorModelDocPathElement);

            root.AppendChild(modelNode);

            ModelSession.Instance.InfoXml = doc;
            ModelSession.Instance.InfoXml.Save(ResourceHandler.ResourceFolder + "info.xml");

            return ResourceHandler.ResourceFolder + "info.xml";
        }

        /// <summary>
        /// Returns the paths packed into the .mph, always starting with info.xml and the model
        /// document; the SolidWorks document, and for an assembly its dependency paths, are added
        /// only when SaveSolidWorksFileIntoMph is set and a SolidWorks document is open.
        /// </summary>
        internal static string[] GetFilesToSave(string infoXmlPath)
        {
            var doc = ModelSession.Instance.SolidWorksDoc;
            bool saveSWFileInMph = ModelSession.Instance.SaveSolidWorksFileIntoMph;
            string rennetorModelDocPath = ModelSession.Instance.RennetorModelDocPath;

            string[] filesToSave = null;

            if (saveSWFileInMph && doc != null)
            {
                string docPath = ModelSession.Instance.SolidWorksDocPath;
                filesToSave = new string[3] { infoXmlPath, rennetorModelDocPath, docPath };
                if (doc.GetType() == Convert.ToInt32(SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY))
                {
                    // The dependency array is read as consecutive pairs with the path at the odd
                    // index: for 6 entries the result gets 3 + 3 slots filled from depends[1],
                    // depends[3] and depends[5]; with 0 or 1 entries the three-element array is
                    // kept, and for 5 entries the trailing depends[4] is dropped.
                    string[] depends = (string[])doc.GetDependencies2(true, true, false);
                    if (depends.Length > 1)
                    {
                        filesToSave = new string[3 + depends.Length / 2];
                        filesToSave[0] = infoXmlPath;
                        filesToSave[1] = rennetorModelDocPath;
                        filesToSave[2] = docPath;
                        var subAssemblyPaths = new string[depends.Length / 2];
                        for (var i= 0; i <= (depends.Length/2) - 1; i++)
                        {
                            subAssemblyPaths[i] = depends[i*2 + 1];
                        }
                        Array.Copy(subAssemblyPaths, 0, filesToSave, 3, subAssemblyPaths.Length);
                    }
                }
            }
            else
            {
                filesToSave = new string[2] { infoXmlPath, rennetorModelDocPath };
            }
            return filesToSave;
        }

        /// <summary>
        /// Applies the save options either from the options dialog or, when the dialog is turned
        /// off, from Settings55, and returns "Cancel" if the dialog is dismissed, otherwise an
        /// empty string. MphFilePath is set first so CheckIfReferenceAlreadyExist and
        /// AddMphReferenceToSolidWorksFileXml work with the new path; on cancel the old path is put
        /// back. Exceptions are logged and an empty string is returned.
        /// </summary>
        internal static string PromptForStorage(string mphFilePath)
        {
            try
            {
                var oldMphFilePath = ModelSession.Instance.MphFilePath;
                ModelSession.Instance.MphFilePath = mphFilePath;
                DebugMsgOutputer.writeToFile("ModelSession.Instance.ShowSaveOptionsDialogWhenSaving = " + ModelSession.Instance.ShowSaveOptionsDialogWhenSaving.ToString(),
                    AddIn.LogLevel.DEBUG);
                if (ModelSession.Instance.ShowSaveOptionsDialogWhenSaving == true)
                {
                    SaveRefDlg.TopMost = true;

                    PreferenceHandler.StoreSaveOptionsSettings();
                    SaveRefDlg.updateCheckBoxes();
                    var dlgResult = SaveRefDlg.ShowDialog();
                    if (dlgResult == System.Windows.Forms.DialogResult.OK)
                    {
                        DebugMsgOutputer.writeToFile("dlgResult == DialogResult.OK in save options dialog", AddIn.LogLevel.DEBUG);
                        // A reference is added to the SolidWorks file XML only when none with the
                        // same .mph path exists, so repeated saves to one file do not pile up
                        // Model entries.
                        if (SaveRefDlg.SavePath)
                        {
                            ModelSession.Instance.SaveReferenceIntoSolidWorksFile = true;
                            if (!ModelSession.CheckIfReferenceAlreadyExist())
                            {
                                ModelSession.Instance.AddMphReferenceToSolidWorksFileXml();
                            }
                        }
                        else
                        {
                            ModelSession.Instance.SaveReferenceIntoSolidWorksFile = false;
                        }

                        if (SaveRefDlg.SaveSWFileInMph)
                        {
                            ModelSession.Instance.SaveSolidWorksFileIntoMph = true;
                        }
                        else
                        {
                            ModelSession.Instance.SaveSolidWorksFileIntoMph = false;
                        }

                        // Choosing Save saves the SolidWorks document here, before SaveModel
                        // writes the .mph.
                        if (SaveRefDlg.Save)
                        {
                            ModelSession.Instance.SaveSolidWorksFile = true;
                            ModelSession.Instance.SolidWorksDoc.Save();
                        }
                        else
                        {
                            ModelSession.Instance.SaveSolidWorksFile = false;
                        }

                        if (SaveRefDlg.ShowDialogWhenSave)
                        {
                            ModelSession.Instance.ShowSaveOptionsDialogWhenSaving = true;
                        }
                        else
                        {
                            ModelSession.Instance.ShowSaveOptionsDialogWhenSaving = false;
                        }
                        DebugMsgOutputer.writeToFile("leaving dlgResult == DialogResult.OK handling in save options dialog", AddIn.LogLevel.DEBUG);
                    }
                    else
                    {
                        ModelSession.Instance.MphFilePath = oldMphFilePath;
                        return "Cancel";
                    }
                }
                else
                {
                    DebugMsgOutputer.writeToFile("inside not shown save options dialog handling in save options dialog", 
                        AddIn.LogLevel.DEBUG);
                    // Without the dialog, the reference, embed and save options come from
                    // Settings55.SettingsRW, and ShowSaveOptionsDialogWhenSaving is left
                    // unchanged.
                    ModelSession.Instance.SaveReferenceIntoSolidWorksFile = Settings55.SettingsRW.EmbedPathInSWFile;
                    
                    if (ModelSession.Instance.SaveReferenceIntoSolidWorksFile && !ModelSession.CheckIfReferenceAlreadyExist())
                    {
                        ModelSession.Instance.AddMphReferenceToSolidWorksFileXml();
                    }

                    ModelSession.Instance.SaveSolidWorksFileIntoMph = Settings55.SettingsRW.EmbedSWFileInMph;

                    if (Settings55.SettingsRW.SaveSWFile)
                    {
                        ModelSession.Instance.SaveSolidWorksFile = true;
                        ModelSession.Instance.SolidWorksDoc.Save();
                    }
                    else
                    {
                        ModelSession.Instance.SaveSolidWorksFile = false;
                    }
                }

                DebugMsgOutputer.writeToFile("Before StoreSaveOptionsSettings();",AddIn.LogLevel.DEBUG);
                // Reached after either branch, so the options just applied are stored and synced
                // to the preferences; the cancel branch returns before this point.
                PreferenceHandler.StoreSaveOptionsSettings();
                DebugMsgOutputer.writeToFile("Before SyncCurrentModelSessionSaveOptionsToPreferences();", AddIn.LogLevel.DEBUG);
                PreferenceHandler.SyncCurrentModelSessionSaveOptionsToPreferences();
            }
            catch (Exception ee)
            {
                DebugMsgOutputer.writeExceptionToFile(ee, AddIn.LogLevel.DEBUG);
            }
            DebugMsgOutputer.writeToFile("leaving PromptForStorage(string[] args)", AddIn.LogLevel.DEBUG);

            return string.Empty;
        }

        /// <summary>
        /// Writes the session to mphFileNameToSave and returns Ok, Cancel or Error. Every exit
        /// passes the finally block, which removes info.xml and takes the lock for the saved file
        /// name only when the result is Ok.
        /// </summary>
        public ModelSaving.SaveModelResult SaveModel(string mphFileNameToSave)
        {
            SaveModelResult result = SaveModelResult.Ok;
            try
            {
                // CleanUpFileLock runs first; only a lock file that survives it is shown to the
                // user, with its text as the locking user and its last access time formatted as
                // year:month:day hours:minutes:seconds.
                if (File.Exists(mphFileNameToSave + ".lock"))
                {
                    CleanUpFileLock.Invoke();
                }
                if (File.Exists(mphFileNameToSave + ".lock"))
                {
                    string lockedBy = File.ReadAllText(mphFileNameToSave + ".lock");
                    DateTime lastWrittenTo = File.GetLastAccessTime(mphFileNameToSave + ".lock");
                    string message = LocalizationHelper.Localize("The_file_was_locked_by_user_user_at_time")
                        .Replace("#0",lockedBy)
                        .Replace("#1", lastWrittenTo.ToString("yyyy:M:d HH:mm:ss"));
                    string text = LocalizationHelper.LocalizeAndCapitalize("Reset_lock_and_save");
                    MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OKCancel;
                    System.Windows.Forms.DialogResult resetResult = MessageBox.Show(message, text, buttons);
                    
                    if (resetResult == DialogResult.OK)
                    {
                        File.Delete(mphFileNameToSave + ".lock");
                    }
                    else
                    {
                        // Returning here still runs the finally block, but with result Cancel no
                        // lock is acquired.
                        return result = SaveModelResult.Cancel;
                    }
                }
                bool modelIsRennetorOnly = false;
                bool modelIsRENNETORModelFile = false;
                // The options prompt is skipped in two cases: the SolidWorks document was closed
                // during the session (a last closed path exists), or neither an open nor a closed
                // SolidWorks document is recorded. Only the second case also skips info.xml and
                // the external save data, so MphDoc.SaveAs runs alone.
                if (ModelSession.Instance.SolidWorksDoc == null && ModelSession.Instance.LastClosedSolidWorksDocPath != null)
                {
                    modelIsRennetorOnly = true;
                }
                if (ModelSession.Instance.SolidWorksDoc == null && ModelSession.Instance.LastClosedSolidWorksDocPath == null)
                {
                    modelIsRENNETORModelFile = true;
                }

                if (!modelIsRennetorOnly && !modelIsRENNETORModelFile)
                {
                    // The prompt runs through the callback command, and its string result is
                    // compared case-insensitively with "cancel".
                    var resultFromPromptDlg = (String)CsCallbackCommands.PromptForStorage.Invoke(mphFileNameToSave);
                    if (resultFromPromptDlg.ToLower().CompareTo("cancel") == 0)
                    {
                        return result = SaveModelResult.Cancel;
                    }
                }

                if (ModelSession.Instance.RennetorModelDocPath == "")
                {
                    MessageBox.Show(LocalizationHelper.LocalizeError("No_current_model_session_in_process"));
                    result = SaveModelResult.Error;
                }

                string rennetorSolidWorksDocInfoXmlFilePath = null;
                if (!modelIsRENNETORModelFile)
                {
                    rennetorSolidWorksDocInfoXmlFilePath = CreateXmlInfoDocToSaveInMph();
                    string[] filesToSave = null;
                    filesToSave = GetFilesToSave(rennetorSolidWorksDocInfoXmlFilePath);

                    // Ensure that we get the RennetorModelDoc from SolidWorks. Windows handles the COM onwership as it likes and since we cannot be sure that the first call to Instance.RennetorModelDoc below
                    // is the one that actually return the RennetorModelDoc we need to first find it and make sure that correct one is selected
                    if (ModelSession.Instance.RennetorModelDoc == null)
                    {
                        // The first open document whose title starts with "RENNETOR Model" becomes
                        // the model document; if none matches, it stays null and the Save3 step
                        // below is skipped.
                        foreach (ModelDoc2 doc in (object[])SwAddin.SwApp.GetDocuments())
                        {
                            if (doc.GetTitle().StartsWith("RENNETOR Model"))
                            {
                                ModelSession.Instance.RennetorModelDoc = doc;
                                break;
                            }
                        }
                    }
                    
                    if (ModelSession.Instance.RennetorModelDoc != null)
                    {
                        // Events on the model document are switched off for the silent Save3 and
                        // switched back on in finally, even if Save3 throws; the error and warning
                        // counts are not checked.
                        SetRennetorModelDocEvents(false);
                        try
                        {
                            int errors = 0, warnings = 0;
                            ModelSession.Instance.RennetorModelDoc.Save3(Convert.ToInt32(SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent), ref errors, ref warnings);
                        }
                        finally
                        {
                            SetRennetorModelDocEvents(true);
                        }
                    }

                    List<FileInfo> filesInfo = new List<FileInfo>();
                    // Each path from GetFilesToSave is wrapped in a FileInfo and handed to MphDoc
                    // together with the owswdata folder name before MphDoc.SaveAs writes the file.
                    foreach (string file in filesToSave)
                    {
                        filesInfo.Add(new FileInfo(file));
                    }
                    MphDoc.SetExternalSaveDataFolder(@"owswdata");
                    MphDoc.SetSaveData(filesInfo);
                }
                MphDoc.SaveAs(mphFileNameToSave);
                if (rennetorSolidWorksDocInfoXmlFilePath != null)
                {
                    File.Delete(rennetorSolidWorksDocInfoXmlFilePath);
                }
            }
            catch (Exception eSave)
            {
                MessageBox.Show(LocalizationHelper.LocalizeError("Error_occured_while_saving"),
                    LocalizationHelper.LocalizeAndCapitalize("RENNETOR_Multiphysics"),
                    System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Hand);
                result = SaveModelResult.Error;
            }
            finally
            {
                // File.Delete does not throw for a missing file, so this also covers the paths
                // where info.xml was never created or was already deleted above.
                File.Delete(ResourceHandler.ResourceFolder + "info.xml");
                if (result == SaveModelResult.Ok)
                {
                    AcquireLock.Invoke(Path.GetFileName(mphFileNameToSave));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when SaveChanges succeeded and 1 when the save was skipped or not completed.
        /// </summary>
        private int SwAddin_FileSaveNotify(string FileName)
        {
                return OnSaveOrSaveAsNotify();
        }

        /// <summary>
        /// Returns 1 whatever the save outcome. The model document's Save As name is then set to
        /// its own current path, so that document keeps its file. RennetorModelDoc must be set
        /// here.
        /// </summary>
        private int SwAddin_FileSaveAsNotify2(string FileName)
        {
            int result = 1;
            OnSaveOrSaveAsNotify(true);

            ModelSession.Instance.RennetorModelDoc.SetSaveAsFileName(ModelSession.Instance.RennetorModelDoc.GetPathName());

            return result;
        }

        /// <summary>
        /// Trace: a Save As notify stores true and saves; the following Save notify reads true,
        /// clears the flag and returns 1; a later Save notify reads false and saves again.
        /// Rendering events are detached around SaveChanges and reattached in finally on every path
        /// past the busy and flag checks. An exception is ignored and 0 is returned.
        /// </summary>
        private int OnSaveOrSaveAsNotify(bool saveAs = false)
        {
            int result = 0;
            int stalledResult = 1;

            if (IsBusySavingData)
            {
                return stalledResult;
            }
            
            var saveAsAlreadyHandled = saveHandledForSaveAs;

            if (saveAs)
            {
                saveHandledForSaveAs = true;
            }
            else
            {
                saveHandledForSaveAs = false;
                if (saveAsAlreadyHandled)
                {
                    return stalledResult;
                }
            }

            try
            {
                if (RenderingHandler != null)
                {
                    RenderingHandler.DetachRenderingEvents();
                }
                
                if (SaveChanges(saveAs))
                {
                    return result;
                }
                return stalledResult;
            }
            catch (Exception e)
            {
                // Ignore
            }
            finally
            {
                if (RenderingHandler != null)
                {
                    RenderingHandler.AttachRenderingEvents();
                }
            }

            return result;
        }

        internal bool SaveChanges(bool saveAs = false)
        {
            string mphFileNameToSave = ModelSession.Instance.MphFilePath;

            // A Save As always shows the file dialog, even when a path is known; the dialog
            // proposes only the file name part of the current path.
            if (String.IsNullOrWhiteSpace(mphFileNameToSave) || saveAs)
            {
                // Explicitly opt for native dialog because the folder select dialog breaks our ability to save the file through the COM interface later.
                var sfd = new SaveFileDialog();
                sfd.Title = LocalizationHelper.Localize("Select_a_mph_filename_for_saving_the_model");
                sfd.DefaultExt = ".mph";
                sfd.FileName = mphFileNameToSave != null ? Path.GetFileName(mphFileNameToSave) : "";
                sfd.Filter = LocalizationHelper.Localize("RENNETOR_Multiphysics_model_file") + " (*.mph) | *.mph";
                var result = sfd.ShowDialog();

                // A cancelled dialog or a blank name returns false without calling SaveModel;
                // during a new model session it also cancels the loading.
                if (result != DialogResult.OK || String.IsNullOrWhiteSpace(sfd.FileName))
                {
                    if (IsStartingNewModelSession)
                    {
                        ModelLoading.CancelLoading = true;
                    }
                    return false;
                }

                mphFileNameToSave = sfd.FileName;
            }
            var res = SaveModel(mphFileNameToSave);
            
            if (res == SaveModelResult.Ok)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the shared static dialog that PromptForStorage shows.
        /// </summary>
        public static SaveOptionsDialog GetSaveOptionsDialog()
        {
            return SaveRefDlg;
        }

        /// <summary>
        /// Saves the active SolidWorks document silently under cadFile and returns the result of
        /// Extension.SaveAs; the error and warning counts are discarded.
        /// </summary>
        public static bool SaveActiveCadFileAs(string cadFile)
        {
            int errors = 0;
            int warnings = 0;
            return ((ModelDoc2)SwAddin.SwApp.ActiveDoc).Extension.SaveAs(cadFile, 0, Convert.ToInt32(SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent), null, ref errors, ref warnings);
        }
    }
}
