using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;

namespace Rennetor.ComAddIn.AddIn.UserControls
{
    /// <summary>
    /// Lazily reads a model's picture, description, parent product name and documentation names
    /// from its model file, which is read as a zip archive. All reading happens once, on the first
    /// get of any resolved property.
    /// </summary>
    public class ModelLibraryModel
    {
        /// <summary>
        /// Set before any archive reading starts. After one attempt, later getters return whatever
        /// was found, even if that attempt failed partway.
        /// </summary>
        private bool _isResourcesResolved;

        private Image _modelImagePng;
        private string _description;
        private string _modelsParentProductName;
        private string _modelPdfName;
        private FileInfo _modelPdfPluginFileInfo;

        private DirectoryInfo _modelLibraryRoot;

        public string ModelName
        {
            get;
            set;
        }

        public FileInfo MphFileInfo
        {
            get;
            set;
        }

        /// <param name="modelLibraryRoot">The root directory of the model library</param>
        public ModelLibraryModel(DirectoryInfo modelLibraryRoot)
        {
            _modelLibraryRoot = modelLibraryRoot;
        }

        /// <value>The model image png.</value>
        public Image ModelImagePng
        {
            get
            {
                if (!_isResourcesResolved)
                {
                    ResolveResources();
                }
                return _modelImagePng;
            }
            set
            {
                _modelImagePng = value;
            }
        }

        /// <value>The name of the model PDF.</value>
        public string ModelPdfName
        {
            get
            {
                if (!_isResourcesResolved)
                {
                    ResolveResources();
                }
                return _modelPdfName;
            }
            set
            {
                _modelPdfName = value;
            }
        }


        /// <value>The model PDF plugin file info.</value>
        public FileInfo ModelPdfPluginFileInfo
        {
            get
            {
                if (!_isResourcesResolved)
                {
                    ResolveResources();
                }
                return _modelPdfPluginFileInfo;
            }
            set
            {
                _modelPdfPluginFileInfo = value;
            }
        }

        /// <value>The model description.</value>
        public string ModelDescription
        {
            get
            {
                if (!_isResourcesResolved)
                {
                    ResolveResources();
                }
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public string ModelsParentProductName
        {
            get
            {
                if (!_isResourcesResolved)
                {
                    ResolveResources();
                }
                return _modelsParentProductName;
            }
            set { _modelsParentProductName = value; }
        }

        /// <summary>
        /// Resolves the resources.
        /// </summary>
        private void ResolveResources()
        {
            try
            {
                // Set before the reads, not after. The ModelsParentProductName getter used below
                // would otherwise call this method again and recurse, and a broken file would be
                // reopened on every property access.
                _isResourcesResolved = true;
                //find zipentries with file XML after fileName attribute andget entity name and entityComments
                List<ZipFile.CompressedFileEntry> entries = ZipFile.ReadZipCompressedFile(MphFileInfo);

                foreach (ZipFile.CompressedFileEntry entry in entries)
                {
                    if (entry.FileName.CompareTo("model.xml") == 0)
                    {
                        using (MemoryStream ms = new MemoryStream(ZipFile.GetZipFileEntry(entry)))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(ms);
                            XmlNode nodeModel = doc.DocumentElement;
                            if (nodeModel != null)
                            {
                                // A model.xml without an entityComments or entityName attribute
                                // throws here. The catch below then ends resolution, so any image
                                // entry later in the archive is not read.
                                string comments = nodeModel.Attributes["entityComments"].InnerText;
                                // A value assigned through the setter before resolution wins over
                                // the one read from the file.
                                if (_modelsParentProductName == null)
                                {
                                    // The second token becomes the product name. For example,
                                    // "Heat_transfer/busbar" splits into Heat, transfer, busbar
                                    // and gives "transfer". A comment with neither '_' nor '/'
                                    // leaves the name null.
                                    string[] commentsWords = comments.Split(new char[] {'_', '/'});
                                    if (1 < commentsWords.Length)
                                    {
                                        ModelsParentProductName = commentsWords[1];
                                    }
                                    // A model name whose second '_' token is "llsw" overrides the
                                    // name taken from the comments. For example, "a_llsw_b" gives
                                    // "llsw".
                                    string[] parts = ModelName.Split('_');
                                    if (2 <= parts.Length && parts[1].CompareTo("llsw") == 0)
                                    {
                                        ModelsParentProductName = "llsw";
                                    }
                                }

                                // Like the product name, a description set beforehand is kept.
                                // Otherwise the whole comment text is used.
                                if (_description == null)
                                {
                                    ModelDescription = comments;
                                }
                                string entityName = nodeModel.Attributes["entityName"].InnerText;
                            }
                        }
                    }
                    if (entry.FileName.CompareTo("modelimage.png") == 0)
                    {
                        using (MemoryStream ms = new MemoryStream(ZipFile.GetZipFileEntry(entry)))
                        {
                            // Image.FromStream expects the stream to stay open for the image's
                            // lifetime. This stream is disposed when the using block ends, so
                            // ModelImagePng holds a Bitmap copy that does not depend on it.
                            using (Image outputImage = Image.FromStream(ms))
                            {
                                ModelImagePng = new Bitmap(outputImage);
                            }
                        }
                    }
                }

                // This getter does not resolve again, because the flag is already set. Without a
                // product name, neither documentation name is produced.
                if (ModelsParentProductName != null)
                {
                    // For example, product "transfer" and model "busbar" give
                    // "models.transfer.busbar.pdf".
                    ModelPdfName = "models." + ModelsParentProductName + "." + ModelName + ".pdf";

                    // The plugin archive is looked for in doc\plugins beside the model library
                    // root, that is, under the root's parent folder.
                    if (_modelLibraryRoot.Parent != null)
                    {
                        // plugins folder
                        ModelPdfPluginFileInfo = new FileInfo(Path.Combine(_modelLibraryRoot.Parent.FullName,
                                                                           "doc\\plugins\\com.rennetor.help.models." +
                                                                           ModelsParentProductName +
                                                                           "." + ModelName + ".jar"));
                    }
                }
            }
                //For most error our concern is that the image is not shown in case the model does not have 
                //a Thubmnail image and the comment is not present. The image is anyway not shown in the
                //model library combo box; instead the name should be shown.
            catch (Exception)
            {
                // Do nothing. 
            }
        }
    } // end of class ModelLibraryModel
} // end : namespace Rennetor.ComAddIn.AddIn.UserControls
