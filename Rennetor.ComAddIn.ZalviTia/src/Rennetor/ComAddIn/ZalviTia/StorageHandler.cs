/*
 * Stores a list of linked model records as XML in a named third-party storage stream inside a
 * SolidWorks document, and lets the user pick one of those records to load.
 * ReadFromSolidWorksDocFileStorage reads the whole stream as UTF-8 and parses it, returning null
 * on any failure. WriteToSolidWorksDocFileStorage writes
 * ModelSession.Instance.SolidWorksDocFileXml back to the same stream. The two notify methods read
 * only when ModelSession has no cached XML, and write only when that XML holds models and the save
 * flag is set. SelectRennetorModel fills the OpenSavedModelForm from the records and, once an mph
 * file is chosen, sets SwAddin's load path and password and extracts its stored files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using zalvitia;
using zalvitia.Forms;
using zalvitia.Properties;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.AddIn.Forms;
using SolidWorks.Interop.sldworks;
using cswaddin;
using _STGM = Rennetor.ComAddIn.ZalviTia.STGMConstants;
using Rennetor.ComAddIn.ZalviTia.Common;

namespace Rennetor.ComAddIn.ZalviTia
{
    internal partial class StorageHandler: Base
    {
        private const string _storageName = "RennetorOneWindowStorage";
        private const string _streamName = "RennetorOneWindowStream";
        /// <summary>
        /// The storage and stream names that both read and write use; if they change, documents
        /// saved earlier no longer yield a stream, and reading returns null.
        /// </summary>
        private const string _solidWorksDocStorageName = "SolidWorksDocPath";
        private const string _solidWorksDocStreamName = "OriginalSolidWorksFileStream";

        /// <summary>
        /// A single dialog instance belongs to each handler and is reused by every
        /// SelectRennetorModel call, which is why its list is cleared before each fill.
        /// </summary>
        private OpenSavedModelForm osmDlg = new OpenSavedModelForm();

        #region METHODS

        private ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        #endregion

        #region Auxillary Methods

        public OpenSavedModelForm getOpenSavedModelForm()
        {
            return osmDlg;
        }

        ///<summary>Attaches to SolidWorks and passes items to the OpenModelDlg dialog</summary>
        ///<returns>Returns true if successfully completes</returns>
        public bool SelectRennetorModel(ModelDoc2 solidWorksDoc)
        {
            // Any exception anywhere in the flow is swallowed and the method returns false, so
            // callers see the same result for a failure and a cancel.
            try
            {
                // This is null when the document has no such stream or its content is not valid
                // XML, and both cases lead to the "no links" message in the else branch.
                var document = ReadFromSolidWorksDocFileStorage(solidWorksDoc);

                var moddelExists = false;

                if (document != null && document.SelectNodes("//Model").Count != 0)
                {
                    moddelExists = true;
                }

                if (moddelExists)
                {
                    var documentStrings = new List<string>();

                    // Each Model element becomes one "timestamp;mphFile;solidworksPath" string,
                    // and a missing child leaves its field empty; for example, a Model with only
                    // MphFile "a.mph" gives ";a.mph;".
                    foreach (System.Xml.XmlNode xmlNode in document.SelectNodes("//Model"))
                    {
                        string solidworks_path;
                        string rennetorFile;
                        string timeStamp;

                        solidworks_path = "";
                        rennetorFile = "";
                        timeStamp = "";

                        if (xmlNode.SelectSingleNode("RennetorModelDocPath") != null)
                        {
                            solidworks_path = xmlNode.SelectSingleNode("RennetorModelDocPath").InnerText;
                        }

                        if (xmlNode.SelectSingleNode("MphFile") != null)
                        {
                            rennetorFile = xmlNode.SelectSingleNode("MphFile").InnerText;
                        }

                        if (xmlNode.SelectSingleNode("DateTime") != null)
                        {
                            timeStamp = xmlNode.SelectSingleNode("DateTime").InnerText;
                        }


                        documentStrings.Add(timeStamp + ";" + rennetorFile + ";" + solidworks_path);
                    }

                    // The list is cleared first because the reused dialog may still hold entries
                    // from a previous call.
                    osmDlg.ClearModelList();
                    // A false return is treated as having no models to show, so the dialog is not
                    // opened.
                    var enable = osmDlg.PopulateModelList(documentStrings);

                    // Show a message if the document does not contain any RENNETOR models.
                    if (!enable)
                    {
                        // Show a msg if the document does not contain any RENNETOR models.
                        var falseMsg = LocalizationHelper.LocalizeError("X_does_not_contain_any_links_to_RENNETOR_Multiphysics_models");
                        const string Find = "#";
                        // The "#" placeholder is replaced with the file name of SwApp.ActiveDoc's
                        // title, not of the solidWorksDoc argument.
                        MessageBox.Show(falseMsg.Replace(Find, Path.GetFileName(((ModelDoc2) SwApp.ActiveDoc).GetTitle())),
                            LocalizationHelper.LocalizeAndCapitalize("RENNETOR"), MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        return false;
                    }
                    var oresult = osmDlg.ShowDialog();
                    // The method goes on only after OK with a non-empty selected path; any other
                    // result falls through to return false.
                    if (oresult == DialogResult.OK && (osmDlg.SelectedMphFile().Length > 0))
                    {
                        if (File.Exists(osmDlg.SelectedMphFile()))
                        {
                            var selectedMphFile = osmDlg.SelectedMphFile();
                            // The shared load path and an empty password are assigned before the
                            // lock and password checks, so they stay set if a later check returns
                            // false.
                            SwAddin.MphFileForLoad = selectedMphFile;
                            SwAddin.MphPasswordForLoad = string.Empty;

                            var canNotEdit = false;

                            //check if we can edit the mph file
                            var mphFileInfo = CsMphModels.ReadMphModelInfo2(new FileInfo(selectedMphFile), out canNotEdit);

                            if (canNotEdit)
                            {
                                MessageBox.Show(LocalizationHelper.LocalizeError("You_cannot_open_a_model_that_is_locked_by_another_process"),"RENNETOR", MessageBoxButtons.OK,MessageBoxIcon.Error);
                                return false;
                            }

                            //if is there password protection, ask for the password

                            if (mphFileInfo != null && mphFileInfo.isPasswordProtected)
                            {
                                var enterPasswordDialog = new EnterPasswordDialog();
                                try
                                {
                                    enterPasswordDialog.Icon = System.Drawing.Icon.FromHandle(Resources.rennetor_medium.GetHicon());
                                    enterPasswordDialog.ShowDialog();
                                    // The password is stored only on OK; any other dialog result
                                    // aborts the load.
                                    if (enterPasswordDialog.DialogResult == DialogResult.OK)
                                    {
                                        SwAddin.MphPasswordForLoad = enterPasswordDialog.Password;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }

                                finally
                                {
                                    // This runs on both the OK path and the early return, so the
                                    // dialog is always disposed.
                                    enterPasswordDialog?.Dispose();
                                }
                            }

                            // This rejects a protected file whose password dialog was confirmed
                            // with an empty or whitespace entry.
                            if (mphFileInfo != null && mphFileInfo.isPasswordProtected &&
                                string.IsNullOrWhiteSpace(SwAddin.MphPasswordForLoad))
                            {
                                MessageBox.Show(
                                    LocalizationHelper
                                        .Localize("The_file_is_protected_and_a_password_is_required_etc"));
                                return false;
                            }

                            //check for the existence of the folder. clear if exists
                            if (Directory.Exists(SwAddin.ExtractDirectory))
                            {
                                // The extract folder is deleted recursively so that files from a
                                // previously loaded model cannot mix with this one's.
                                Directory.Delete(SwAddin.ExtractDirectory, true);
                            }

                            //load the info.xml from the mph file
                            //get the model file first. model can be the embedded model or the original file.
                            var mphFile = new MphFile(selectedMphFile, "owswdata");

                            // Each entry is extracted only if it appears in the stored-name list;
                            // either entry may be missing and the method still returns true.
                            var fileList = mphFile.GetStoredFileNames();

                            if (fileList.Contains("owswdata/info.xml"))
                            {
                                mphFile.ExtractFile("owswdata/info.xml", SwAddin.ExtractDirectory);
                            }
                            if (fileList.Contains("owswdata/RENNETOR Model.sldprt"))
                            {
                                mphFile.ExtractFile("owswdata/RENNETOR Model.sldprt", SwAddin.ExtractDirectory);
                                if (!Directory.Exists(SwAddin.RennetorModelDocExtractDirectory))
                                {
                                    Directory.CreateDirectory(SwAddin.RennetorModelDocExtractDirectory);
                                }
                                // The part file is copied under the same name into
                                // RennetorModelDocExtractDirectory, which is created if needed,
                                // and an existing copy is overwritten.
                                File.Copy(Path.Combine(SwAddin.ExtractDirectory, "RENNETOR Model.sldprt"), Path.Combine(SwAddin.RennetorModelDocExtractDirectory, "RENNETOR Model.sldprt"),true);
                            }
                            return true;
                        }
                        // This is reached when the selected path does not exist on disk; "#" is
                        // replaced with that path and the method then returns false.
                        MessageBox.Show(LocalizationHelper.LocalizeError("The_file_x_could_not_found").Replace("#", osmDlg.SelectedMphFile()));
                    }

                    return false;
                }
                else
                {
                    // Show a msg if the document does not contain any RENNETOR models.
                    var falseMsg = LocalizationHelper.LocalizeError("X_does_not_contain_any_links_to_RENNETOR_Multiphysics_models");
                    const string find = "#";
                    MessageBox.Show(falseMsg.Replace(find, Path.GetFileName(((ModelDoc2) SwApp.ActiveDoc).GetTitle())),
                        LocalizationHelper.LocalizeAndCapitalize("RENNETOR_Multiphysics"), MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                return false;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public ModelDoc2 RennetorModelDoc
        {
            get { return ModelSession.Instance.RennetorModelDoc; }

            set { ModelSession.Instance.RennetorModelDoc = value; }
        }

        #endregion

        #region Event Handling

        private int SaveToStorageStoreNotify()
        {
            // Nothing is written unless the session XML contains models and the save-reference
            // flag is set; either way the method returns 0.
            if (ModelSession.Instance.SolidWorksDocFileXmlContainsModels() && ModelSession.Instance.SaveReferenceIntoSolidWorksFile)
            {
                WriteToSolidWorksDocFileStorage();
            }

            return 0;
        }

        private int LoadFromStorageStoreNotify()
        {
            // The document is read only while no XML is cached, so later calls keep the cached
            // copy even if the stream has changed since.
            if (ModelSession.Instance.SolidWorksDocFileXml == null )
            {
               ModelSession.Instance.SolidWorksDocFileXml = ReadFromSolidWorksDocFileStorage(ModelSession.Instance.SolidWorksDoc); 
            }

            
            return 0;
        }

        /// <summary>
        ///     Reads the storage that has been written into the passed SolidWorks model doc file
        /// </summary>
        /// <param name="solidWorksDoc">SolidWorks mode doc</param>
        /// <returns>string that is written to storage</returns>
        internal static XmlDocument ReadFromSolidWorksDocFileStorage(ModelDoc2 solidWorksDoc)
        {
            var solidworksDocXml = new XmlDocument();
            // With the resolver set to null, external resources referenced by the stored XML are
            // not fetched while it loads.
            solidworksDocXml.XmlResolver = null;

            IStorage iStorage = null;

            try
            {
                iStorage =
                    (IStorage) solidWorksDoc.Extension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);

                IStream stream = null; 
                // If the stream is missing or cannot be opened, this throws, and the catch turns
                // the whole result into null.
                iStorage.OpenStream(_solidWorksDocStreamName, System.IntPtr.Zero,
                    (uint) ((int) _STGM.STGM_READ | (int) _STGM.STGM_SHARE_EXCLUSIVE),
                    0, out stream);
                
                var streamInfo = new STATSTG();
                // Stat supplies cbSize, the full stream length, so the buffer holds the whole
                // stream; a single Read fills it, and IntPtr.Zero means the count of bytes read is
                // not reported.
                stream.Stat(out streamInfo, (int) STATFLAG.STATFLAG_DEFAULT);
                var dataBytes = new byte[streamInfo.cbSize];
                stream.Read(dataBytes, dataBytes.Length, System.IntPtr.Zero);

                // UTF-8 in both directions; content written earlier as ASCII reads the same.
                string xmlStr = Encoding.UTF8.GetString(dataBytes);

                // Malformed content makes LoadXml throw, and the method then returns null instead
                // of a partly filled document.
                solidworksDocXml.LoadXml(xmlStr);
            }
            catch (Exception)
            {
                solidworksDocXml = null;
            }
            finally
            {
                // The release runs in finally, so every Get is matched by a release even when
                // reading fails.
                solidWorksDoc.Extension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }

            return solidworksDocXml;
        }

        /// <summary>
        ///     Writes the rennetor serial model to 3rd party storage that is saved in the SolidWorks doc
        /// </summary>
        private void WriteToSolidWorksDocFileStorage()
        {
            IStorage iStorage = null;

            try
            {
                // The store comes from the session's SolidWorksDocExtension, not from a document
                // passed in by the caller.
                iStorage = (IStorage) ModelSession.Instance.SolidWorksDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);

                // We have to release the link first
                if (iStorage == null)
                {
                    ModelSession.Instance.SolidWorksDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
                    // The release and Get are retried once; if the store is still null,
                    // CreateStream throws and the exception is swallowed, so nothing is written.
                    iStorage = (IStorage) ModelSession.Instance.SolidWorksDocExtension.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                }

                IStream stream = null; 
                // STGM_CREATE replaces any existing stream, so each save writes the full XML from
                // scratch instead of appending to the old content.
                iStorage.CreateStream(_solidWorksDocStreamName, (uint) (_STGM.STGM_CREATE | _STGM.STGM_WRITE | _STGM.STGM_SHARE_EXCLUSIVE),
                    0,
                    0, out stream);

                var solidworksDocXml = new XmlDocument();
                solidworksDocXml = ModelSession.Instance.SolidWorksDocFileXml;
                // The XML is encoded as UTF-8 to match what ReadFromSolidWorksDocFileStorage
                // decodes; a null session XML throws here and is swallowed.
                byte[] xmlByteArray = Encoding.UTF8.GetBytes(solidworksDocXml.OuterXml);
                var writtenBytes = System.IntPtr.Zero;
                stream.Write(xmlByteArray, xmlByteArray.Length, writtenBytes); 
                // Errors raised while writing or committing are caught by the empty catch, so a
                // failed write is not reported to the caller.
                stream.Commit((int)tagSTGC.STGC_OVERWRITE);
            }
            catch (Exception)
            {
            }
            finally
            {
                
                // The store is released in finally so the storage is freed whether or not the
                // write succeeded.
                ModelSession.Instance.SolidWorksDocExtension.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
        }

        #endregion
    }
}
