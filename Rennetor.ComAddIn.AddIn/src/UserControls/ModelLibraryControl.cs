/*
 * A WinForms user control that lists model files (.mph) as a tree, built from a models root folder
 * and from folders the user adds as extra libraries, and lets the user open a model, see its
 * embedded preview image and description, open its PDF, and change the root or the user libraries.
 * The constructor localizes the UI, loads a folder-to-icon map from an embedded XML resource, and
 * reads the root and user library paths from the prefs file in CsPaths.CsSettingsFolder. The tree
 * is built by AddModelsContent, which RefreshModelLibrary also calls, either by scanning every
 * folder or by keeping only folders and models named in a filter XML; both paths recurse through
 * subfolders and then reorder some top-level nodes. Every tree node key is a full file-system
 * path, and selection handling, duplicate checks and library removal all depend on that. Toolbar
 * actions rewrite the prefs file and rebuild the tree, while opening a model is handed to
 * subscribers of OpenModelCalled.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

#endregion

// ReSharper disable once CheckNamespace

namespace Rennetor.ComAddIn.AddIn.UserControls
{
    public class ModelLibraryControl : UserControl
    {
        /// <summary>
        /// Root folder scanned for built-in models. It starts as "models" under CsPaths.CsRoot and
        /// can be replaced by ResolveModelsLibraryRoot from the prefs file or by the set-root
        /// toolbar action; every scan and every ModelLibraryModel reads the current value.
        /// </summary>
        private DirectoryInfo _modelsDirectoryInfo = new DirectoryInfo(Path.Combine(CsPaths.CsRoot, "models"));

        /// <summary>
        /// Models from the root library, keyed by the .mph full path, which is also the node key,
        /// so AfterSelect and the PDF button can look a selected node up directly. User-library
        /// models are never registered here. Only RefreshModelLibrary clears it, and the builders
        /// skip paths already present.
        /// </summary>
        private readonly Dictionary<string, ModelLibraryModel> _modelLibraryModelsDict =
            new Dictionary<string, ModelLibraryModel>();

        /// <summary>
        /// Extra library folders added by the user, loaded from the usermodellibraries prefs line
        /// and written back by WriteUserDefLibToPreferences after every add or remove.
        /// </summary>
        private readonly List<DirectoryInfo> _userDefinedLibrariesDirectoryInfo = new List<DirectoryInfo>();

        /// <summary>
        /// Designer component container; Dispose releases it when it is non-null.
        /// </summary>
        private IContainer components;
        private PictureBox modelPictureBox;
        private Label titleLabel;
        private Button modelPdfButton;
        private Button openButton;
        private TreeView modelTreeView;
        private ToolStrip modelLibraryToolStrip;
        private ToolStripButton modelLibPathToolStripButton;
        private ToolStripButton refreshToolStripButton;
        private ToolStripButton removeSelectedToolStripButton;
        private ToolStripButton userModelLibraryToolStripButton;
        private ToolStripButton modelLibraryUpdateToolStripButton;
        private Label modelDescriptionLabel;
        private ToolStripButton toolStripButtonDynamicHelp;
        private ToolStripSeparator toolStripSeparator1;

        /// <summary>
        /// Maps a top-level folder name to an icon key of the form "modlib_&lt;producttag&gt;.png".
        /// Only AddAllModelsContent uses it, and only when the shared image list really holds that
        /// key.
        /// </summary>
        private readonly Dictionary<string, string> _defaultModelFolderIconsDictionary =
            new Dictionary<string, string>();

        /// <summary>
        /// Translation table handed to the constructor; Localize falls back to the key itself
        /// whenever a lookup fails.
        /// </summary>
        private readonly Dictionary<string, string> _localizationDictionary;
        /// <summary>
        /// Mode of the last build, kept so that RefreshModelLibrary rebuilds with the same filter.
        /// </summary>
        private ModelFilterContent _modelFilterContent;
        /// <summary>
        /// Parsed filter document for the filtered view, or null when the mode has no filter file
        /// or the file is absent.
        /// </summary>
        private XmlDocument _xmlModelFilter;
        /// <summary>
        /// Top-level node recorded by exact text while building; AddModelsContent moves it to index
        /// 0 once building is done.
        /// </summary>
        private TreeNode _rennetorMultiphysicsTreeNode;
        /// <summary>
        /// Top-level node recorded by another exact text; the builders move it to sit directly
        /// before the nodes held in _livelinksForCadProductsTreeNodes.
        /// </summary>
        private TreeNode _livelinkForMatlabTreeNode;

        /// <summary>
        /// Other top-level nodes whose text starts with the same prefix, keyed by their text and
        /// moved to the end of the tree. After a move, the stored values still point at the removed
        /// originals, so only the count is read afterwards.
        /// </summary>
        private readonly Dictionary<string, TreeNode> _livelinksForCadProductsTreeNodes =
            new Dictionary<string, TreeNode>();

        /// <summary>
        /// Order matters here. InitializeComponent must create the controls before they are
        /// labelled, and the root must be resolved before any tree build because the scans read
        /// _modelsDirectoryInfo. The tree stays empty until AddModelsContent is called. The remove,
        /// update and help buttons start disabled, and AfterSelect enables remove only for user
        /// library roots.
        /// </summary>
        public ModelLibraryControl(Dictionary<string, string> translationDictionary)
        {
            InitializeComponent();
            _localizationDictionary = translationDictionary;

            PopulateDefaultModelFolderIconsDictionary();

            // The designer leaves placeholder text in this label, so it is cleared before anything
            // is selected.
            modelDescriptionLabel.Text = "";
            modelPdfButton.Text = Localize("Model_PDF");
            openButton.Text = Localize("Open[file]");
            titleLabel.Text = Localize("Model_library");

            // The tree and the toolbar share CsResources.ImageList, so every ImageKey string set
            // below and every icon key given to tree nodes must exist in that list, or no image is
            // drawn.
            modelTreeView.ImageList = CsResources.ImageList;
            modelLibraryToolStrip.ImageList = CsResources.ImageList;

            refreshToolStripButton.ImageKey = "refresh.png";
            refreshToolStripButton.Text = Localize("Refresh");
            refreshToolStripButton.ToolTipText = refreshToolStripButton.Text;

            modelLibPathToolStripButton.ImageKey = "defineroot.png";
            modelLibPathToolStripButton.Text = Localize("Set_model_library_root");
            modelLibPathToolStripButton.ToolTipText = modelLibPathToolStripButton.Text;

            userModelLibraryToolStripButton.ImageKey = "new_model_library.png";
            userModelLibraryToolStripButton.Enabled = true;
            userModelLibraryToolStripButton.Text = Localize("Add_user_model_library");
            userModelLibraryToolStripButton.ToolTipText = userModelLibraryToolStripButton.Text;

            removeSelectedToolStripButton.ImageKey = "delete_selected.png";
            removeSelectedToolStripButton.Enabled = false;
            removeSelectedToolStripButton.Text = Localize("Remove_selected");
            removeSelectedToolStripButton.ToolTipText = removeSelectedToolStripButton.Text;

            modelLibraryUpdateToolStripButton.ImageKey = "model_library_update.png";
            modelLibraryUpdateToolStripButton.Enabled = false;
            modelLibraryUpdateToolStripButton.Text = Localize("Model_Library_update");
            modelLibraryUpdateToolStripButton.ToolTipText = modelLibraryUpdateToolStripButton.Text;

            toolStripButtonDynamicHelp.ImageKey = "dynamic_help.png";
            toolStripButtonDynamicHelp.Text = Localize("Dynamic_help");
            toolStripButtonDynamicHelp.ToolTipText = toolStripButtonDynamicHelp.Text;
            toolStripButtonDynamicHelp.Enabled = false;

            // The root is resolved first and the user libraries second. Neither call touches the
            // tree.
            ResolveModelsLibraryRoot();
            ResolveUserDefinedModelLibraries();
        }

        /// <summary>
        /// Takes the first embedded resource whose name ends with XmlDefaultModelFolderIcons.xml
        /// and, for each folder element, maps its name attribute to "modlib_" + producttag +
        /// ".png"; for example name="Heat_Transfer" with producttag="ht" gives "modlib_ht.png". Any
        /// failure, such as a missing attribute or a name that appears twice, is swallowed, and the
        /// entries added before it remain.
        /// </summary>
        private void PopulateDefaultModelFolderIconsDictionary()
        {
            try
            {
                var manifestResourceName = "";
                foreach (var s in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    if (!s.EndsWith("XmlDefaultModelFolderIcons.xml")) continue;
                    manifestResourceName = s;
                    break;
                }

                // With no matching resource the map stays empty, and every top-level folder then
                // gets the generic folder icon.
                if (manifestResourceName.Length == 0) return;

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResourceName))
                {
                    if (stream == null) return;

                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(stream);
                    var xmlFolderNodeList = xmlDoc.SelectNodes("//folder");
                    // ReSharper disable once PossibleNullReferenceException
                    foreach (XmlNode xmlNode in xmlFolderNodeList)
                    {
                        var name = xmlNode.Attributes.GetNamedItem("name").Value;
                        var producttag = xmlNode.Attributes.GetNamedItem("producttag").Value;
                        _defaultModelFolderIconsDictionary.Add(name, "modlib_" + producttag + ".png");
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes an XML document with one folder element per subdirectory of the current root,
        /// each carrying its name and an empty producttag attribute. This is the same shape that
        /// PopulateDefaultModelFolderIconsDictionary reads. Any error is swallowed.
        /// </summary>
        private void CreateDefaultModelFolderIconsXml(string outputFile)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                var xmlModelLibraryElement = xmlDoc.CreateElement("modellibrary");
                xmlDoc.AppendChild(xmlModelLibraryElement);
                foreach (var directoryInfo in _modelsDirectoryInfo.GetDirectories())
                {
                    var xmlFolderNode = xmlDoc.CreateElement("folder");
                    var nameAttribute = xmlDoc.CreateAttribute("name");
                    nameAttribute.Value = directoryInfo.Name;
                    var productTagAttribute = xmlDoc.CreateAttribute("producttag");

                    xmlFolderNode.Attributes.Append(nameAttribute);
                    xmlFolderNode.Attributes.Append(productTagAttribute);
                    xmlModelLibraryElement.AppendChild(xmlFolderNode);
                }

                xmlDoc.Save(outputFile);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Stores the parsed filter for a mode. AddModelsContent parses the file again on its own
        /// for the filtered mode, so this value matters only to reads made before that.
        /// </summary>
        public void SetModelFilterContent(ModelFilterContent modelFilterContent)
        {
            _xmlModelFilter = ReadXmlModelFilterFile(modelFilterContent);
        }

        /// <summary>
        /// Only LiveLinkForSolidWorksOneWindow has a filter: a fixed XML file in a fixed subfolder
        /// of the current root. Any other mode, or a missing file, yields null, which makes
        /// AddModelsContent fall back to the full scan. A malformed file throws from Load.
        /// </summary>
        private XmlDocument ReadXmlModelFilterFile(ModelFilterContent modelFilterContent)
        {
            switch (modelFilterContent)
            {
                case ModelFilterContent.LiveLinkForSolidWorksOneWindow:
                    var xmlOneWindowModelFilterFile =
                        new FileInfo(Path.Combine(_modelsDirectoryInfo.FullName,
                            "LiveLink_for_SolidWorks\\" + ".onewindowmodels.xml"));
                    if (!xmlOneWindowModelFilterFile.Exists) return null;
                    var xmlOneWindowModelFilterDoc = new XmlDocument();
                    xmlOneWindowModelFilterDoc.Load(xmlOneWindowModelFilterFile.FullName);
                    return xmlOneWindowModelFilterDoc;
            }
            return null;
        }

        /// <summary>
        /// Looks the key up and runs Regex.Unescape on the result, so escape sequences such as \n
        /// stored in the translation text become real characters. A missing key, a null key or a
        /// bad escape lands in the catch block and returns the key unchanged, so the UI then shows
        /// raw keys such as "Model_PDF".
        /// </summary>
        private string Localize(string input)
        {
            try
            {
                return Regex.Unescape(_localizationDictionary[input]);
            }
            catch (Exception)
            {
                return input;
            }
        }

        /// <summary>
        /// Reads the keys and values lines from the prefs file. Each is a comma-separated list, and
        /// the two are paired by position. A key names an installation root; where one converts to
        /// CsPaths.CsRoot (with / turned into \), the paired value becomes the models root. For
        /// example, with keys=a,b and values=x,y, if b matches then the converted y is used.
        /// </summary>
        private void ResolveModelsLibraryRoot()
        {
            try
            {
                var fileInfo = new FileInfo(Path.Combine(CsPaths.CsSettingsFolder, "rennetor.prefs"));
                if (fileInfo.Exists)
                {
                    var rennetorMlResFolderRootKeys = "";
                    var rennetorMlResFolderRootValues = "";
                    var rennetorMlResFolderRootKeysLineNumber = -1;
                    var rennetorMlResFolderRootValuesLineNumber = -1;

                    var rennetorPreferencesLines = File.ReadAllLines(fileInfo.FullName);

                    for (var i = 0; i < rennetorPreferencesLines.Length; i++)
                    {
                        // The values line is tested before the keys line in each pass, and the
                        // loop breaks only once both lines have been seen.
                        if (rennetorPreferencesLines[i].StartsWith("general.custom.modlibroot.values="))
                        {
                            rennetorMlResFolderRootValues = rennetorPreferencesLines[i]
                                .Replace("general.custom.modlibroot.values=", "");
                            rennetorMlResFolderRootValuesLineNumber = i;
                            if (rennetorMlResFolderRootKeysLineNumber != -1) break;
                        }

                        if (!rennetorPreferencesLines[i].StartsWith("general.custom.modlibroot.keys=")) continue;
                        rennetorMlResFolderRootKeys = rennetorPreferencesLines[i]
                            .Replace("general.custom.modlibroot.keys=", "");
                        rennetorMlResFolderRootKeysLineNumber = i;
                        if (rennetorMlResFolderRootValuesLineNumber != -1) break;
                    }

                    // Without a values line the default root stays.
                    if (rennetorMlResFolderRootValuesLineNumber == -1) return;

                    var rennetorMlResFolderRootValuesArray = rennetorMlResFolderRootValues.Split(new[] {','},
                        StringSplitOptions.RemoveEmptyEntries);
                    var rennetorMlResFolderRootKeysArray = rennetorMlResFolderRootKeys.Split(new[] {','},
                        StringSplitOptions.RemoveEmptyEntries);

                    // The lists are paired by index, so an empty or uneven pair cannot be matched
                    // and the default root is kept.
                    if (rennetorMlResFolderRootKeysArray.Length <= 0 ||
                        rennetorMlResFolderRootKeysArray.Length != rennetorMlResFolderRootValuesArray.Length) return;
                    for (var i = 0; i < rennetorMlResFolderRootKeysArray.Length; i++)
                    {
                        var rootKey = rennetorMlResFolderRootKeysArray[i];
                        // The loop does not break on a match, so when several keys match, the last
                        // one with a non-empty value wins. String.Compare here is case-sensitive.
                        if (String.Compare(ConvertPropertyPathToInternal(rootKey),
                                CsPaths.CsRoot.Replace("/", "\\")) != 0) continue;
                        var rootValue = rennetorMlResFolderRootValuesArray[i];
                        rootValue = ConvertPropertyPathToInternal(rootValue);
                        // An empty converted value leaves the previous root in place.
                        if (rootValue.Length > 0)
                            _modelsDirectoryInfo = new DirectoryInfo(rootValue);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read, parse or URI failure falls back to the default "models" folder under
                // CsPaths.CsRoot.
                _modelsDirectoryInfo = new DirectoryInfo(Path.Combine(CsPaths.CsRoot, "models"));
            }
        }

        /// <summary>
        /// Reads the first usermodellibraries line in the prefs file. Each comma-separated entry
        /// has its backslashes removed, which strips the escapes that WriteUserDefLibToPreferences
        /// puts before colons. It is then parsed as a URI, and its local path becomes a library
        /// folder. Nothing here is caught, so an unreadable file or a bad URI propagates to whoever
        /// constructs the control.
        /// </summary>
        private void ResolveUserDefinedModelLibraries()
        {
            var fileInfo = new FileInfo(Path.Combine(CsPaths.CsSettingsFolder, "rennetor.prefs"));
            if (!fileInfo.Exists) return;

            var rennetorPreferencesLines = File.ReadAllLines(fileInfo.FullName);
            foreach (var line in rennetorPreferencesLines)
            {
                if (!line.StartsWith("general.custom.usermodellibraries=")) continue;
                var strPreferenceValues = line.Replace("general.custom.usermodellibraries=", "");
                var userModelLibLocations =
                    strPreferenceValues.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var userModelLibLocation in userModelLibLocations)
                {
                    var uri = new Uri(userModelLibLocation.Replace("\\", ""));
                    _userDefinedLibrariesDirectoryInfo.Add(new DirectoryInfo(uri.LocalPath));
                }
                // Only the first matching line is used.
                return;
            }
        }

        /// <summary>
        /// Builds the tree for a mode. It clears the reorder fields but neither the existing nodes
        /// nor _modelLibraryModelsDict, so a repeated call adds only folders whose keys are not yet
        /// present; a full rebuild goes through RefreshModelLibrary. EndUpdate sits in finally, so
        /// painting resumes even when a builder throws.
        /// </summary>
        public void AddModelsContent(ModelFilterContent modelFilterContent)
        {
            // ReSharper disable once PossibleNullReferenceException
            modelTreeView.BeginUpdate();
            try
            {
                _rennetorMultiphysicsTreeNode = null;
                _livelinkForMatlabTreeNode = null;
                _livelinksForCadProductsTreeNodes.Clear();

                // Remembered so that RefreshModelLibrary can rebuild with the same mode.
                _modelFilterContent = modelFilterContent;

                switch (_modelFilterContent)
                {
                    case ModelFilterContent.AllModelsContent:
                        AddAllModelsContent();
                        break;
                    case ModelFilterContent.LiveLinkForSolidWorksOneWindow:
                        // A missing filter file turns the filtered mode into the full scan.
                        _xmlModelFilter = ReadXmlModelFilterFile(modelFilterContent);
                        if (_xmlModelFilter != null)
                            AddFilteredModelsContent();
                        else
                            AddAllModelsContent();
                        break;
                    default:
                        AddAllModelsContent();
                        break;
                }

                // Moves the RENNETOR Multiphysics node to the top. Inserting the clone at 0 shifts
                // the original down by one, e.g. from index 3 to 4, hence RemoveAt(index + 1).
                if (_rennetorMultiphysicsTreeNode != null && _rennetorMultiphysicsTreeNode.Index != 0)
                {
                    // Clone copies the node's whole subtree, so the moved node keeps its children.
                    // Afterwards _rennetorMultiphysicsTreeNode still refers to the removed
                    // original, not to the node now shown.
                    if (_rennetorMultiphysicsTreeNode.Clone() is TreeNode node)
                    {
                        var cmpNodeIndex = _rennetorMultiphysicsTreeNode.Index;
                        modelTreeView.Nodes.Insert(0, node);
                        modelTreeView.Nodes.RemoveAt(cmpNodeIndex + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller after the finally block has resumed painting.
                throw ex;
            }
            finally
            {
                modelTreeView.EndUpdate();
            }
        }

        /// <summary>
        /// Depth-first search that returns true as soon as this folder or any folder below it holds
        /// a file with the extension .mph, compared in lower case, so "X.MPH" counts. Subfolders
        /// are searched before the folder's own files. For root/a/b/x.mph, the call on b is true,
        /// which makes a and then root true. An access error is swallowed and returns whatever had
        /// been found before it.
        /// </summary>
        private bool CheckIfAnyModelsExist(DirectoryInfo directoryInfo)
        {
            var isModelFound = false;
            try
            {
                foreach (var directory in directoryInfo.GetDirectories())
                {
                    if (!CheckIfAnyModelsExist(directory)) continue;
                    isModelFound = true;
                    break;
                }

                if (isModelFound == false)
                {
                    foreach (var file in directoryInfo.GetFiles())
                    {
                        if (file.Extension.ToLower().CompareTo(".mph") != 0) continue;
                        isModelFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex) { }

            return isModelFound;
        }

        /// <summary>
        /// Filtered counterpart of CheckIfAnyModelsExist. It walks the filter's folder elements
        /// alongside the real directories: a child folder element matches a subdirectory with the
        /// same name, and a model element named N matches a file named exactly N + ".mph". It
        /// returns true if any match exists at any depth. Exceptions, such as a folder element
        /// without a name, are swallowed.
        /// </summary>
        private bool CheckIfAnyFilteredModelsExist(XmlNode xmlFolderNode, DirectoryInfo directoryInfo)
        {
            var isModelFound = false;
            try
            {
                var subFolders = xmlFolderNode.SelectNodes("./folder");
                var folderModels = xmlFolderNode.SelectNodes("./model");

                if (subFolders != null)
                {
                    foreach (XmlNode subFolderNode in subFolders)
                    {
                        foreach (var subFolderInfo in directoryInfo.GetDirectories())
                        {
                            if (subFolderNode.Attributes == null) continue;
                            if (subFolderNode.Attributes.GetNamedItem("name").Value.CompareTo(subFolderInfo.Name) !=
                                0)
                                continue;
                            // Recursion pairs each matching folder element with its directory, so
                            // a model only counts when the full folder path agrees with the XML
                            // nesting.
                            if (!CheckIfAnyFilteredModelsExist(subFolderNode, subFolderInfo)) continue;
                            isModelFound = true;
                            break;
                        }
                    }
                }

                if (folderModels != null)
                {
                    foreach (XmlNode folderModelNode in folderModels)
                    {
                        foreach (var folderModelFileInfo in directoryInfo.GetFiles())
                        {
                            if (folderModelNode.Attributes == null) continue;
                            // The name plus the lowercase ".mph" must equal the file name exactly,
                            // case included.
                            if ((folderModelNode.Attributes.GetNamedItem("name").Value + ".mph").CompareTo(
                                folderModelFileInfo.Name) != 0)
                                continue;
                            isModelFound = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) { }

            return isModelFound;
        }

        /// <summary>
        /// Filtered build. Each top-level directory of the root that matches a top-level folder
        /// element by name, and that holds at least one matching model, becomes a node;
        /// AddFilteredModelFolder then fills it. After that, the nodes whose text starts with the
        /// fixed prefix are moved to the end, the single exact-text node is moved before them, and
        /// the user libraries are appended.
        /// </summary>
        private void AddFilteredModelsContent()
        {
            if (_xmlModelFilter != null && _xmlModelFilter.DocumentElement != null)
            {
                var xmlFolderNodeList = _xmlModelFilter.DocumentElement.SelectNodes("./folder");
                foreach (var rootDirInfoFolder in _modelsDirectoryInfo.GetDirectories())
                {
                    // A directory already shown under its key is skipped, so repeated calls do not
                    // duplicate top-level nodes.
                    if (modelTreeView.Nodes.ContainsKey(rootDirInfoFolder.FullName.TrimEnd('\\'))) continue;
                    foreach (XmlNode xmlFolderNode in xmlFolderNodeList)
                    {
                        if (xmlFolderNode.Attributes.GetNamedItem("name").Value.CompareTo(rootDirInfoFolder.Name) !=
                            0) continue;
                        if (!CheckIfAnyFilteredModelsExist(xmlFolderNode, rootDirInfoFolder)) continue;
                        // This is true only when an earlier folder element with the same name
                        // already created the node in this loop; the second element's content is
                        // then merged into it.
                        if (modelTreeView.Nodes.ContainsKey(rootDirInfoFolder.FullName.TrimEnd('\\')))
                        {
                            AddFilteredModelFolder(rootDirInfoFolder,
                                modelTreeView.Nodes[rootDirInfoFolder.FullName.TrimEnd('\\')],
                                xmlFolderNode);
                        }
                        else
                        {
                            var nodeIcon = "modlibfolder.png";
                            var producttag = xmlFolderNode.Attributes.GetNamedItem("producttag").Value;
                            // The producttag icon is used only if the image list holds it,
                            // otherwise the generic folder icon.
                            if (modelTreeView.ImageList.Images.ContainsKey("modlib_" + producttag + ".png"))
                                nodeIcon = "modlib_" + producttag + ".png";
                            // ReSharper disable AssignNullToNotNullAttribute
                            var treeNode = modelTreeView.Nodes.Add(
                                rootDirInfoFolder.FullName.TrimEnd('\\'),
                                rootDirInfoFolder.Name.Replace("_", " "),
                                nodeIcon,
                                nodeIcon);
                            // These checks compare the display text, in which underscores have
                            // become spaces, so a folder "A_B" matches the text "A B".
                            if (treeNode.Text.CompareTo("RENNETOR Multiphysics") == 0)
                                _rennetorMultiphysicsTreeNode = treeNode;
                            else if (treeNode.Text.CompareTo("LiveLink for MATLAB") == 0)
                                _livelinkForMatlabTreeNode = treeNode;
                            else if (treeNode.Text.StartsWith("LiveLink for"))
                                _livelinksForCadProductsTreeNodes.Add(treeNode.Text, treeNode);
                            AddFilteredModelFolder(rootDirInfoFolder, treeNode, xmlFolderNode);
                        }

                        // ReSharper restore AssignNullToNotNullAttribute
                    }
                }
            }

            // Each recorded node that is not already last is replaced by a clone appended at the
            // end, so together they form a group at the bottom of the tree.
            if (_livelinksForCadProductsTreeNodes.Count != 0)
            {
                foreach (var treeNode in _livelinksForCadProductsTreeNodes.Values)
                {
                    if (treeNode.Index == modelTreeView.Nodes.Count - 1) continue;
                    if (treeNode.Clone() is TreeNode node)
                    {
                        modelTreeView.Nodes.Remove(treeNode);

                        modelTreeView.Nodes.Add(node);
                    }
                }
            }

            // It is inserted at Count minus the group size, which is directly before the group.
            // For example, with 6 nodes, 2 of them in the group and this node at index 1, removal
            // leaves 5 nodes, insertion at 5 - 2 = 3 puts it at index 3, and the group moves to
            // indices 4 and 5.
            if (_livelinkForMatlabTreeNode != null && _livelinkForMatlabTreeNode.Index != modelTreeView.Nodes.Count - 1)
            {
                if (_livelinkForMatlabTreeNode.Clone() is TreeNode treeNode)
                {
                    modelTreeView.Nodes.Remove(_livelinkForMatlabTreeNode);

                    modelTreeView.Nodes.Insert(
                        modelTreeView.Nodes.Count - _livelinksForCadProductsTreeNodes.Count, treeNode);
                }
            }

            // User libraries are added after the reordering, so they follow the built-in nodes.
            AddUserDefinedModels();

            modelTreeView.Refresh();
        }

        /// <summary>
        /// Full build. Every top-level folder of the root that has a .mph file somewhere below it
        /// becomes a node, with its icon from _defaultModelFolderIconsDictionary when the image
        /// list has that key; it then reorders and appends the user libraries exactly as
        /// AddFilteredModelsContent does.
        /// </summary>
        private void AddAllModelsContent()
        {
            var rootLevelFolders = _modelsDirectoryInfo.GetDirectories();
            foreach (var rootDirInfoFolder in rootLevelFolders)
            {
                if (modelTreeView.Nodes.ContainsKey(rootDirInfoFolder.FullName.TrimEnd('\\'))) continue;
                if (!CheckIfAnyModelsExist(rootDirInfoFolder)) continue;
                var nodeIcon = "modlibfolder.png";
                if (_defaultModelFolderIconsDictionary.ContainsKey(rootDirInfoFolder.Name) &&
                    modelTreeView.ImageList.Images.ContainsKey(_defaultModelFolderIconsDictionary[
                        rootDirInfoFolder.Name]))
                    nodeIcon = _defaultModelFolderIconsDictionary[rootDirInfoFolder.Name];
                // ReSharper disable once AssignNullToNotNullAttribute
                var treeNode = modelTreeView.Nodes.Add(
                    rootDirInfoFolder.FullName.TrimEnd('\\'),
                    rootDirInfoFolder.Name.Replace("_", " "),
                    nodeIcon,
                    nodeIcon);
                if (treeNode.Text.CompareTo("RENNETOR Multiphysics") == 0)
                    _rennetorMultiphysicsTreeNode = treeNode;
                else if (treeNode.Text.CompareTo("LiveLink for MATLAB") == 0)
                    _livelinkForMatlabTreeNode = treeNode;
                else if (treeNode.Text.StartsWith("LiveLink for"))
                    _livelinksForCadProductsTreeNodes.Add(treeNode.Text, treeNode);
                // Passing false registers these models in _modelLibraryModelsDict, which enables
                // the description and PDF on selection.
                AddModelFolder(rootDirInfoFolder, treeNode, false);
            }

            if (_livelinksForCadProductsTreeNodes.Count != 0)
            {
                foreach (var treeNode in _livelinksForCadProductsTreeNodes.Values)
                {
                    if (treeNode.Index == modelTreeView.Nodes.Count - 1) continue;
                    // This is the same move-to-end step as in the filtered build.
                    if (treeNode.Clone() is not TreeNode node) continue;
                    modelTreeView.Nodes.Remove(treeNode);
                    modelTreeView.Nodes.Add(node);
                }
            }

            // This places the node directly before the group at the end; see the worked example in
            // AddFilteredModelsContent.
            if (_livelinkForMatlabTreeNode != null && _livelinkForMatlabTreeNode.Index != modelTreeView.Nodes.Count - 1)
            {
                if (_livelinkForMatlabTreeNode.Clone() is TreeNode treeNode)
                {
                    modelTreeView.Nodes.Remove(_livelinkForMatlabTreeNode);

                    modelTreeView.Nodes.Insert(
                        modelTreeView.Nodes.Count - _livelinksForCadProductsTreeNodes.Count, treeNode);
                }
            }

            AddUserDefinedModels();

            modelTreeView.Refresh();
        }

        /// <summary>
        /// Adds one top-level node per user library not yet shown. The key is the full path with
        /// any trailing backslash trimmed, and the text is the folder name with underscores left as
        /// they are. The folder is added even when it holds no models, and its models are not
        /// registered in _modelLibraryModelsDict.
        /// </summary>
        private void AddUserDefinedModels()
        {
            foreach (var userDefDirInfo in _userDefinedLibrariesDirectoryInfo)
            {
                if (modelTreeView.Nodes.ContainsKey(userDefDirInfo.FullName)) continue;
                var nodeIcon = "modlibfolder.png";

                var treeNode = modelTreeView.Nodes.Add(
                    userDefDirInfo.FullName.TrimEnd('\\'),
                    userDefDirInfo.Name,
                    nodeIcon,
                    nodeIcon);
                AddModelFolder(userDefDirInfo, treeNode, true);
            }
        }

        /// <summary>
        /// Recursive fill for the filtered view. A subdirectory gets a child node only if it has
        /// subfolders or .mph files of its own, matches a child folder element by name, and holds
        /// matching models; an existing child is recursed into instead of being added again. Then
        /// each .mph file whose name, with ".mph" removed, equals a model element's name becomes a
        /// leaf carrying that element's product tag and description.
        /// </summary>
        private void AddFilteredModelFolder(DirectoryInfo directoryInfo, TreeNode node, XmlNode xmlFolderNode)
        {
            var subFolders = xmlFolderNode.SelectNodes("./folder");
            var folderModels = xmlFolderNode.SelectNodes("./model");

            if (subFolders != null)
            {
                foreach (var subDirInfoFolder in directoryInfo.GetDirectories())
                {
                    // This cheap test on the directory listing rejects empty folders before any
                    // XML matching or deeper search.
                    if (subDirInfoFolder.GetDirectories().Length == 0 && subDirInfoFolder.GetFiles("*.mph").Length == 0)
                        continue;
                    if (!node.Nodes.ContainsKey(subDirInfoFolder.FullName))
                    {
                        foreach (XmlNode subFolderNode in subFolders)
                        {
                            if (subFolderNode.Attributes.GetNamedItem("name").Value.CompareTo(subDirInfoFolder.Name) !=
                                0) continue;
                            if (!CheckIfAnyFilteredModelsExist(subFolderNode, subDirInfoFolder)) continue;
                            var subTreeNode = node.Nodes.Add(
                                subDirInfoFolder.FullName.TrimEnd('\\'),
                                subDirInfoFolder.Name.Replace("_", " "),
                                "modlibfolder.png",
                                "modlibfolder.png");
                            AddFilteredModelFolder(subDirInfoFolder, subTreeNode, subFolderNode);
                            // Only the first folder element with this name is used for a new
                            // child.
                            break;
                        }
                    }
                    else
                    {
                        foreach (XmlNode subFolderNode in subFolders)
                        {
                            if (subFolderNode.Attributes.GetNamedItem("name").Value.CompareTo(subDirInfoFolder.Name) !=
                                0) continue;
                            var subTreeNode = node.Nodes[subDirInfoFolder.FullName];
                            AddFilteredModelFolder(subDirInfoFolder, subTreeNode, subFolderNode);
                            break;
                        }
                    }
                }
            }

            // Leaves are collected first and added after all subfolders, so folder nodes come
            // before model leaves under each parent.
            var modelLibraryModelsList = new List<ModelLibraryModel>();
            foreach (var file in directoryInfo.GetFiles())
            {
                if (!file.Name.ToLower().EndsWith(".mph")) continue;
                foreach (XmlNode folderModelNode in folderModels)
                {
                    if (folderModelNode.Attributes == null) continue;
                    if (folderModelNode.Attributes.GetNamedItem("name").Value.CompareTo(file.Name.Replace(".mph", "")) !=
                        0)
                        continue;
                    modelLibraryModelsList.Add(ResolveModelLibraryMph(file, folderModelNode));
                    break;
                }
            }

            foreach (var mdl in modelLibraryModelsList)
            {
                // A path already registered gets no new leaf. This stops a second pass, or a
                // second matching model element, from duplicating leaves, and it keeps the
                // dictionary key identical to the leaf's node key.
                if (_modelLibraryModelsDict.ContainsKey(mdl.MphFileInfo.FullName)) continue;
                node.Nodes.Add(mdl.MphFileInfo.FullName, mdl.ModelName, "general_leaf.png", "general_leaf.png");
                _modelLibraryModelsDict.Add(mdl.MphFileInfo.FullName, mdl);
            }
        }

        /// <summary>
        /// Recursive fill for the full view and for user libraries. Subfolders that are empty or
        /// hold no .mph file at any depth are skipped; the others become child nodes and are filled
        /// in turn, then the folder's own .mph files become leaves. With userDefinedLibrary false
        /// each leaf is added once and registered; with true it is always added and never
        /// registered, so selection reads its preview from the file itself.
        /// </summary>
        private void AddModelFolder(DirectoryInfo directoryInfo, TreeNode node, bool userDefinedLibrary)
        {
            foreach (var subDirInfoFolder in directoryInfo.GetDirectories())
            {
                if (subDirInfoFolder.GetDirectories().Length == 0 && subDirInfoFolder.GetFiles("*.mph").Length == 0)
                    continue;
                if (node.Nodes.ContainsKey(subDirInfoFolder.FullName)) continue;
                // This skips subtrees with no model anywhere below them, so no empty folder nodes
                // appear.
                if (!CheckIfAnyModelsExist(subDirInfoFolder)) continue;
                var subTreeNode = node.Nodes.Add(
                    subDirInfoFolder.FullName.TrimEnd('\\'),
                    subDirInfoFolder.Name.Replace("_", " "),
                    "modlibfolder.png",
                    "modlibfolder.png");
                AddModelFolder(subDirInfoFolder, subTreeNode, userDefinedLibrary);
            }

            var modelLibraryModelsList = new List<ModelLibraryModel>();
            foreach (var file in directoryInfo.GetFiles())
            {
                if (!file.Name.ToLower().EndsWith(".mph")) continue;
                modelLibraryModelsList.Add(ResolveModelLibraryMph(file));
            }

            foreach (var mdl in modelLibraryModelsList)
            {
                if (!userDefinedLibrary)
                {
                    if (_modelLibraryModelsDict.ContainsKey(mdl.MphFileInfo.FullName)) continue;
                    node.Nodes.Add(mdl.MphFileInfo.FullName, mdl.ModelName, "general_leaf.png", "general_leaf.png");
                    _modelLibraryModelsDict.Add(mdl.MphFileInfo.FullName, mdl);
                }
                else
                {
                    // User-library leaves skip the duplicate check because their paths never enter
                    // the dictionary.
                    node.Nodes.Add(mdl.MphFileInfo.FullName, mdl.ModelName, "general_leaf.png", "general_leaf.png");
                }
            }
        }

        /// <summary>
        /// Creates a model record bound to the current root, named after the file minus ".mph"; for
        /// example "busbar.mph" becomes "busbar".
        /// </summary>
        private ModelLibraryModel ResolveModelLibraryMph(FileInfo mphModelFile)
        {
            var modelLibraryModel = new ModelLibraryModel(_modelsDirectoryInfo)
            {
                MphFileInfo = mphModelFile,
                ModelName = mphModelFile.Name.Replace(".mph", "")
            };
            return modelLibraryModel;
        }

        /// <summary>
        /// Same as the one-argument overload, plus the product tag from the nearest ancestor
        /// element that has one and a description key. With descriptiontag="ht" and model "busbar"
        /// the key is "modeldescr_ht/busbar", which AfterSelect passes to Localize.
        /// </summary>
        private ModelLibraryModel ResolveModelLibraryMph(FileInfo mphModelFile, XmlNode xmlModelNode)
        {
            var modelLibraryModel = new ModelLibraryModel(_modelsDirectoryInfo)
            {
                MphFileInfo = mphModelFile,
                ModelName = mphModelFile.Name.Replace(".mph", "")
            };

            var producttag = findParentProductTag(xmlModelNode);
            if (producttag != null)
                modelLibraryModel.ModelsParentProductName = producttag;
            if (xmlModelNode.Attributes != null && xmlModelNode.Attributes.GetNamedItem("descriptiontag") != null)
                modelLibraryModel.ModelDescription = "modeldescr_" +
                                                     xmlModelNode.Attributes.GetNamedItem("descriptiontag").InnerText +
                                                     "/" + modelLibraryModel.ModelName;

            return modelLibraryModel;
        }

        /// <summary>
        /// Climbs from the parent of the given node until an element carries producttag and returns
        /// that value; the node's own attribute is not checked. For
        /// folder(producttag=ht)/folder/model it returns "ht". It returns null at the document
        /// node, whose Attributes is null, or at a node without a parent.
        /// </summary>
        private string findParentProductTag(XmlNode xmlNode)
        {
            if (xmlNode.ParentNode == null) return null;
            if (xmlNode.ParentNode.Attributes != null)
                return xmlNode.ParentNode.Attributes.GetNamedItem("producttag") != null
                    ? xmlNode.ParentNode.Attributes.GetNamedItem("producttag").Value
                    : findParentProductTag(xmlNode.ParentNode);

            return null;
        }

        /// <summary>
        /// Node keys are full paths, so a key ending in .mph in any letter case is taken as a model
        /// file. Folders, library roots and an empty selection return null.
        /// </summary>
        public FileInfo GetSelectedModelLibraryModelMph()
        {
            if (modelTreeView.SelectedNode != null && modelTreeView.SelectedNode.Name.ToLower().EndsWith(".mph"))
                return new FileInfo(modelTreeView.SelectedNode.Name);
            return null;
        }

        /// <summary>
        /// Searches the whole tree, all levels included, for nodes with this key (a full path) and
        /// sets the text of each one found.
        /// </summary>
        public void SetNodeText(string nodeKey, string nodeText)
        {
            var foundNodes = modelTreeView.Nodes.Find(nodeKey, true);
            foreach (var node in foundNodes)
                node.Text = nodeText;
        }

        /// <summary>
        /// Every dependent control is reset first, so a selection that fits no case below leaves
        /// everything disabled and blank. A top-level node enables remove only when it is a user
        /// library root. A model leaf enables open; a registered model also shows its stored image,
        /// its localized description and the PDF button, while any other model has its preview read
        /// from inside the .mph file.
        /// </summary>
        private void modelTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            removeSelectedToolStripButton.Enabled = false;
            openButton.Enabled = false;
            modelPdfButton.Enabled = false;
            modelDescriptionLabel.Text = "";
            // The placeholder picture is used whenever there is no model preview to show.
            modelPictureBox.Image = modelTreeView.ImageList.Images["modlib_empty.png"];

            if (e.Node == null) return;
            if (e.Node.Level == 0)
            {
                foreach (var userDefDir in _userDefinedLibrariesDirectoryInfo)
                {
                    // This compares against the trimmed path because top-level node keys are
                    // stored trimmed.
                    if (userDefDir.FullName.TrimEnd('\\').CompareTo(e.Node.Name) != 0) continue;
                    removeSelectedToolStripButton.Enabled = true;
                }
            }
            else if (e.Node.Name.ToLower().EndsWith(".mph"))
            {
                openButton.Enabled = true;
                if (_modelLibraryModelsDict.ContainsKey(e.Node.Name))
                {
                    modelPictureBox.Image = _modelLibraryModelsDict[e.Node.Name].ModelImagePng;
                    modelDescriptionLabel.Text = Localize(_modelLibraryModelsDict[e.Node.Name].ModelDescription);
                    modelPdfButton.Enabled = true;
                }
                else
                {
                    // The .mph file is read as a zip archive, and its entry named exactly
                    // "modelimage.png" supplies the preview.
                    var mphModelFileCompressedFiles =
                        ZipFile.ReadZipCompressedFile(new FileInfo(e.Node.Name));
                    foreach (var compressedFile in mphModelFileCompressedFiles)
                    {
                        if (compressedFile.FileName.CompareTo("modelimage.png") != 0) continue;
                        // The stream is left open because an Image created by Image.FromStream
                        // needs its stream for as long as the image is used.
                        var imageStream = new MemoryStream(ZipFile.GetZipFileEntry(compressedFile));
                        var img = Image.FromStream(imageStream);
                        modelPictureBox.Image = img;
                    }
                }
            }
        }


        private void openButton_Click(object sender, EventArgs e)
        {
            // The selected model file, or null when no model is selected, is passed to every
            // subscriber; with no subscriber nothing happens.
            OpenModelCalled?.Invoke(GetSelectedModelLibraryModelMph());
        }

        /// <summary>
        /// Works only for registered models that have an existing PDF archive. Each entry named
        /// ModelPdfName is extracted into a csmodelpdf folder under the temp path, and the
        /// extracted file is passed to Process.Start. Every error is swallowed, so a failure leaves
        /// no visible trace.
        /// </summary>
        private void modelPdfButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (modelTreeView.SelectedNode != null &&
                    _modelLibraryModelsDict.ContainsKey(modelTreeView.SelectedNode.Name))
                {
                    var modelLibraryModel = _modelLibraryModelsDict[modelTreeView.SelectedNode.Name];
                    if (modelLibraryModel.ModelPdfPluginFileInfo != null && modelLibraryModel.ModelPdfPluginFileInfo.Exists)
                    {
                        var pdfPlugInFileCompressedFiles =
                        ZipFile.ReadZipCompressedFile(modelLibraryModel.ModelPdfPluginFileInfo);
                        foreach (var compressedFile in pdfPlugInFileCompressedFiles)
                        {
                            if (compressedFile.FileName.CompareTo(modelLibraryModel.ModelPdfName) != 0) continue;
                            var csModelPdfTempFile =
                            new FileInfo(Path.Combine(Path.GetTempPath(),
                                @"csmodelpdf\" + modelLibraryModel.ModelPdfName));
                            // The temp subfolder is created before extracting into it.
                            if (!Directory.Exists(csModelPdfTempFile.DirectoryName))
                                Directory.CreateDirectory(csModelPdfTempFile.DirectoryName);
                            ZipFile.ExtractZipFileEntry(compressedFile, csModelPdfTempFile.DirectoryName);
                            // The file is started only when extraction really produced a file
                            // under the expected name.
                            if (csModelPdfTempFile.Exists) System.Diagnostics.Process.Start(csModelPdfTempFile.FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void refreshToolStripButton_Click(object sender, EventArgs e)
        {
            RefreshModelLibrary();
        }

        /// <summary>
        /// Clears both the tree and the model dictionary, so the duplicate guards in the builders
        /// do not skip anything, resets the preview, and rebuilds with the last mode. User
        /// libraries come back from _userDefinedLibrariesDirectoryInfo.
        /// </summary>
        private void RefreshModelLibrary()
        {
            modelTreeView.Nodes.Clear();
            _modelLibraryModelsDict.Clear();
            modelDescriptionLabel.Text = "";
            modelPictureBox.Image = modelTreeView.ImageList.Images["modlib_empty.png"];
            AddModelsContent(_modelFilterContent);
        }

        /// <summary>
        /// Turns a path in the prefs file's escaped form into the backslash form that is compared
        /// with CsPaths.CsRoot.
        /// </summary>
        private string ConvertPropertyPathToInternal(string path)
        {
            var regexPattern = @"(\w+)\\\:";
            var comPattern = new Regex(regexPattern, RegexOptions.IgnoreCase);
            var comMatch = comPattern.Match(path);

            // When a word followed by a backslash and a colon is found, that escape is rewritten
            // and the string is split on backslashes, dropping empty pieces, so doubled separators
            // collapse. The pieces are then rejoined by the loop below.
            if (comMatch.Success && comMatch.Groups.Count != 0)
            {
                var driveLetter = comMatch.Groups[1].Captures[0].Value;
                var internalDrive = path.Replace(driveLetter + @"\\:", driveLetter + @":");
                var strPathItems = internalDrive.Split(new[] {@"\"}, StringSplitOptions.RemoveEmptyEntries);
                var sb = new StringBuilder();
                var isFirstItem = true;
                foreach (var strPathItem in strPathItems)
                {
                    // The first piece is appended without a following backslash, each later piece
                    // is followed by one, and the final trailing backslash is trimmed.
                    sb.Append(strPathItem);
                    if (!isFirstItem)
                        sb.Append(@"\");
                    else
                        isFirstItem = false;
                }

                return sb.ToString().TrimEnd('\\');
            }

            // Anything else is parsed as an absolute URI. A relative path makes this throw, which
            // ResolveModelsLibraryRoot catches.
            var uri = new Uri(path);
            return uri.LocalPath.Replace('/', '\\').TrimEnd('\\');
        }

        /// <summary>
        /// Turns a backslash path into the prefs file's escaped form by doubling every backslash
        /// and escaping the colon after the first drive-like match. For example, C:\Models becomes
        /// C:\\Models and then C\:\\Models. Without a colon, the path goes through a URI and its
        /// local path has its backslashes doubled.
        /// </summary>
        private string ConvertInternalPathToProperty(string path)
        {
            var regexPattern = @"(\w+):";
            var comPattern = new Regex(regexPattern, RegexOptions.IgnoreCase);
            var comMatch = comPattern.Match(path);

            if (comMatch.Success && comMatch.Groups.Count != 0)
            {
                var driveLetter = comMatch.Groups[1].Captures[0].Value;
                return path.Replace(@"\", @"\\").Replace(driveLetter + @":", driveLetter + @"\:");
            }

            var uri = new Uri(path.Replace('\\', '/'));
            return uri.LocalPath.Replace(@"\", @"\\");
        }

        /// <summary>
        /// Set-root action, which does nothing if the prefs file is absent. It reads the keys and
        /// values lines again, preselects in the folder dialog the root currently configured for
        /// this installation, and saves the chosen folder: it overwrites this installation's value,
        /// appends a new key/value pair, or appends both lines. The tree is rebuilt only when the
        /// root actually changes.
        /// </summary>
        private void modelLibPathToolStripButton_Click(object sender, EventArgs e)
        {
            var fileInfo = new FileInfo(Path.Combine(CsPaths.CsSettingsFolder, "rennetor.prefs"));
            if (fileInfo.Exists)
            {
                var rennetorMlResFolderRootKeys = "";
                var rennetorMlResFolderRootValues = "";
                var rennetorMlResFolderRootKeysLineNumber = -1;
                var rennetorMlResFolderRootValuesLineNumber = -1;

                var rennetorPreferencesLines = File.ReadAllLines(fileInfo.FullName);
                for (var i = 0; i < rennetorPreferencesLines.Length; i++)
                {
                    if (rennetorPreferencesLines[i].StartsWith("general.custom.modlibroot.values="))
                    {
                        rennetorMlResFolderRootValues =
                            rennetorPreferencesLines[i].Replace("general.custom.modlibroot.values=", "");
                        rennetorMlResFolderRootValuesLineNumber = i;
                        if (rennetorMlResFolderRootKeysLineNumber != -1) break;
                    }

                    if (!rennetorPreferencesLines[i].StartsWith("general.custom.modlibroot.keys=")) continue;
                    rennetorMlResFolderRootKeys =
                        rennetorPreferencesLines[i].Replace("general.custom.modlibroot.keys=", "");
                    rennetorMlResFolderRootKeysLineNumber = i;
                    if (rennetorMlResFolderRootValuesLineNumber != -1) break;
                }

                var fbd = new FolderBrowserDialog {Description = Localize("Set_model_library_root")};
                var currentRootSettingIndex = -1;
                // This records which pair belongs to this installation; when several match, the
                // last one with a non-empty value wins, as in ResolveModelsLibraryRoot.
                if (rennetorMlResFolderRootValuesLineNumber != -1 && rennetorMlResFolderRootKeysLineNumber != -1)
                {
                    var rennetorMlResFolderRootValuesArray = rennetorMlResFolderRootValues.Split(new[] {','},
                        StringSplitOptions.RemoveEmptyEntries);
                    var rennetorMlResFolderRootKeysArray = rennetorMlResFolderRootKeys.Split(new[] {','},
                        StringSplitOptions.RemoveEmptyEntries);

                    if (rennetorMlResFolderRootKeysArray.Length > 0 &&
                        rennetorMlResFolderRootKeysArray.Length == rennetorMlResFolderRootValuesArray.Length)
                    {
                        for (var i = 0; i < rennetorMlResFolderRootKeysArray.Length; i++)
                        {
                            var rootKey = rennetorMlResFolderRootKeysArray[i];
                            if (String.Compare(ConvertPropertyPathToInternal(rootKey),
                                    CsPaths.CsRoot.Replace("/", "\\")) != 0) continue;
                            {
                                var rootValue = rennetorMlResFolderRootValuesArray[i];
                                rootValue = ConvertPropertyPathToInternal(rootValue);
                                if (rootValue.Length <= 0) continue;
                                fbd.SelectedPath = rootValue;
                                currentRootSettingIndex = i;
                            }
                        }
                    }
                }

                fbd.ShowNewFolderButton = true;
                if (fbd.ShowDialog() != DialogResult.OK) return;
                // Because node keys are full paths, this rejects a folder that already appears
                // anywhere in the tree as a root, a subfolder or a library. Only an exact key
                // match is caught.
                var duplicateResults = modelTreeView.Nodes.Find(fbd.SelectedPath, true);
                if (duplicateResults.Length != 0)
                {
                    MessageBox.Show(
                        Localize(
                            "It_is_not_possible_to_add_a_library_identical_to,_containing,_or_being_contained_in,_any_already_used_library."),
                        Localize("Duplicate_model_libraries"),
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                var setSelectedPathValue = fbd.SelectedPath;

                if (currentRootSettingIndex != -1)
                {
                    // The same split as before is used, so currentRootSettingIndex still points at
                    // this installation's entry. Entries are rejoined with commas and the trailing
                    // comma is trimmed.
                    var preferenceValuesArray = rennetorMlResFolderRootValues.Split(new[] {','},
                        StringSplitOptions.RemoveEmptyEntries);
                    preferenceValuesArray[currentRootSettingIndex] = ConvertInternalPathToProperty(setSelectedPathValue);
                    var sb = new StringBuilder();
                    foreach (var preferenceValue in preferenceValuesArray)
                    {
                        sb.Append(preferenceValue);
                        sb.Append(",");
                    }

                    rennetorMlResFolderRootValues = sb.ToString().TrimEnd(',');
                    rennetorPreferencesLines[rennetorMlResFolderRootValuesLineNumber] =
                        "general.custom.modlibroot.values=" + rennetorMlResFolderRootValues;
                }
                else if (rennetorMlResFolderRootValuesLineNumber != -1 && rennetorMlResFolderRootKeysLineNumber != -1)
                {
                    rennetorPreferencesLines[rennetorMlResFolderRootValuesLineNumber] =
                        "general.custom.modlibroot.values=" + rennetorMlResFolderRootValues + "," +
                        ConvertInternalPathToProperty(setSelectedPathValue);
                    rennetorPreferencesLines[rennetorMlResFolderRootKeysLineNumber] =
                        "general.custom.modlibroot.keys=" + rennetorMlResFolderRootKeys + "," +
                        ConvertInternalPathToProperty(CsPaths.CsRoot.Replace("/", "\\"));
                }
                else
                {
                    // Neither case above applies, so the array is grown by two and new values and
                    // keys lines are appended at the end.
                    var bufferArray = new string[rennetorPreferencesLines.Length];
                    rennetorPreferencesLines.CopyTo(bufferArray, 0);
                    rennetorPreferencesLines = new string[rennetorPreferencesLines.Length + 2];
                    bufferArray.CopyTo(rennetorPreferencesLines, 0);
                    rennetorPreferencesLines[bufferArray.Length] = "general.custom.modlibroot.values=" +
                                                                 ConvertInternalPathToProperty(setSelectedPathValue);
                    rennetorPreferencesLines[bufferArray.Length + 1] = "general.custom.modlibroot.keys=" +
                                                                     ConvertInternalPathToProperty(
                                                                         CsPaths.CsRoot.Replace("/", "\\"));
                }

                // When the path is unchanged the tree is kept as is. The prefs file is written in
                // either case.
                if (_modelsDirectoryInfo.FullName.CompareTo(setSelectedPathValue) != 0)
                {
                    _modelsDirectoryInfo = new DirectoryInfo(setSelectedPathValue);
                    RefreshModelLibrary();
                }

                File.WriteAllLines(fileInfo.FullName, rennetorPreferencesLines);
            }
        }

        private void WriteUserDefLibToPreferences()
        {
            var fileInfo = new FileInfo(Path.Combine(CsPaths.CsSettingsFolder, "rennetor.prefs"));
            if (!fileInfo.Exists) return;

            var rennetorPreferencesLines = File.ReadAllLines(fileInfo.FullName);
            var preferenceLine = -1;
            for (var i = 0; i < rennetorPreferencesLines.Length; i++)
            {
                if (!rennetorPreferencesLines[i].StartsWith("general.custom.usermodellibraries=")) continue;
                preferenceLine = i;
                break;
            }


            var sb = new StringBuilder();
            sb.Append("general.custom.usermodellibraries=");
            foreach (var userDefDirInfo in _userDefinedLibrariesDirectoryInfo)
            {
                var uri = new Uri(userDefDirInfo.FullName);
                var regexPattern = @"file:///(\w+):/";
                var comPattern = new Regex(regexPattern, RegexOptions.IgnoreCase);
                var comMatch = comPattern.Match(uri.ToString());
                var strPath = uri.ToString();

                // Groups.Count counts group 0 as well, so 2 means the one capture group, the drive
                // name, is present.
                if (comMatch.Success && comMatch.Groups.Count == 2)
                {
                    var driveLetter = comMatch.Groups[1].Captures[0].Value;
                    strPath = strPath.Replace("file:///" + driveLetter + ":/",
                        "file\\:/" + driveLetter + "\\:/");
                }

                sb.Append(strPath);
                sb.Append(",");
            }

            if (preferenceLine != -1)
            {
                rennetorPreferencesLines[preferenceLine] = sb.ToString().TrimEnd(',');
            }
            else
            {
                var newPrefLines = new List<string>();
                newPrefLines.AddRange(rennetorPreferencesLines);
                newPrefLines.Add(sb.ToString().TrimEnd(','));
                rennetorPreferencesLines = newPrefLines.ToArray();
            }

            File.WriteAllLines(fileInfo.FullName, rennetorPreferencesLines);
        }

        /// <summary>
        /// Add-library action. The chosen folder is rejected if its path is already a node key. The
        /// new library is then built into a detached node, and it is also rejected if any of that
        /// node's direct children already has a key in the tree, for example when an existing
        /// top-level library is a subfolder of the choice. Only after both checks is it recorded,
        /// saved to prefs and shown.
        /// </summary>
        private void userModelLibraryToolStripButton_Click(object sender, EventArgs e)
        {
            var fbd = new FolderBrowserDialog {Description = Localize("Add_user_model_library")};
            fbd.ShowNewFolderButton = true;
            if (fbd.ShowDialog() != DialogResult.OK) return;
            var duplicateResults = modelTreeView.Nodes.Find(fbd.SelectedPath, true);
            if (duplicateResults.Length != 0)
            {
                MessageBox.Show(
                    Localize(
                        "It_is_not_possible_to_add_a_library_identical_to,_containing,_or_being_contained_in,_any_already_used_library."),
                    Localize("Duplicate_model_libraries"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            var treeNode = new TreeNode();
            var selectedPathInfo = new DirectoryInfo(fbd.SelectedPath);
            treeNode.Name = selectedPathInfo.FullName;
            treeNode.Text = selectedPathInfo.Name;
            treeNode.ImageKey = "modlibfolder.png";
            treeNode.SelectedImageKey = "modlibfolder.png";
            // The detached node is not in modelTreeView yet, so the Find calls below compare only
            // against the libraries already shown.
            AddModelFolder(new DirectoryInfo(fbd.SelectedPath), treeNode, true);
            foreach (TreeNode childNode in treeNode.Nodes)
            {
                duplicateResults = modelTreeView.Nodes.Find(childNode.Name, true);
                if (duplicateResults.Length == 0) continue;
                MessageBox.Show(
                    Localize(
                        "It_is_not_possible_to_add_a_library_identical_to,_containing,_or_being_contained_in,_any_already_used_library."),
                    Localize("Duplicate_model_libraries"),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // The list is updated before WriteUserDefLibToPreferences runs, because that method
            // writes the whole list.
            _userDefinedLibrariesDirectoryInfo.Add(new DirectoryInfo(fbd.SelectedPath));
            WriteUserDefLibToPreferences();
            modelTreeView.Nodes.Add(treeNode);
        }

        /// <summary>
        /// Removes the user library whose trimmed root path equals the selected node's key; any
        /// other selection finds nothing and returns. The prefs file is saved, then a full rebuild
        /// re-adds only the remaining libraries.
        /// </summary>
        private void removeSelectedToolStripButton_Click(object sender, EventArgs e)
        {
            if (modelTreeView.SelectedNode == null) return;
            DirectoryInfo directoryInfoToRemove = null;
            foreach (var userDefDirInfo in _userDefinedLibrariesDirectoryInfo)
            {
                if (userDefDirInfo.FullName.TrimEnd('\\').CompareTo(modelTreeView.SelectedNode.Name) != 0) continue;
                directoryInfoToRemove = userDefDirInfo;
                break;
            }

            if (directoryInfoToRemove == null) return;
            _userDefinedLibrariesDirectoryInfo.Remove(directoryInfoToRemove);
            WriteUserDefLibToPreferences();
            RefreshModelLibrary();
        }

        /// <summary>
        /// Releases the designer container when disposing, then lets the base class dispose the
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout and event wiring. The texts set here are replaced by localized
        /// ones in the constructor; the image keys set there select icons from the shared image
        /// list, while the images loaded here come from resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModelLibraryControl));
            modelPictureBox = new System.Windows.Forms.PictureBox();
            titleLabel = new System.Windows.Forms.Label();
            modelPdfButton = new System.Windows.Forms.Button();
            openButton = new System.Windows.Forms.Button();
            modelTreeView = new System.Windows.Forms.TreeView();
            modelLibraryToolStrip = new System.Windows.Forms.ToolStrip();
            toolStripButtonDynamicHelp = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            modelLibraryUpdateToolStripButton = new System.Windows.Forms.ToolStripButton();
            removeSelectedToolStripButton = new System.Windows.Forms.ToolStripButton();
            userModelLibraryToolStripButton = new System.Windows.Forms.ToolStripButton();
            modelLibPathToolStripButton = new System.Windows.Forms.ToolStripButton();
            refreshToolStripButton = new System.Windows.Forms.ToolStripButton();
            modelDescriptionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.modelPictureBox)).BeginInit();
            this.modelLibraryToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // modelPictureBox
            // 
            this.modelPictureBox.BackColor = System.Drawing.SystemColors.Window;
            this.modelPictureBox.Location = new System.Drawing.Point(18, 406);
            this.modelPictureBox.Name = "modelPictureBox";
            this.modelPictureBox.Size = new System.Drawing.Size(250, 210);
            this.modelPictureBox.TabIndex = 9;
            this.modelPictureBox.TabStop = false;
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(15, 23);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(116, 20);
            this.titleLabel.TabIndex = 8;
            this.titleLabel.Text = "Model Library";
            // 
            // modelPdfButton
            // 
            this.modelPdfButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.modelPdfButton.Location = new System.Drawing.Point(84, 368);
            this.modelPdfButton.Name = "modelPdfButton";
            this.modelPdfButton.Size = new System.Drawing.Size(90, 23);
            this.modelPdfButton.TabIndex = 7;
            this.modelPdfButton.Text = "Model PDF";
            this.modelPdfButton.UseVisualStyleBackColor = true;
            this.modelPdfButton.Click += new System.EventHandler(this.modelPdfButton_Click);
            // 
            // openButton
            // 
            this.openButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.openButton.Location = new System.Drawing.Point(18, 368);
            this.openButton.Name = "openButton";
            this.openButton.Size = new System.Drawing.Size(60, 23);
            this.openButton.TabIndex = 6;
            this.openButton.Text = "Open";
            this.openButton.UseVisualStyleBackColor = true;
            this.openButton.Click += new System.EventHandler(this.openButton_Click);
            // 
            // modelTreeView
            // 
            this.modelTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.modelTreeView.Location = new System.Drawing.Point(18, 49);
            this.modelTreeView.Name = "modelTreeView";
            this.modelTreeView.ShowLines = false;
            this.modelTreeView.Size = new System.Drawing.Size(413, 313);
            this.modelTreeView.TabIndex = 5;
            this.modelTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.modelTreeView_AfterSelect);
            // 
            // modelLibraryToolStrip
            // 
            this.modelLibraryToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonDynamicHelp,
            this.toolStripSeparator1,
            this.modelLibraryUpdateToolStripButton,
            this.removeSelectedToolStripButton,
            this.userModelLibraryToolStripButton,
            this.modelLibPathToolStripButton,
            this.refreshToolStripButton});
            this.modelLibraryToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.modelLibraryToolStrip.Location = new System.Drawing.Point(0, 0);
            this.modelLibraryToolStrip.Name = "modelLibraryToolStrip";
            this.modelLibraryToolStrip.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.modelLibraryToolStrip.Size = new System.Drawing.Size(453, 23);
            this.modelLibraryToolStrip.TabIndex = 10;
            this.modelLibraryToolStrip.Text = "toolStrip1";
            // 
            // toolStripButtonDynamicHelp
            // 
            this.toolStripButtonDynamicHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDynamicHelp.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonDynamicHelp.Image")));
            this.toolStripButtonDynamicHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDynamicHelp.Name = "toolStripButtonDynamicHelp";
            this.toolStripButtonDynamicHelp.Size = new System.Drawing.Size(23, 20);
            this.toolStripButtonDynamicHelp.Text = "Dynamic Help (F1)";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
            // 
            // modelLibraryUpdateToolStripButton
            // 
            this.modelLibraryUpdateToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.modelLibraryUpdateToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("modelLibraryUpdateToolStripButton.Image")));
            this.modelLibraryUpdateToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.modelLibraryUpdateToolStripButton.Name = "modelLibraryUpdateToolStripButton";
            this.modelLibraryUpdateToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.modelLibraryUpdateToolStripButton.Text = "Model Library Update";
            // 
            // removeSelectedToolStripButton
            // 
            this.removeSelectedToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.removeSelectedToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("removeSelectedToolStripButton.Image")));
            this.removeSelectedToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.removeSelectedToolStripButton.Name = "removeSelectedToolStripButton";
            this.removeSelectedToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.removeSelectedToolStripButton.Text = "Remove Selected";
            this.removeSelectedToolStripButton.Click += new System.EventHandler(this.removeSelectedToolStripButton_Click);
            // 
            // userModelLibraryToolStripButton
            // 
            this.userModelLibraryToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.userModelLibraryToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("userModelLibraryToolStripButton.Image")));
            this.userModelLibraryToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.userModelLibraryToolStripButton.Name = "userModelLibraryToolStripButton";
            this.userModelLibraryToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.userModelLibraryToolStripButton.Text = "Add User Model Library";
            this.userModelLibraryToolStripButton.Click += new System.EventHandler(this.userModelLibraryToolStripButton_Click);
            // 
            // modelLibPathToolStripButton
            // 
            this.modelLibPathToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.modelLibPathToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("modelLibPathToolStripButton.Image")));
            this.modelLibPathToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.modelLibPathToolStripButton.Name = "modelLibPathToolStripButton";
            this.modelLibPathToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.modelLibPathToolStripButton.Text = "Set Model Library Root";
            this.modelLibPathToolStripButton.Click += new System.EventHandler(this.modelLibPathToolStripButton_Click);
            // 
            // refreshToolStripButton
            // 
            this.refreshToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.refreshToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("refreshToolStripButton.Image")));
            this.refreshToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.refreshToolStripButton.Name = "refreshToolStripButton";
            this.refreshToolStripButton.Size = new System.Drawing.Size(23, 20);
            this.refreshToolStripButton.Text = "Refresh";
            this.refreshToolStripButton.Click += new System.EventHandler(this.refreshToolStripButton_Click);
            // 
            // modelDescriptionLabel
            // 
            this.modelDescriptionLabel.Location = new System.Drawing.Point(15, 619);
            this.modelDescriptionLabel.Name = "modelDescriptionLabel";
            this.modelDescriptionLabel.Size = new System.Drawing.Size(253, 118);
            this.modelDescriptionLabel.TabIndex = 11;
            this.modelDescriptionLabel.Text = "dev";
            // 
            // ModelLibraryControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.modelDescriptionLabel);
            this.Controls.Add(this.modelLibraryToolStrip);
            this.Controls.Add(this.modelPictureBox);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.modelPdfButton);
            this.Controls.Add(this.openButton);
            this.Controls.Add(this.modelTreeView);
            this.Name = "ModelLibraryControl";
            this.Size = new System.Drawing.Size(453, 792);
            ((System.ComponentModel.ISupportInitialize)(this.modelPictureBox)).EndInit();
            this.modelLibraryToolStrip.ResumeLayout(false);
            this.modelLibraryToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Receives the selected model file, or null when the selection is not a model.
        /// </summary>
        public delegate void OpenModelHandler(FileInfo mphModelFileInfo);

        /// <summary>
        /// Raised by the Open button; subscribers decide how the model is opened.
        /// </summary>
        public event OpenModelHandler OpenModelCalled;
    }
}
