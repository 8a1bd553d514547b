/*
 * Holds the state of the model session shared by loading and saving: the open SolidWorks document,
 * the model document, the target .mph path and the save option flags. Instance creates one object
 * on first access and returns it afterwards. An XML document kept for the SolidWorks file collects
 * Model entries that point at .mph files; AddMphReferenceToSolidWorksFileXml adds them and
 * CheckIfReferenceAlreadyExist looks them up. When the SolidWorks document closes,
 * OnSolidWorksDocClosing records its path and length unit and clears it, and the saving code later
 * reads this to tell that the document is gone.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Microsoft.Win32;
using System.Xml;
using Rennetor.ComAddIn.ZalviTia.Common;
using AddIn = Rennetor.ComAddIn.AddIn;

namespace zalvitia
{
    public partial class ModelSession
    {
        #region Fields

        /// <summary>
        /// Empty until a path is set; AddMphReferenceToSolidWorksFileXml does nothing while it is
        /// empty.
        /// </summary>
        private string _mphPath = "";

        private ModelDoc2 _solidWorksDoc;

        // The _rennetorModelDoc is actually the SW assembly document, which RENNETOR
        // memorize as being the shared RENNETOR/SW document when creating this.
        // The actual RENNETOR assembly document contains all assembly components
        // in read only mode.
        private ModelDoc2 _rennetorModelDoc;

        /// <summary>
        /// XML for the SolidWorks file: a Root with a FileType entry and one Model entry for each
        /// referenced .mph path.
        /// </summary>
        private XmlDocument _solidWorksDocFileContentXml;

        /// <summary>
        /// The info document last built for an .mph save.
        /// </summary>
        private XmlDocument _infoXml;

        private bool _saveReferenceIntoSolidWorksDocFile = false;
        private bool _saveSolidWorksFileIntoMph = false;
        private bool _saveSolidWorksFile = false;
        /// <summary>
        /// True by default, so the save options dialog is shown on the first save.
        /// </summary>
        private bool _showSaveOptionsDialogWhenSaving = true;

        private static ModelSession instance = null;
        public static string StaticMember;

        #endregion

        #region SolidWorksDocClosingEvent

        public delegate void ClosingSolidWorksDocHandler(ModelDoc2 solidWorksDoc);
        /// <summary>
        /// Raised by OnSolidWorksDocClosing with the closing document, before SolidWorksDoc is
        /// cleared.
        /// </summary>
        public event ClosingSolidWorksDocHandler ClosingSolidWorksDocCalled;
        /// <summary>
        /// Kept after the document closes; the saving code treats a non-null value with no open
        /// document as a session whose SolidWorks document was closed.
        /// </summary>
        public String LastClosedSolidWorksDocPath { get; set; }
        public int LastClosedSolidWorksDocLengthUnit { get; set; }

        internal static ModelSession Instance
        {
            get
            {
                if (instance == null)
                    instance = new ModelSession();
                return instance;
            }
        }

        private ModelSession()
        {
        }

        #endregion

        /// <summary>
        /// Appends a Model entry with the current time and _mphPath, building the Root/FileType
        /// skeleton first when no XML exists yet. Each call appends one more entry, so callers
        /// check CheckIfReferenceAlreadyExist first. Exceptions are only logged.
        /// </summary>
        public void AddMphReferenceToSolidWorksFileXml()
        {
            try
            {
                if (_mphPath.Length > 0)
                {
                    if (_solidWorksDocFileContentXml == null)
                    {
                        _solidWorksDocFileContentXml = new XmlDocument();
                        XmlDeclaration xmlDeclaration = _solidWorksDocFileContentXml.CreateXmlDeclaration("1.0", null, null);

                        XmlElement root = _solidWorksDocFileContentXml.CreateElement("Root");
                        _solidWorksDocFileContentXml.AppendChild(root);
                        XmlElement filetype = _solidWorksDocFileContentXml.CreateElement("FileType");
                        filetype.AppendChild(_solidWorksDocFileContentXml.CreateTextNode("Original"));
                        root.AppendChild(filetype);
                    }

                    XmlElement mphPathElement = _solidWorksDocFileContentXml.CreateElement("MphFile");
                    XmlElement dateTimeElement = _solidWorksDocFileContentXml.CreateElement("DateTime");
                    mphPathElement.AppendChild(_solidWorksDocFileContentXml.CreateTextNode(_mphPath));
                    dateTimeElement.AppendChild(_solidWorksDocFileContentXml.CreateTextNode(DateTime.Now.ToString()));

                    XmlElement modelNode = _solidWorksDocFileContentXml.CreateElement("Model");
                    modelNode.AppendChild(dateTimeElement);
                    modelNode.AppendChild(mphPathElement);

                    _solidWorksDocFileContentXml.DocumentElement.AppendChild(modelNode);
                }
            }
            catch (Exception e)
            {
                DebugMsgOutputer.writeExceptionToFile(e, AddIn.LogLevel.DEBUG);
            }
        }

        /// <summary>
        /// Returns true when the MphFile text of any Model entry equals MphFilePath. An exception,
        /// for example from a Model entry without MphFile, ends the scan, and whatever was found so
        /// far is returned.
        /// </summary>
        internal static bool CheckIfReferenceAlreadyExist()
        {
            bool exist = false;

            try
            {
                if (ModelSession.Instance.SolidWorksDocFileXml != null && 
                    ModelSession.Instance.SolidWorksDocFileXml.SelectNodes("//Model") != null && 
                    ModelSession.Instance.SolidWorksDocFileXml.SelectNodes("//Model").Count >= 1)
                {
                    foreach (XmlNode node in ModelSession.Instance.SolidWorksDocFileXml.SelectNodes("//Model"))
                    {
                        string mphPath = node.SelectSingleNode("MphFile").InnerText;
                        if (mphPath.CompareTo(ModelSession.Instance.MphFilePath) == 0)
                        {
                            exist = true;
                        }
                    }
                }
               
            }
            catch (Exception)
            {
            }
            return exist;
        }

        public bool SaveSolidWorksFileIntoMph
        {
            set
            {
                _saveSolidWorksFileIntoMph = value;

            }
            get
            {
                return _saveSolidWorksFileIntoMph;
            }
        }

        public bool SaveReferenceIntoSolidWorksFile
        {
            set
            {
                _saveReferenceIntoSolidWorksDocFile = value;

            }
            get
            {
                return _saveReferenceIntoSolidWorksDocFile;
            }
        }

        public bool SaveSolidWorksFile
        {
            set
            {
                _saveSolidWorksFile = value;
            }
            get
            {
                return _saveSolidWorksFile;
            }
        }

        /// <summary>
        /// Read from the document on every call, so the value follows any rename of that document.
        /// </summary>
        public string SolidWorksDocPath
        {
            get
            {
                return SolidWorksDoc.GetPathName();
            }
        }

        public string RennetorModelDocPath
        {
            get
            {
                return RennetorModelDoc.GetPathName();
            }
        }

        public ModelDoc2 SolidWorksDoc
        {
            get
            {
                return _solidWorksDoc; 
            }

            // Delegates are attached for the first document and moved when a different one is set;
            // setting the same document again changes nothing. Setting null, as
            // OnSolidWorksDocClosing does, takes the detach branch.
            set
            {
                if (_solidWorksDoc == null)
                {
                    _solidWorksDoc = value;
                    AttachSolidWorksDocDelegates();
                }
                else if (!_solidWorksDoc.Equals(value))
                {
                    DetachSolidWorksDocDelegates();
                    _solidWorksDoc = value;
                    AttachSolidWorksDocDelegates();
                }
            }
        }

        public ModelDocExtension SolidWorksDocExtension
        {
            get
            {
                return _solidWorksDoc.Extension;
            }
        }

        public ModelDoc2 RennetorModelDoc
        {
            get
            {
                return _rennetorModelDoc;
            }
            set
            {
                _rennetorModelDoc = value;
            }
        }

        public ModelDocExtension RennetorModelDocExtension
        {
            get
            {
                return _rennetorModelDoc.Extension;
            }
        }
    
        public string MphFilePath
        {
            set
            {
                _mphPath = value;
            }
            get
            {
                return _mphPath;
            }
        }

        public XmlDocument SolidWorksDocFileXml
        {
            set
            {
                _solidWorksDocFileContentXml = value;
            }
            get
            {
                return _solidWorksDocFileContentXml;
            }
        }
        /// <summary>
        /// True only when the SolidWorks file XML exists and has at least one Model entry; an
        /// exception gives false.
        /// </summary>
        public bool SolidWorksDocFileXmlContainsModels()
        {
            try
            {
                if (_solidWorksDocFileContentXml != null && _solidWorksDocFileContentXml.SelectNodes("//Model") != null &&
                    _solidWorksDocFileContentXml.SelectNodes("//Model").Count != 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }

        public XmlDocument InfoXml
        {
            set
            {
                _infoXml = value;
            }
            get
            {
                return _infoXml;
            }
        }

        public bool ShowSaveOptionsDialogWhenSaving
        {
            set
            {
                _showSaveOptionsDialogWhenSaving = value;
            }
            get
            {
                return _showSaveOptionsDialogWhenSaving;
            }
        }

        #region SW Related Funcitons

        /// <summary>
        /// Records the path and length unit before raising the event and clearing the document, so
        /// both values are still available after the close; the return value is always 0.
        /// </summary>
        public int OnSolidWorksDocClosing(int type)
        {
            int error = 0;

            ModelDoc2 swModel = ModelSession.Instance.SolidWorksDoc;

            ModelSession.Instance.LastClosedSolidWorksDocPath = swModel.GetPathName();
            ModelSession.Instance.LastClosedSolidWorksDocLengthUnit = swModel.LengthUnit;

            if (ClosingSolidWorksDocCalled != null)
            {
                ClosingSolidWorksDocCalled(swModel);
            }

            ModelSession.Instance.SolidWorksDoc = null;
            return error;
        }
        #endregion
    }
}
