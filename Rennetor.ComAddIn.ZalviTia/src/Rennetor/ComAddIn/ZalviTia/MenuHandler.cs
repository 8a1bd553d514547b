/*
 * Builds and removes the add-in's SOLIDWORKS interface: a command tab and command group for each
 * of part and assembly documents, filled from fixed buttons and an embedded toolbar XML, plus a
 * RENNETOR menu built from an embedded menu XML. The constructor clears old tabs when the
 * SOLIDWORKS revision or add-in version changed or the add-in is disabled. If enabled, or after
 * that clearing, it builds the tab and a client-server menu item unless another one-window add-in
 * already started. Every button and menu item registers its command and an SW_ENABLE_ enable name
 * in the shared _methodList. Buttons enter the tab box in main, mesh, post order, followed by
 * chained separators, and Dispose removes the tabs and recorded menu paths.
 */
#region Using directives

using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Xml.Linq;
using System.Runtime.InteropServices;

using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using zalvitia;

using SolidWorks.Interop.swpublished;

#endregion

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// Handles rennetor menus and toolbars.
    /// </summary>
    public class MenuHandler : Base
    {
        /// <summary>
        /// SOLIDWORKS member object holding all toolbars and commands for this add-in.
        /// </summary>
        private ICommandManager _iCmdMgr;

        /// <summary>
        /// Cookie corresponding to this add-in.
        /// </summary>
        private int _cookie;

        /// <summary>
        /// SOLIDWORKS defined type of document.
        /// </summary>
        private int _docType;

        /// <summary>
        /// Menu type depends on document type.
        /// </summary>
        private int _menuDocType;

        /// <summary>
        /// SOLIDWORKS member representation of toolbar.
        /// </summary>
        private string _imageListLocation;

        /// <summary>
        /// SOLIDWORKS member representation of Rennetor Multiphysics tab.
        /// </summary>
        private ICommandTab _analyzeCmdTabPartDoc;
        /// <summary>
        /// Assembly counterpart of the part tab, so each document type holds its own tab;
        /// UpdateToolbar reactivates only the part one.
        /// </summary>
        private ICommandTab _analyzeCmdTabAssemblyDoc;

        /// <summary>
        /// SOLIDWORKS member representation of rennetor multiphysics commands.
        /// </summary>
        private ICommandGroup _analyzeCmdGroupPartDoc;
        /// <summary>
        /// Each document type gets its own command group, so every fixed button and XML item is
        /// created twice, once in the part group and once in the assembly group.
        /// </summary>
        private ICommandGroup _analyzeCmdGroupAssemblyDoc;

        /// <summary>
        /// Holds all callable methods in this add-in.
        /// </summary>
        private List<MethodInfo> _methodList;

        /// <summary>
        /// Contains information about all menu items controlled via the registry.
        /// </summary>
        private MenuTagsHandler menuTagsHandler;

        /// <summary>
        /// Set at the end of Dispose whatever the disposing argument, so a second Dispose call
        /// skips removing tabs and menus.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Xml menu and toolbar information.
        /// </summary>
        private XDocument xmlToolbarsDoc = null;
        /// <summary>
        /// Filled once by LoadToolBarsFromXml from an embedded resource and never reloaded once
        /// non-null, even if the resource was missing and the document stayed empty. The XDocument
        /// above is a copy parsed from its OuterXml, used to gather icon names.
        /// </summary>
        private System.Xml.XmlDocument _xmlToolbarsDoc = null;

        /// <summary>
        /// Handles current-context sensitive enabling of addin specific commands.
        /// </summary>
        private CallbackHandler _callbackHandler;

        /// <summary>
        /// Maps a command index, as returned by AddCommandItem2, to the text position read from the
        /// XML. Recreated at the start of each pass over the document types, so indexes of the part
        /// group never meet those of the assembly group in one dictionary, where Dictionary.Add
        /// would throw on a repeated key.
        /// </summary>
        private Dictionary<int, CommandButtonTextPosition> _mainButtonsTextPosition;
        /// <summary>
        /// Mesh button positions, filled in the meshtools3D branch with BELOW as the default.
        /// </summary>
        private Dictionary<int, CommandButtonTextPosition> _meshButtonsTextPosition;
        /// <summary>
        /// Post-processing button positions, filled by AddCommandGroupCommands with NONE as the
        /// default.
        /// </summary>
        private Dictionary<int, CommandButtonTextPosition> _postButtonsTextPosition;
        /// <summary>
        /// Read from an optional textPosition element; the layout maps NONE to horizontal text,
        /// BELOW to text below and HORIZONTAL to TextHorizontalWithArrowsStyle.
        /// </summary>
        private enum CommandButtonTextPosition
        {
            /// <summary>
            /// Member names must match upper-cased XML text, since GetMenuItemTextPosition
            /// upper-cases before Enum.Parse; "below" becomes BELOW.
            /// </summary>
            NONE, BELOW,HORIZONTAL
        }

        /// <summary>
        /// Command tab button display styles used besides the plain horizontal and below text styles.
        /// </summary>
        private const int TextHorizontalWithArrowsStyle = 4;
        /// <summary>
        /// Added on top of a text style for command groups placed into the tab box as a whole; for
        /// example BELOW gives swCommandTabButton_TextBelow plus 32.
        /// </summary>
        private const int FlyoutButtonStyle = 32;

        /// <summary>
        /// These are the toolbar IDs of groups this add-in activated, each stored once and exposed
        /// through RennetorToolbarIdList.
        /// </summary>
        private List<int> rennetorToolbarsAddedToCommandManager = new List<int>();
        
        /// <summary>
        /// Checked by isToolbarCreated; a tag must be listed here before the number of its toolbar
        /// is used.
        /// </summary>
        private List<string> _createdToolbars = new List<string>();
        /// <summary>
        /// Supplies image list locations, image list indexes and formatted icons; set first in the
        /// constructor, before any icon lookup.
        /// </summary>
        internal ResourceHandler ResourceHandler { get; set; }

        /// <summary>
        /// Reads the application from SwAddin on each access, so it always follows whatever SwAddin
        /// currently holds.
        /// </summary>
        private ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        /// <summary>
        /// Next fallback command group user ID, used when MenuTagsHandler has no registered ID for
        /// a tab title; it is post-incremented on each use, so the first fallback group gets 25 and
        /// the next gets 26.
        /// </summary>
        private int _menuUserID = 25;

        /// <summary>
        /// Callback method names already placed on the part tab; the meshtools3D and default
        /// branches skip XML items whose tag is listed here, so such a tag gets one button per tab.
        /// </summary>
        private List<string> cmdButtonsAddedToRennetorMultiphysicsTabPartDoc = new List<string>();
        /// <summary>
        /// Same record for the assembly tab; kept separate because the loop builds the part tab
        /// first and the assembly tab second.
        /// </summary>
        private List<string> cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc = new List<string>();
        /// <summary>
        /// Stands in for an empty commandDescription of main toolbar items, so the button gets a
        /// run of spaces as text instead of an empty string.
        /// </summary>
        private string emptyCommandDescription = "          ";
        /// <summary>
        /// Next insertion position per menu path for AddRennetorMenuItem, keyed by the full
        /// "@"-joined path.
        /// </summary>
        private Dictionary<string, int> _menuPositions = new Dictionary<string, int>();
        /// <summary>
        /// Every submenu path recorded here is removed from part and assembly menus by
        /// RemoveRennetorMenus; paths that are not recorded stay in the menus.
        /// </summary>
        private List<string> AddedMenus = new List<string>();
        /// <summary>
        /// Runs the whole startup sequence. Cleanup comes first: when the SOLIDWORKS revision or
        /// add-in version changed, or the add-in is disabled, the tabs of this cookie are removed.
        /// Building then happens only if the add-in is enabled or cleanup was forced, and only if
        /// no other one-window add-in has set the registry flag; otherwise AddinIsEnabled is set
        /// false and all fields but the cookie and ResourceHandler stay unset.
        /// </summary>
        internal MenuHandler(ICommandManager cmdMgr, int cookie, string title, List<MethodInfo> methodList, CallbackHandler callbackHandler, ResourceHandler resourceHandler)
        {
            // Needed by every AddMenuItem4 call and by Dispose, which passes it to RemoveToolTabs
            // to reach the same command manager.
            _cookie = cookie;
            this.ResourceHandler = resourceHandler;


            //Make sure that the version and enabled status for 4.2a and 4.3 is up to date
            VersionHandler.UpdateAddinsEnableStatus();

            DebugMsgOutputer.writeToFile("In MenuHandler Constructor: ", LogLevel.NORMAL);

            //check whether SOLIDWORKS has been updated
            bool swRevisionChanged = HasSolidWorksVersionChanged();
            // Evaluated before the cleanup decision; the check also stores the current revision,
            // so only the first start after a change reports true.
            DebugMsgOutputer.writeToFile("HasSolidWorksVersionChanged: " + swRevisionChanged, LogLevel.NORMAL);
            
            //check whether the addin has been updated
            bool swAddinVersionChanged = SwAddin.VersionHasChanged;
            DebugMsgOutputer.writeToFile("SWaddinVersionChanged: " + swAddinVersionChanged, LogLevel.NORMAL);
            
            //check whether this addin is enabled
            bool isAddinDisabled = !callbackHandler.AddinIsEnabled;
            DebugMsgOutputer.writeToFile("isAddinDisabled: " + isAddinDisabled, LogLevel.NORMAL);
            // Lets a disabled add-in still pass the build check below once it had to clear tabs.
            bool forceMenuClearning = false;
            //find if solidworks has changed or our addin has been updated. If yes then we need to clean up all tjinngs even if our addin is disbaled. 
            if (swRevisionChanged || swAddinVersionChanged || isAddinDisabled)
            {
                //clean up menus as whichever version is getting enabled will do the startup and it will create the menus
                RemoveToolTabs(SwApp, cookie);
                // With this flag set the build block below runs even when the add-in is disabled.
                forceMenuClearning = true;
            }

            //Version handler checks for each of the version flags and enables/disables only one version
            if ((callbackHandler.AddinIsEnabled) || forceMenuClearning)
            {
                // A non-zero value means another one-window add-in has already started; this
                // instance then disables itself and returns before any command manager, method
                // list or callback handler is stored.
                if (VersionHandler.GetOneWindowAddinStarted() != 0)
                {
                    // This will mean that the next time we are trying to start this addin, which will mean there
                    //is another addin connected and we need to disable our addin

                    DebugMsgOutputer.writeToFile("OW addin is already started. Disabling the ow version with cookie # :" + cookie, LogLevel.NORMAL);
                    // Turning the flag off here leaves the tabs cleared above and builds nothing.
                    callbackHandler.AddinIsEnabled = false;
                    return;

                }
                else
                {
                    //setting the registry and letting the system know that the ow addin has been loaded.
                    VersionHandler.SetOneWindowAddinStarted();
                }
                // Clears the tabs of another add-in found by its class ID, if SOLIDWORKS has it
                // loaded, before this instance creates its own.
                Remove42aToolTabs(SwApp);
                // CreateRennetorMultiphysicsTab and the menu methods read these three fields, so
                // they are set before any of them runs.
                _iCmdMgr = cmdMgr;
                _methodList = methodList;
                _callbackHandler = callbackHandler;

                // Expects an active document, since ActiveDoc is cast and queried directly. Only
                // parts and assemblies set _docType and _menuDocType; any other type leaves both
                // at 0.
                switch (((IModelDoc2)SwApp.ActiveDoc).GetType())
                {
                    case ((int)swDocumentTypes_e.swDocPART):
                        _docType = (int)swDocumentTypes_e.swDocPART;
                        _menuDocType = 2;
                        break;
                    case ((int)swDocumentTypes_e.swDocASSEMBLY):
                        _docType = (int)swDocumentTypes_e.swDocASSEMBLY;
                        _menuDocType = 4;
                        break;
                }
                // Order matters: resources are loaded before icon indexes are requested, the tag
                // handler must exist before the tab reads user IDs and tags, and the toolbar XML
                // is loaded before the tab reads it.
                LoadEmbeddedResources();
                // Tags and user IDs for the tabs are looked up under AddIn.Addin.VersionName.
                menuTagsHandler = new MenuTagsHandler(AddIn.Addin.VersionName);
                LoadToolBarsFromXml();
                CreateRennetorMultiphysicsTab();
                // Adds the "Client server" item under RENNETOR for part and assembly documents;
                // failures inside are swallowed.
                AddClientServerMenu();
            }
        }

        /// <summary>
        /// Compares the running revision with the one kept by RegistryHandler and writes the new
        /// one on change. Example: stored "A", running "B" gives true and stores "B"; the next call
        /// sees "B" and gives false.
        /// </summary>
        private bool HasSolidWorksVersionChanged()
        {
            string currentSWVersion = SwApp.RevisionNumber();
            bool changed = false;
            if (currentSWVersion != RegistryHandler.GetLastUsedSolidWorksRegistrySetting())
            {
                changed = true;
                RegistryHandler.SetLastUsedSolidWorksRegistrySetting(currentSWVersion);
            }
            return changed;

        }

        #region RennetorToolbarIDs ADD


        /// <summary>
        /// Returns the field itself rather than a copy, so callers see toolbar IDs added later and
        /// can change the list.
        /// </summary>
        public List<int> RennetorToolbarIdList
        {
            get { return rennetorToolbarsAddedToCommandManager; }
        }


        #endregion


        #region Icon Handling

        /// <summary>
        /// Cache of formatted icon strings from ResourceHandler, keyed by icon file name.
        /// </summary>
        private Dictionary<string, string> toolbarFormattedIcons = new Dictionary<string, string>();

        /// <summary>
        /// ResourceHandler is asked only the first time a name is seen; later calls return the
        /// cached value, even if it was null or empty.
        /// </summary>
        public string GetToolbarFormattedIcon(string icon)
        {
            if (!toolbarFormattedIcons.ContainsKey(icon))
            {
                toolbarFormattedIcons.Add(icon,
                    ResourceHandler.GetToolbarFormattedIcon(icon));
            }
            return toolbarFormattedIcons[icon];
        }

        private string menuFormattedLargeIcon = string.Empty;
        /// <summary>
        /// Cached in menuFormattedLargeIcon; because the test is IsNullOrEmpty, a null or empty
        /// result from ResourceHandler is requested again on the next call.
        /// </summary>
        public string GetMenuFormattedLargeRennetorIcon()
        {
            if (string.IsNullOrEmpty(menuFormattedLargeIcon))
            {
                menuFormattedLargeIcon = ResourceHandler.GetMenuFormattedLargeIcon("rennetor_medium.png");
            }
            return menuFormattedLargeIcon;
        }

        private string menuFormattedIcon = string.Empty;
        /// <summary>
        /// Same caching as the large icon, for the small menu icon.
        /// </summary>
        public string GetMenuFormattedRennetorIcon()
        {
            if (string.IsNullOrEmpty(menuFormattedIcon))
            {
                menuFormattedIcon = ResourceHandler.GetMenuFormattedIcon("rennetor_small.png");
            }
            return menuFormattedIcon;
        }

        #endregion

        /// <summary>
        /// Only the server-client GUI
        /// Old Menus for IPC exist as 3 top menus.
        /// </summary>
        public void AddClientServerMenu()
        {
            // Any failure, such as a rejected menu item, is swallowed, so the submenu can be
            // missing without any log entry.
            try
            {
                //Add Rennetor Client server menu item
                string clientServerMethod = "Connect_to_Server";
                // The command and its SW_ENABLE_ twin both go into _methodList, which holds the
                // callable methods of this add-in; the enable name here is
                // "SW_ENABLE_Connect_to_Server".
                _methodList.Add(new MethodHandler(clientServerMethod));
                string clientServerMethodEnable = string.Format("SW_ENABLE_{0}", clientServerMethod);
                _methodList.Add(new MethodHandler(clientServerMethodEnable));
                // The menu path reads item@group@RENNETOR, which places the item in the "Client
                // server" submenu of the RENNETOR menu.
                string clientServerMenuItemNameAndGroup = (LocalizationHelper.LocalizeAndCapitalize("Connect_to_Server_at_Startup") + "@" + LocalizationHelper.Localize("Client_server") + "@RENNETOR");
                // Position 0 puts the item first in its submenu; callback and enable names are the
                // method names registered above.
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocPART, _cookie, clientServerMenuItemNameAndGroup, 0, clientServerMethod, clientServerMethodEnable, "", "");
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocASSEMBLY, _cookie, clientServerMenuItemNameAndGroup, 0, clientServerMethod, clientServerMethodEnable, "", "");
                // The submenu path is recorded so RemoveRennetorMenus can remove it later.
                AddedMenus.Add(LocalizationHelper.Localize("Client_server") + "@RENNETOR");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the top-level RENNETOR menu for the no-document, assembly and part states unless it
        /// already exists. It looks for RENNETOR among the submenus of Tools, and failing that
        /// reads every top-level menu title through Win32 and compares it with "RENNETOR". Any
        /// exception during the search leaves exists false, so the menus are then added.
        /// </summary>
        public static void AddRennetorTopMenu(ISldWorks sldWorks)
        {
            bool exists = false;
            try
            {
                object subMenu = ((Frame)sldWorks.Frame()).GetSubMenus((int)swDocumentTypes_e.swDocNONE, "Tools");
                // A null submenu result cast to string[] makes Array.Exists throw
                // ArgumentNullException, which skips the Win32 scan and lands in the catch,
                // leaving exists false.
                if (Array.Exists(((string[])(subMenu)), s => { return s.Equals("RENNETOR"); }))
                {
                    exists = true;
                }

                if (!exists)
                {
                    // This fallback scans the top-level menu bar itself for an existing RENNETOR
                    // entry.
                    IntPtr MenuPtr = new IntPtr(((Frame)sldWorks.Frame()).GetMenux64());
                    int nMenuCount = Win32.GetMenuItemCount(MenuPtr);
                    // The scan does not stop at the first match; exists only turns true and stays
                    // so.
                    for (int i = 0; i < nMenuCount; i++)
                    {
                        StringBuilder menuString = new StringBuilder(255);
                        // 255 is both the buffer capacity and the maximum length passed, and
                        // MF_BYPOSITION makes i a zero-based position rather than a command ID.
                        if (Win32.GetMenuString(MenuPtr, (uint)i, menuString, 255, Win32.MF_BYPOSITION) >= 0)
                        {
                            DebugMsgOutputer.writeToFile(String.Format("Menu at position {0} is {1}", i, menuString), LogLevel.NORMAL);
                            // CompareTo returns 0 only when the title equals "RENNETOR" under the
                            // current culture's comparison.
                            if (menuString.ToString().CompareTo("RENNETOR") == 0)
                            {
                                exists = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            if (!exists)
            {
                // Same position 5 in each of the three document states.
                sldWorks.AddMenu((int)swDocumentTypes_e.swDocNONE, "RENNETOR", 5);
                sldWorks.AddMenu((int)swDocumentTypes_e.swDocASSEMBLY, "RENNETOR", 5);
                sldWorks.AddMenu((int)swDocumentTypes_e.swDocPART, "RENNETOR", 5);
            }
        }

        /// <summary>
        /// Removes RENNETOR from the no-document, part and assembly states, each only when its
        /// submenu list is null or empty, so a RENNETOR menu still holding entries stays. An
        /// exception ends the loop for the remaining states and is logged.
        /// </summary>
        public static void RemoveRennetorTopLevelMenu(ISldWorks iSwApp)
        {
            try
            {
                foreach (int docType in new int[] { (int)swDocumentTypes_e.swDocNONE, (int)swDocumentTypes_e.swDocPART, (int)swDocumentTypes_e.swDocASSEMBLY })
                {
                    string[] subMenus = (string[])(((Frame)iSwApp.Frame()).GetSubMenus(docType, "RENNETOR"));
                    if (subMenus == null || subMenus.Length == 0)
                    {
                        iSwApp.RemoveMenu(docType, "RENNETOR", null);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.NORMAL);
            }
        }

        /// <summary>
        /// Load Rennetor Embedded Resources for use as toolbar icons
        /// </summary>
        private void LoadEmbeddedResources()
        {
            // Calls the static loader of the ResourceHandler class by its full name, not the
            // ResourceHandler property of this instance.
            Rennetor.ComAddIn.ZalviTia.ResourceHandler.LoadEmbeddedResources();
        }

        /// <summary>
        /// Create a Rennetor Multiphysics toolbar in the command manager
        /// </summary>
        private void CreateRennetorMultiphysicsTab()
        {
            // Everything runs in one try: an exception in either pass ends the method, so a
            // failing part pass means the assembly tab is never built, and the catch logs nothing.
            try
            {
                // Part is built first, then assembly; each per-document-type list and field is
                // chosen by comparing Types[type] against these two values.
                int[] Types = {(int)swDocumentTypes_e.swDocPART,(int)swDocumentTypes_e.swDocASSEMBLY};
                for (int type = 0; type < Types.Length; type++)
                {
                    // Fresh maps each pass, because command indexes start over for the second
                    // group and Dictionary.Add would throw on a key left from the part pass.
                    _mainButtonsTextPosition = new Dictionary<int, CommandButtonTextPosition>();
                    _meshButtonsTextPosition = new Dictionary<int, CommandButtonTextPosition>();

                    _postButtonsTextPosition = new Dictionary<int, CommandButtonTextPosition>();

                    // RENNETOR Multiphysics tab
                    string IDTitle;
                    if (Types[type] == (int)swDocumentTypes_e.swDocPART)
                    {
                        // Title key looked up in MenuTagsHandler; the assembly tab uses its own
                        // key so the two tabs get distinct tags and user IDs.
                        IDTitle = "comsolmultiphysics";
                    }
                    else
                    {
                        IDTitle = "comsolmultiphysics_assy";
                    }

                    // Stays null when no user ID is registered, which selects the _menuUserID
                    // fallback below.
                    int? userID = new int?();

                    // -1 from getToolbarUserID means no ID is registered for this title.
                    if (menuTagsHandler.getToolbarUserID(IDTitle) != -1)
                    {
                        userID = menuTagsHandler.getToolbarUserID(IDTitle);
                    }
                    // From here IDTitle holds the resolved tag, used as tab name, group name and
                    // group tooltip.
                    IDTitle = menuTagsHandler.getToolbarTag(IDTitle);

                    // An existing tab with this name is reused; then no new tab box is created and
                    // cmdBox stays null.
                    ICommandTab iCmdTab = _iCmdMgr.GetCommandTab(Types[type], IDTitle);

                    ICommandGroup cmdGroup;
                    ICommandTab _iCmdTab;
                    // True when the tab was reused; the button layout further down runs only when
                    // it is false, since only then a tab box exists.
                    bool UseCmdMgr = false;
                    CommandTabBox cmdBox = null;
                    if (iCmdTab != null)
                    {
                        //Reuse existing tab - as opposed to letting it spawn new empty tabs.
                        UseCmdMgr = true;
                        if (Types[type] == (int)swDocumentTypes_e.swDocPART)
                        {
                            _analyzeCmdTabPartDoc = iCmdTab;
                            // Kept inactive while it is filled; a reused tab is not reactivated in
                            // this method.
                            _analyzeCmdTabPartDoc.Active = false;

                            // Create the Rennetor Multiphysics Tab
                            if (userID != null)
                            {
                                // Position -1 lets SOLIDWORKS place the group; the user ID is the
                                // registered one if known, otherwise the next fallback number.
                                cmdGroup =
                                _iCmdMgr.CreateCommandGroup(userID.Value,
                                                             IDTitle, IDTitle, "", -1);

                            }
                            else
                            {
                                cmdGroup =
                                _iCmdMgr.CreateCommandGroup(_menuUserID++,
                                                             IDTitle, IDTitle, "", -1);

                            }
                            // Stored per document type so the layout and later code use the group
                            // of this pass.
                            _analyzeCmdGroupPartDoc = cmdGroup;
                            _iCmdTab = _analyzeCmdTabPartDoc;
                        }
                        else
                        {
                            _analyzeCmdTabAssemblyDoc = iCmdTab;
                            _analyzeCmdTabAssemblyDoc.Active = false;

                            // Create the Rennetor Multiphysics Tab
                            if (userID != null)
                            {
                                cmdGroup =
                                _iCmdMgr.CreateCommandGroup(userID.Value,
                                                             IDTitle, IDTitle, "", -1);

                            }
                            else
                            {
                                cmdGroup =
                                _iCmdMgr.CreateCommandGroup(_menuUserID++,
                                                             IDTitle, IDTitle, "", -1);

                            }
                            _analyzeCmdGroupAssemblyDoc = cmdGroup;
                            _iCmdTab = _analyzeCmdTabAssemblyDoc;
                        }
                    }
                    else
                    {
                        if (Types[type] == (int)swDocumentTypes_e.swDocPART)
                        {
                            // A new tab gets one tab box, and all buttons of this pass go into
                            // that box.
                            _analyzeCmdTabPartDoc = _iCmdMgr.AddCommandTab(Types[type], IDTitle);
                            _analyzeCmdTabPartDoc.Active = false;
                            // Create CommandTabBox
                            cmdBox = _analyzeCmdTabPartDoc.AddCommandTabBox();
                            
                            // Create the Rennetor Multiphysics Tab
                            if (userID != null)
                            {
                                cmdGroup =
                                _iCmdMgr.CreateCommandGroup(userID.Value,
                                                             IDTitle, IDTitle, "", -1);

                            }
                            else
                            {
                                cmdGroup =
                                _iCmdMgr.CreateCommandGroup(_menuUserID++,
                                                             IDTitle, IDTitle, "", -1);

                            }
                            _analyzeCmdGroupPartDoc = cmdGroup;

                            _iCmdTab = _analyzeCmdTabPartDoc;
                        }
                        else
                        {
                            _analyzeCmdTabAssemblyDoc = _iCmdMgr.AddCommandTab(Types[type], IDTitle);
                            _analyzeCmdTabAssemblyDoc.Active = false;
                            // Create CommandTabBox
                            cmdBox = _analyzeCmdTabAssemblyDoc.AddCommandTabBox();

                            // Create the Rennetor Multiphysics Tab
                            if (userID != null)
                            {
                                cmdGroup =
                                _iCmdMgr.CreateCommandGroup(userID.Value,
                                                             IDTitle, IDTitle, "", -1);

                            }
                            else
                            {
                                cmdGroup =
                                _iCmdMgr.CreateCommandGroup(_menuUserID++,
                                                             IDTitle, IDTitle, "", -1);

                            }
                            _analyzeCmdGroupAssemblyDoc = cmdGroup;

                            _iCmdTab = _analyzeCmdTabAssemblyDoc;
                        }
                    }


                    //always add the images
                    if (_imageListLocation == null)
	                {
                        // The image list is built once and shared by both passes; the assembly
                        // pass reuses the location found in the part pass.
                        if(_xmlToolbarsDoc == null)
                        {
                            LoadToolBarsFromXml();
                        }
                        // If the embedded XML was not found, the document is empty, its OuterXml
                        // is an empty string and Parse throws, ending the method through the
                        // catch.
                        xmlToolbarsDoc = XDocument.Parse(_xmlToolbarsDoc.OuterXml);

                        // Every icon element anywhere in the XML, duplicates removed, so the image
                        // list holds each file once and any icon named in the XML has an index.
                        List<string> icons = xmlToolbarsDoc.Descendants("icon").Select(e => e.Value).Distinct().ToList();

                        //need to add other specific icons that are not listed in the xmls here
                        icons.Add("open_llow.png");
	                    icons.Add("new_llow.png");
                        icons.Add("window_model_library.png");
                        icons.Add("use_app_mph.png");
                        icons.Add("rennetor_server.png");

                    	// ResourceHandler builds one image list from these names; the indexes from
                    	// GetImageListIndex below refer to this list.
                    	_imageListLocation = ResourceHandler.GetImageListLocation(icons);
	                }
                    // The same list serves large and small icons.
                    cmdGroup.LargeIconList = _imageListLocation;
                    cmdGroup.SmallIconList = _imageListLocation;

                    cmdGroup.LargeMainIcon = GetMenuFormattedLargeRennetorIcon();
                    cmdGroup.SmallMainIcon = GetMenuFormattedRennetorIcon();

                    // Limits the group to the document type of this pass.
                    cmdGroup.ShowInDocumentType = Types[type];
                    int iconIndex;

                    //add new rennetor multiphysics model
                    iconIndex = ResourceHandler.GetImageListIndex("new_llow.png");
                    // Main, mesh and post indexes are kept apart because the layout adds them in
                    // that order, each section then marked by separators.
                    List<int> cmdIndexListMain = new List<int>();

                    List<int> cmdIndexListMesh = new List<int>();
                    List<int> cmdIndexListPost = new List<int>();
                    
                    // Fixed button names double as callback method names, including the spaces in
                    // this one.
                    string newMethod = "New RENNETOR Model";
                    _methodList.Add(new MethodHandler(newMethod));
                    string newMethodEnable = string.Format("SW_ENABLE_{0}",
                                                        newMethod);
                    _methodList.Add(new MethodHandler(newMethodEnable));
                    string toolTipText_new = LocalizationHelper.LocalizeAndCapitalize("New_RENNETOR_model");
                    string hintString_new = LocalizationHelper.LocalizeAndCapitalize("New[model]");
                    // Appended after two line breaks to each fixed button's tooltip when running
                    // as a client installation.
                    string localLicense = LocalizationHelper.Localize("Not_supported_with_RENNETOR_Client_installation");
                    if (_callbackHandler.IsClientInstallation())
                    {
                        toolTipText_new += System.Environment.NewLine + System.Environment.NewLine + localLicense;
                    }

                    // AddCommandItem2 returns the item's index within this group, not its command
                    // ID; get_CommandID converts it during layout.
                    int commandIndex = cmdGroup.AddCommandItem2(LocalizationHelper.LocalizeAndCapitalize("New[model]"), -1,
                         toolTipText_new, hintString_new,
                        iconIndex, newMethod, newMethodEnable, 0, (int)swCommandItemType_e.swToolbarItem);
                    // Recording the name per document type makes later XML items with the same tag
                    // skip in the mesh and default branches.
                    cmdIndexListMain.Add(commandIndex);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocPART))
                        cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(newMethod);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocASSEMBLY))
                        cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(newMethod);



                    //- Load an existing rennetor multiphysics model
                    string openMethod = "Open RENNETOR Model";
                    _methodList.Add(new MethodHandler(openMethod));
                    string openEnable = string.Format("SW_ENABLE_{0}",
                                                      openMethod);
                    _methodList.Add(new MethodHandler(openEnable));

                    iconIndex = ResourceHandler.GetImageListIndex("open_llow.png");
                    toolTipText_new = LocalizationHelper.LocalizeAndCapitalize("Open_linked_RENNETOR_model");

                    hintString_new = LocalizationHelper.LocalizeAndCapitalize("Open_linked");

                    if (_callbackHandler.IsClientInstallation())
                    {
                        toolTipText_new += System.Environment.NewLine + System.Environment.NewLine + localLicense;
                    }

                    commandIndex = cmdGroup.AddCommandItem2(LocalizationHelper.LocalizeAndCapitalize("Open_linked"), -1,
                         toolTipText_new, hintString_new,
                        iconIndex, openMethod, openEnable, 0, (int)swCommandItemType_e.swToolbarItem);


                    cmdIndexListMain.Add(commandIndex);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocPART))
                        cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(newMethod);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocASSEMBLY))
                        cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(newMethod);

                    // - Open existing RENNETOR model for use within SOLIDWORKS.
                    string useMethod = "Run_application";
                    _methodList.Add(new MethodHandler(useMethod));
                    string useEnable = string.Format("SW_ENABLE_{0}",
                                                     useMethod);
                    _methodList.Add(new MethodHandler(useEnable));

                    // The symbol for using a rennetor file in one-window for SOLIDWORKS should be different.
                    iconIndex = ResourceHandler.GetImageListIndex("use_app_mph.png");
                    toolTipText_new = LocalizationHelper.LocalizeAndCapitalize("Run_application");
                    hintString_new = toolTipText_new;
                    if (_callbackHandler.IsClientInstallation())
                    {
                        toolTipText_new += System.Environment.NewLine + System.Environment.NewLine + localLicense;
                    }

                    commandIndex = cmdGroup.AddCommandItem2(LocalizationHelper.LocalizeAndCapitalize("Run_application"), -1,
                         toolTipText_new, hintString_new,
                        iconIndex, useMethod, useEnable, 0, (int)swCommandItemType_e.swToolbarItem);

                    cmdIndexListMain.Add(commandIndex);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocPART))
                        cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(useMethod);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocASSEMBLY))
                        cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(useMethod);

                    // RENNETOR Server
                    string clientServerMethod = "RENNETOR_Server";
                    _methodList.Add(new MethodHandler(clientServerMethod));
                    string clientServerMethodEnable = string.Format("SW_ENABLE_{0}",
                                                                    clientServerMethod);
                    _methodList.Add(new MethodHandler(clientServerMethodEnable));

                    iconIndex = ResourceHandler.GetImageListIndex("rennetor_server.png");
                    toolTipText_new = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_Server");
                    hintString_new = toolTipText_new;
                    if (_callbackHandler.IsClientInstallation())
                    {
                        toolTipText_new += System.Environment.NewLine + System.Environment.NewLine + localLicense;
                    }

                    commandIndex = cmdGroup.AddCommandItem2(LocalizationHelper.LocalizeAndCapitalize("RENNETOR_Server"), -1,
                         toolTipText_new, hintString_new,
                        iconIndex, clientServerMethod, clientServerMethodEnable, 0, (int)swCommandItemType_e.swToolbarItem);
                    cmdIndexListMain.Add(commandIndex);

                    if (Types[type] == (int)(swDocumentTypes_e.swDocPART))
                        cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(clientServerMethod);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocASSEMBLY))
                        cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(clientServerMethod);

                    // Application libraries
                    string openmodlibButtonMethod = "openmodlibButton";
                    _methodList.Add(new MethodHandler("openmodlibButton"));
                    string openmodlibButtonMethodEnable = string.Format("SW_ENABLE_{0}",
                                                                        openmodlibButtonMethod);
                    _methodList.Add(new MethodHandler(openmodlibButtonMethodEnable));

                    iconIndex = ResourceHandler.GetImageListIndex("window_model_library.png");
                    toolTipText_new = LocalizationHelper.LocalizeAndCapitalize("Application_libraries");
                    hintString_new = LocalizationHelper.LocalizeAndCapitalize("Application_libraries");
                    if (_callbackHandler.IsClientInstallation())
                    {
                        toolTipText_new += System.Environment.NewLine + System.Environment.NewLine + localLicense;
                    }

                    commandIndex = cmdGroup.AddCommandItem2(LocalizationHelper.LocalizeAndCapitalize("Application_libraries"), -1,
                         toolTipText_new, hintString_new,
                        iconIndex, openmodlibButtonMethod, openmodlibButtonMethodEnable, 0, (int)swCommandItemType_e.swToolbarItem);
                    cmdIndexListMain.Add(commandIndex);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocPART))
                        cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(openmodlibButtonMethod);
                    if (Types[type] == (int)(swDocumentTypes_e.swDocASSEMBLY))
                        cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(openmodlibButtonMethod);

                    // Each non-null wrapper in this list becomes one flyout button in the layout
                    // below.
                    List<ToolBarCmdGroupWrapper> toolBarsToAdd = new List<ToolBarCmdGroupWrapper>();
                    // Separator markers: meshStartIndex, generalStartIndex,
                    // paramSelectionStartIndex and studyStartIndex hold command indexes, while
                    // postStartIndex and postEndIfIndex end up holding command IDs.
                    int? meshStartIndex = null;
                    int? postStartIndex = null;
                    int? generalStartIndex = null;
                    int? paramSelectionStartIndex = null;
                    int? postEndIfIndex = null;
                    int? studyStartIndex = null;

                    if (Types[type] == ((int)swDocumentTypes_e.swDocPART) ||
                        Types[type] == ((int)swDocumentTypes_e.swDocASSEMBLY))
                    {
                        // Create dynamically using toolbar.XML that describes the mesh and postprocessing tabs

                        if (_xmlToolbarsDoc == null)
                        {
                            LoadToolBarsFromXml();
                        }
                        // Each ToolBar element is dispatched by its toolbarTag text; a tag
                        // matching no case falls to the default branch. A ToolBar without
                        // toolbarTag, or other than maintoolbar without MenuItems, throws a
                        // NullReferenceException that ends the method.
                        System.Xml.XmlNodeList ToolbarNodeList = _xmlToolbarsDoc.SelectNodes("//ToolBar");

                        // Collected across all posttools3D toolbars and handed to
                        // AddCommandGroupCommands.
                        List<System.Xml.XmlNode> postProcMenuItems = new List<System.Xml.XmlNode>();

                        foreach (System.Xml.XmlNode toolBarInfo in ToolbarNodeList)
                        {
                            string IDTitle2 = toolBarInfo.SelectSingleNode("./toolbarTag").InnerText;

                            switch (IDTitle2)
                            {
                                case "maintoolbar":
                                    {
                                        // Only the main toolbar tolerates a missing MenuItems
                                        // element.
                                        if (toolBarInfo.SelectSingleNode("./MenuItems") == null)
                                        {
                                            continue;
                                        }
                                        foreach (System.Xml.XmlNode menuItem in toolBarInfo.SelectSingleNode("./MenuItems").ChildNodes)
                                        {
                                            // ChildNodes also returns comments and other nodes;
                                            // the name test keeps only MenuItem elements.
                                            if (menuItem.Name.CompareTo("MenuItem") == 0)
                                            {
                                                // menuTag is the button name, the callback name and,
                                                // after the SW_ENABLE_ prefix, the enable name. Main
                                                // toolbar items are not checked against the
                                                // already-added lists.
                                                string mainVolMethod = menuItem.SelectSingleNode("./menuTag").InnerText;
                                                string toolTipTextEnglish = menuItem.SelectSingleNode("./commandDescription").InnerText;
                                                string iconFileName = menuItem.SelectSingleNode("./icon").InnerText;

                                                if (toolTipTextEnglish.Length == 0)
                                                {
                                                    toolTipTextEnglish = emptyCommandDescription;
                                                }
                                                string hintString = toolTipTextEnglish;
                                                // When present, tooltipDescription replaces the
                                                // hint; otherwise hint and tooltip get the same
                                                // text.
                                                if (menuItem.SelectSingleNode("./tooltipDescription") != null)
                                                {
                                                    hintString = menuItem.SelectSingleNode("./tooltipDescription").InnerText;
                                                }
                                                _methodList.Add(new MethodHandler(mainVolMethod));
                                                string mainVolMethodEnable = string.Format("SW_ENABLE_{0}",
                                                                                           mainVolMethod);
                                                _methodList.Add(new MethodHandler(mainVolMethodEnable));

                                                iconIndex = ResourceHandler.GetImageListIndex(iconFileName);

                                                // Arguments are name, position, hint and tooltip in
                                                // that order, so the tooltipDescription text ends up
                                                // as the hint.
                                                commandIndex = cmdGroup.AddCommandItem2(mainVolMethod, -1,
                                                     LocalizationHelper.LocalizeAndCapitalize(hintString), LocalizationHelper.LocalizeAndCapitalize(toolTipTextEnglish), iconIndex,
                                                    mainVolMethod, mainVolMethodEnable, 0, (int)swCommandItemType_e.swToolbarItem);
                                                cmdIndexListMain.Add(commandIndex);

                                                // Text position falls back to BELOW when the item
                                                // has no textPosition or an unparsable one.
                                                _mainButtonsTextPosition.Add(commandIndex, GetMenuItemTextPosition(menuItem,
                                                                                        CommandButtonTextPosition.BELOW));

                                                if (Types[type] == (int)(swDocumentTypes_e.swDocPART))
                                                    cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(mainVolMethod);
                                                if (Types[type] == (int)(swDocumentTypes_e.swDocASSEMBLY))
                                                    cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(mainVolMethod);
                                            }
                                        }
                                    }
                                    break;

                                case "meshtools3D":
                                    {
                                        foreach (System.Xml.XmlNode menuItem in toolBarInfo.SelectSingleNode("./MenuItems").ChildNodes)
                                        {
                                            if (menuItem.Name.CompareTo("MenuItem") == 0)
                                            {
                                                string meshVolMethod = menuItem.SelectSingleNode("./menuTag").InnerText;
                                                string toolTipText = menuItem.SelectSingleNode("./commandDescription").InnerText;

                                                // Tags already on this tab, such as those of main
                                                // toolbar items, are not added again.
                                                bool alreadyAdded = false;
                                                if (Types[type] == ((int)swDocumentTypes_e.swDocASSEMBLY))
                                                {
                                                    alreadyAdded = cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Contains
                                                        (meshVolMethod);
                                                }
                                                else if (Types[type] == ((int)swDocumentTypes_e.swDocPART))
                                                {

                                                    alreadyAdded = cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Contains
                                                        (meshVolMethod);
                                                }
                                                if (alreadyAdded) continue;
                                                string iconFileName = menuItem.SelectSingleNode("./icon").InnerText;
                                                string hintString_ = toolTipText;
                                                if (menuItem.SelectSingleNode("./tooltipDescription") != null)
                                                {
                                                    hintString_ = menuItem.SelectSingleNode("./tooltipDescription").InnerText;
                                                }
                                                _methodList.Add(new MethodHandler(meshVolMethod));

                                                // Several mesh tags get a context of operation plus
                                                // selection type glued in front of the tag. Example:
                                                // mesh_freetet gives opContext "MeshingDomains" and
                                                // enable name
                                                // "SW_ENABLE_MeshingDomains_mesh_freetet"; a tag
                                                // matching no test keeps the empty context and
                                                // yields "SW_ENABLE__" followed by the tag.
                                                string opContext = string.Empty;
                                                if (meshVolMethod.CompareTo("mesh_BndLayer") == 0 ||
                                                    meshVolMethod.CompareTo("mesh_CopyFace") == 0 ||
                                                    meshVolMethod.CompareTo("mesh_freetri") == 0 ||
                                                    meshVolMethod.CompareTo("mesh_sweep") == 0 || meshVolMethod.CompareTo("mesh_freequad") == 0 ||
                                                    meshVolMethod.CompareTo("mesh_map") == 0)
                                                {
                                                    opContext = CallbackHandler.ModelOperationContext.Meshing.ToString()
                                                                + CallbackHandler.SelectionOperationContext.Boundaries.ToString();

                                                }
                                                if (meshVolMethod.CompareTo("mesh_freetet") == 0)
                                                {
                                                    opContext = CallbackHandler.ModelOperationContext.Meshing.ToString()
                                                        + CallbackHandler.SelectionOperationContext.Domains.ToString();

                                                }
                                                if (meshVolMethod.CompareTo("mesh_edge") == 0)
                                                {
                                                    opContext = CallbackHandler.ModelOperationContext.Meshing.ToString()
                                                        + CallbackHandler.SelectionOperationContext.Edges.ToString();

                                                }
                                                if (meshVolMethod.CompareTo("mesh_Convert") == 0)
                                                {
                                                    opContext = CallbackHandler.ModelOperationContext.Meshing.ToString()
                                                        + CallbackHandler.SelectionOperationContext.DomainsAndBoundaries.ToString();

                                                }
                                                // Kept empty, so the enable name is
                                                // "SW_ENABLE__geommeasureaction" with two
                                                // underscores.
                                                if (meshVolMethod.CompareTo("geommeasureaction") == 0)
                                                {
                                                    opContext = string.Empty;
                                                }

                                                string meshVolMethodEnable = string.Format("SW_ENABLE_{0}_{1}",
                                                                                           opContext, meshVolMethod);
                                                _methodList.Add(new MethodHandler(meshVolMethodEnable));
                                                iconIndex = ResourceHandler.GetImageListIndex(iconFileName);
                                                int cmdIndex = cmdGroup.AddCommandItem2(meshVolMethod, -1,
                                                     LocalizationHelper.LocalizeAndCapitalize(hintString_), LocalizationHelper.LocalizeAndCapitalize(toolTipText), iconIndex,
                                                    meshVolMethod, meshVolMethodEnable, 0, (int)swCommandItemType_e.swToolbarItem);
                                                // Mesh buttons go to their own index list so the
                                                // layout places them after all main buttons.
                                                cmdIndexListMesh.Add(cmdIndex);
                                                _meshButtonsTextPosition.Add(cmdIndex, GetMenuItemTextPosition(menuItem,
                                                                        CommandButtonTextPosition.BELOW));
                                                if (Types[type] == ((int)swDocumentTypes_e.swDocPART))
                                                    cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(meshVolMethod);
                                                if (Types[type] == ((int)swDocumentTypes_e.swDocASSEMBLY))
                                                    cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(meshVolMethod);

                                                // The mesh separator is placed at mesh_freetet;
                                                // without this item no mesh separator is added, nor
                                                // the post separators chained after it.
                                                if (meshVolMethod.CompareTo("mesh_freetet") == 0)
                                                {
                                                    meshStartIndex = cmdIndex;
                                                }
                                            }
                                        }
                                    }
                                    break;

                                case "posttools3D":
                                    {
                                        foreach (System.Xml.XmlNode menuItem in toolBarInfo.SelectSingleNode("./MenuItems").ChildNodes)
                                        {
                                            if (menuItem.Name.CompareTo("MenuItem") == 0)
                                            {
                                                
                                                // Post items are only collected here;
                                                // AddCommandGroupCommands creates their buttons
                                                // after the toolbar's items are read.
                                                string postMethod = menuItem.SelectSingleNode("./menuTag").InnerText;
                                                
                                                // This list of menu items will be used by AddCommandGroupCommands later on
                                                postProcMenuItems.Add(menuItem);

                                                if (Types[type] == (int)(swDocumentTypes_e.swDocPART))
                                                    cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(postMethod);
                                                if (Types[type] == (int)(swDocumentTypes_e.swDocASSEMBLY))
                                                    cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(postMethod);
                                            }
                                        }

                                        // Overwrites cmdIndexListPost with the indexes for all
                                        // post items collected so far, using PostProcessing as
                                        // context and NONE as default text position.
                                        cmdIndexListPost =
                                            AddCommandGroupCommands(postProcMenuItems,
                                                                    CallbackHandler.ModelOperationContext.
                                                                        PostProcessing, cmdGroup, _postButtonsTextPosition);
                                    }

                                    break;
                                default:
                                    {
                                        foreach (System.Xml.XmlNode menuItem in toolBarInfo.SelectSingleNode("./MenuItems").ChildNodes)
                                        {
                                            if (menuItem.Name.CompareTo("MenuItem") == 0)
                                            {
                                                string menuTag = menuItem.SelectSingleNode("./menuTag").InnerText;
                                                string toolTipText = menuItem.SelectSingleNode("./commandDescription").InnerText;
                                                // A tag already on this document type's tab is
                                                // skipped, so a tag listed in several toolbars gets
                                                // one button.
                                                if ((Types[type] == ((int)swDocumentTypes_e.swDocPART) && cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Contains(menuTag))
                                                    || (Types[type] == ((int)swDocumentTypes_e.swDocASSEMBLY) && cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Contains(menuTag)))
                                                {
                                                    continue;
                                                }
                                                
                                                string iconFileName = menuItem.SelectSingleNode("./icon").InnerText;

                                                // nextToSeperator must exist and read "true" or
                                                // "false" in any letter case; anything else throws
                                                // and ends the method.
                                                bool nextToSeparator = bool.Parse(menuItem.SelectSingleNode("./nextToSeperator").InnerText.ToLower());
                                                string hintString_ = toolTipText;
                                                if (menuItem.SelectSingleNode("./tooltipDescription") != null)
                                                {
                                                    hintString_ = menuItem.SelectSingleNode("./tooltipDescription").InnerText;
                                                }
                                                // Handlers are added only when _methodList does not
                                                // already contain an equal one, unlike the other
                                                // branches, which add unconditionally.
                                                MethodHandler newMethodHandler = new MethodHandler(menuTag);
                                                
                                                if (!_methodList.Contains(newMethodHandler))
                                                {
                                                    _methodList.Add(newMethodHandler);    
                                                }
                                                
                                                string opContext = string.Empty;
                                                // Study commands get a "Study_" context:
                                                // study_compute yields
                                                // "SW_ENABLE_Study_study_compute", while
                                                // show_all_in_sw yields "SW_ENABLE_show_all_in_sw",
                                                // as this format puts nothing between context and
                                                // tag.
                                                if (menuTag.CompareTo("study_compute") == 0 ||
                                                    menuTag.CompareTo("study_update") == 0)
                                                {
                                                    opContext = CallbackHandler.ModelOperationContext.Study.ToString() +
                                                                "_";
                                                }
                                                string mainMethodEnable = string.Format("SW_ENABLE_{0}{1}",
                                                                                        opContext, menuTag);
                                                newMethodHandler = new MethodHandler(mainMethodEnable);
                                                if (!_methodList.Contains(newMethodHandler))
                                                {
                                                    _methodList.Add(newMethodHandler);
                                                }

                                                iconIndex = ResourceHandler.GetImageListIndex(iconFileName);

                                                int cmdIndex = cmdGroup.AddCommandItem2(menuTag, -1,
                                                     LocalizationHelper.LocalizeAndCapitalize(hintString_), LocalizationHelper.LocalizeAndCapitalize(toolTipText), iconIndex,
                                                    menuTag, mainMethodEnable, 0, (int)swCommandItemType_e.swToolbarItem);
                                                cmdIndexListMain.Add(cmdIndex);
                                                // Default text position BELOW, as for main toolbar
                                                // items; these buttons join the main section.
                                                _mainButtonsTextPosition.Add(cmdIndex,
                                                                             GetMenuItemTextPosition(menuItem,
                                                                                        CommandButtonTextPosition.BELOW));



                                                // Records where the parameter selection, general and
                                                // study sections start, for the separators added
                                                // after layout.
                                                if (menuTag.CompareTo("Parameter_selection_toolbar_button") == 0)
                                                    paramSelectionStartIndex = cmdIndex;
                                                if (menuTag.CompareTo("show_all_in_sw") == 0)
                                                    generalStartIndex = cmdIndex;
                                                if (menuTag.CompareTo("study_compute") == 0)
                                                    studyStartIndex = cmdIndex;

                                                if (Types[type] == (int)(swDocumentTypes_e.swDocPART))
                                                    cmdButtonsAddedToRennetorMultiphysicsTabPartDoc.Add(menuTag);
                                                if (Types[type] == (int)(swDocumentTypes_e.swDocASSEMBLY))
                                                    cmdButtonsAddedToRennetorMultiphysicsTabAssemblyDoc.Add(menuTag);
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // Toolbar only, no menu; Activate is called before the group's ToolbarId is
                    // read below.
                    cmdGroup.HasToolbar = true;
                    cmdGroup.HasMenu = false;
                    cmdGroup.Activate();

                    // Rennetor Multiphysics tab need to be activated to add commandtabbox
                    try
                    {
                        // Each toolbar ID is stored once; a failure reading the ID is ignored so
                        // the layout still runs.
                        if (!rennetorToolbarsAddedToCommandManager.Contains(cmdGroup.ToolbarId))
                        {
                            rennetorToolbarsAddedToCommandManager.Add(cmdGroup.ToolbarId);
                        }
                    }catch (Exception ex)
                    {
                    }

                    // Only a newly created tab has a tab box; a reused tab gets no layout here.
                    if (!UseCmdMgr)
                    {
                        // Create an array of CommandIDs, which are just int that represent the index of commandItem's.
                        int[] cmdIDs = new int[cmdIndexListMain.Count];
                        // One style per main command, in the same order as the IDs.
                        int[] TextDisplayStyles = new int[cmdIndexListMain.Count];

                        for (int i = 0; i < TextDisplayStyles.Length; i++)
                        {
                            // Converts the group-local index into the command ID the tab box
                            // expects.
                            cmdIDs[i] = cmdGroup.get_CommandID(cmdIndexListMain[i]);
                            // Items with no recorded position, such as the fixed buttons, show
                            // their text below the icon.
                            if (_mainButtonsTextPosition.ContainsKey(cmdIndexListMain[i]))
                            {
                                switch (_mainButtonsTextPosition[cmdIndexListMain[i]])
                                {

                                    case CommandButtonTextPosition.NONE:
                                        TextDisplayStyles[i] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextHorizontal;
                                        break;
                                    case CommandButtonTextPosition.BELOW:
                                        TextDisplayStyles[i] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;
                                        break;
                                    case CommandButtonTextPosition.HORIZONTAL:
                                        // HORIZONTAL uses the constant 4, while NONE takes the
                                        // plain horizontal value.
                                        TextDisplayStyles[i] = TextHorizontalWithArrowsStyle;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                TextDisplayStyles[i] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;
                            }
                        }
                        // All main buttons go in one call in creation order: fixed buttons, main
                        // toolbar items, then default-branch items.
                        cmdBox.AddCommands(cmdIDs, TextDisplayStyles);

                        // For the dropdown menus we wnat to use both text display style on top and same layout as regular buttons,
                        //that is why this procedure is added
                        for (int i = 0; i < toolBarsToAdd.Count; i++)
                        {
                            // Null entries, which CreateFlyOutCommandGroup returns on failure, are
                            // skipped.
                            if (toolBarsToAdd[i] != null)
                            {
                                cmdIDs = new int[1];
                                TextDisplayStyles = new int[1];
                                // A flyout is placed by its group's toolbar ID rather than a
                                // command ID, and that ID is also recorded once in the toolbar
                                // list.
                                cmdIDs[0] = toolBarsToAdd[i].CmdGroup.ToolbarId;
                                if(!rennetorToolbarsAddedToCommandManager.Contains(toolBarsToAdd[i].CmdGroup.ToolbarId))
                                {
                                    rennetorToolbarsAddedToCommandManager.Add(toolBarsToAdd[i].CmdGroup.ToolbarId);
                                }
                                switch (toolBarsToAdd[i].TextPosition)
                                {
                                    case CommandButtonTextPosition.NONE:
                                        // Flyout styles are the button style plus
                                        // FlyoutButtonStyle; for example NONE gives
                                        // swCommandTabButton_TextHorizontal plus 32.
                                        TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextHorizontal + FlyoutButtonStyle;
                                        break;
                                    case CommandButtonTextPosition.BELOW:
                                        TextDisplayStyles[0] =
                                            (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow +
                                            FlyoutButtonStyle;
                                        break;
                                    case CommandButtonTextPosition.HORIZONTAL:
                                        TextDisplayStyles[0] = TextHorizontalWithArrowsStyle + FlyoutButtonStyle;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                                cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
                            }
                        }

                        // Only the first mesh button is added here, so cmdIndexListMesh needs at
                        // least one entry; an empty list throws on index 0 and the catch ends the
                        // method with the tab still inactive.
                        for (int j = 0; j < 1; j++)
                        {
                            cmdIDs = new int[1];
                            TextDisplayStyles = new int[1];
                            cmdIDs[0] = cmdGroup.get_CommandID(cmdIndexListMesh[j]);
                            if (_meshButtonsTextPosition.ContainsKey(cmdIndexListMesh[j]))
                            {
                                switch (_meshButtonsTextPosition[cmdIndexListMesh[j]])
                                {

                                    case CommandButtonTextPosition.NONE:
                                        TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextHorizontal;
                                        break;
                                    case CommandButtonTextPosition.BELOW:
                                        TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;
                                        break;
                                    case CommandButtonTextPosition.HORIZONTAL:
                                        TextDisplayStyles[0] = TextHorizontalWithArrowsStyle;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;
                            }
                            cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
                        }

                        // The remaining mesh buttons, from the second on, each added by a separate
                        // call.
                        for (int j = 1; j < cmdIndexListMesh.Count; j++)
                        {
                            cmdIDs = new int[1];
                            TextDisplayStyles = new int[1];
                            cmdIDs[0] = cmdGroup.get_CommandID(cmdIndexListMesh[j]);
                            if (_meshButtonsTextPosition.ContainsKey(cmdIndexListMesh[j]))
                            {
                                switch (_meshButtonsTextPosition[cmdIndexListMesh[j]])
                                {

                                    case CommandButtonTextPosition.NONE:
                                        TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextHorizontal;
                                        break;
                                    case CommandButtonTextPosition.BELOW:
                                        TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;
                                        break;
                                    case CommandButtonTextPosition.HORIZONTAL:
                                        TextDisplayStyles[0] = TextHorizontalWithArrowsStyle;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;
                            }
                            cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
                        }

                        // Post buttons follow the mesh buttons, one call each.
                        for (int j = 0; j < cmdIndexListPost.Count; j++)
                        {
                            cmdIDs = new int[1];
                            TextDisplayStyles = new int[1];
                            cmdIDs[0] = cmdGroup.get_CommandID(cmdIndexListPost[j]);
                            // Holds the first post button's command ID, not its index, so the
                            // separator below uses it without conversion.
                            if (postStartIndex == null)
                            {
                                postStartIndex = cmdIDs[0];
                            }
                            // The tenth post button (j == 9) marks the closing post separator;
                            // with fewer than ten post items none is set.
                            if (j == 9)
                                postEndIfIndex = cmdIDs[0];
                            if (_postButtonsTextPosition.ContainsKey(cmdIndexListPost[j]))
                            {
                                switch (_postButtonsTextPosition[cmdIndexListPost[j]])
                                {

                                    case CommandButtonTextPosition.NONE:
                                        TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextHorizontal;
                                        break;
                                    case CommandButtonTextPosition.BELOW:
                                        TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;
                                        break;
                                    case CommandButtonTextPosition.HORIZONTAL:
                                        TextDisplayStyles[0] = TextHorizontalWithArrowsStyle;
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;
                            }
                            cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
                        }

                        // Activated before the separators are added, since these go into the
                        // active tab.
                        _iCmdTab.Active = true;
                        
                        object cmdIDsBox = null;
                        object TextDisplayStylesBox = null;
                        cmdBox.GetCommands(out cmdIDsBox, out TextDisplayStylesBox);

                        // Each AddSeparator call returns a box starting at the given command, and
                        // the next separator is added to that returned box. A missing earlier
                        // section therefore stops the chain: no study separator without a general
                        // one, no mesh without study, and so on.
                        CommandTabBox generalSeparatorBox = null;
                        CommandTabBox studySeparatorBox = null;
                        CommandTabBox meshSeparatorBox = null;
                        CommandTabBox postSeparatorBox = null;

                        // Without a show_all_in_sw item none of the chained separators are added;
                        // only the parameter selection one can still appear.
                        if (generalStartIndex != null)
                        {
                            generalSeparatorBox = _iCmdTab.AddSeparator(cmdBox, cmdGroup.get_CommandID((int)generalStartIndex));
                        }

                        if (studyStartIndex != null && generalSeparatorBox != null)
                        {
                            studySeparatorBox = _iCmdTab.AddSeparator(generalSeparatorBox, cmdGroup.get_CommandID((int)studyStartIndex));
                        }

                        if (meshStartIndex != null && studySeparatorBox != null)
                        {
                            meshSeparatorBox = _iCmdTab.AddSeparator(studySeparatorBox, cmdGroup.get_CommandID((int)meshStartIndex));
                        }

                        if (postStartIndex != null && meshSeparatorBox != null)
                        {
                            // postStartIndex already holds a command ID, so it is not passed
                            // through get_CommandID.
                            postSeparatorBox = _iCmdTab.AddSeparator(meshSeparatorBox, (int)postStartIndex);
                        }

                        if (postEndIfIndex != null && postSeparatorBox != null)
                        {
                            _iCmdTab.AddSeparator(postSeparatorBox, (int)postEndIfIndex);
                        }

                        // Added to the first box, independent of the chain above.
                        if (paramSelectionStartIndex != null)
                        {
                            //Adds a separator to the left of the Parameter select button.
                            _iCmdTab.AddSeparator(cmdBox,
                                                  cmdGroup.get_CommandID((int)paramSelectionStartIndex));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reads the optional textPosition element and parses it upper-cased as a
        /// CommandButtonTextPosition; "horizontal" gives HORIZONTAL. A missing element keeps the
        /// default, and text that fails to parse is swallowed and keeps it too. Enum.Parse also
        /// accepts numeric text, so "2" yields HORIZONTAL.
        /// </summary>
        private CommandButtonTextPosition GetMenuItemTextPosition(XmlNode menuItem, CommandButtonTextPosition defaultTextPosition)
        {
            CommandButtonTextPosition textPosition = defaultTextPosition;
            try
            {
                if (menuItem.SelectSingleNode("./textPosition") != null)
                {
                    string customTextPosition = menuItem.SelectSingleNode("./textPosition").InnerText;
                    textPosition = (CommandButtonTextPosition)Enum.Parse(textPosition.GetType(), customTextPosition.ToUpper());
                }
            }
            catch (Exception)
            {
            }

            return textPosition;
        }

        /// <summary>
        /// Creates one button in cmdgrp per XML item and returns their indexes in order, recording
        /// each item's text position with NONE as default. Each item needs menuTag,
        /// commandDescription, icon and an isToggleAction of "true" or "false"; a missing or bad
        /// value throws, the exception is swallowed and the indexes added so far are returned.
        /// </summary>
        private List<int> AddCommandGroupCommands(List<XmlNode> menuItems, CallbackHandler.ModelOperationContext operationContext, ICommandGroup cmdgrp, Dictionary<int, CommandButtonTextPosition> buttonsTextPosition)
        {
            var cmdIndexListPost = new List<int>();
            try
            {
                foreach (XmlNode menuItem in menuItems)
                {
                    string mainPPMethod = menuItem.SelectSingleNode("./menuTag").InnerText;
                    string toolTipText = menuItem.SelectSingleNode("./commandDescription").InnerText;
                    string iconFileName = menuItem.SelectSingleNode("./icon").InnerText;
                    bool isToggleAction = bool.Parse(menuItem.SelectSingleNode("./isToggleAction").InnerText.ToLower());
                    string hintString = toolTipText;
                    if (menuItem.SelectSingleNode("./tooltipDescription") != null)
                    {
                        hintString = menuItem.SelectSingleNode("./tooltipDescription").InnerText;
                    }
                    _methodList.Add(new MethodHandler(mainPPMethod));
                    // The enable name is "SW_ENABLE_" plus context, "_" and tag. For
                    // PostProcessing a plain item gives "SW_ENABLE_PostProcessing_" plus the tag
                    // and a toggle item "SW_ENABLE_Toggle_PostProcessing_" plus the tag;
                    // NonSpecific without toggle leaves two underscores.
                    string ppContext = string.Empty;
                    if (operationContext != CallbackHandler.ModelOperationContext.NonSpecific)
                    {
                        ppContext = operationContext.ToString();
                    }
                    if (isToggleAction)
                    {
                        ppContext = ppContext.Insert(0, "Toggle_");
                    }
                    string mainPPMethodEnable = string.Format("SW_ENABLE_{0}_{1}",
                                                               ppContext,
                                                               mainPPMethod);
                    _methodList.Add(new MethodHandler(mainPPMethodEnable));

                    int iconIndex = ResourceHandler.GetImageListIndex(iconFileName);
                    int commandIndex;

                    if (mainPPMethod == "evaluate3d")
                    {
                        commandIndex = cmdgrp.AddCommandItem2(mainPPMethod, -1,
                                                              LocalizationHelper.LocalizeAndCapitalize(hintString), LocalizationHelper.LocalizeAndCapitalize(toolTipText), iconIndex,
                                                              mainPPMethod, mainPPMethodEnable, 0,
                                                              (int)swCommandItemType_e.swToolbarItem);
                    }
                    else
                    {
                        commandIndex = cmdgrp.AddCommandItem2(mainPPMethod, -1,
                                                              LocalizationHelper.LocalizeAndCapitalize(hintString), LocalizationHelper.LocalizeAndCapitalize(toolTipText), iconIndex,
                                                              mainPPMethod, mainPPMethodEnable, 0,
                                                              (int)swCommandItemType_e.swToolbarItem);
                    }

                    cmdIndexListPost.Add(commandIndex);
                    buttonsTextPosition.Add(commandIndex, GetMenuItemTextPosition(menuItem, CommandButtonTextPosition.NONE));
                }
            }
            catch (Exception ex)
            {
            }

            return cmdIndexListPost;
        }

        /// <summary>
        /// Builds a separate command group from one XML node: title, tooltip and main icon come
        /// from the node, buttons from its direct MenuItem children. Enable names join operation
        /// and selection context, so Meshing with Boundaries gives "SW_ENABLE_MeshingBoundaries_"
        /// plus the tag, with "Toggle_" in front for toggle items. Returns a wrapper marked as
        /// flyout with empty index lists and the node's text position, HORIZONTAL by default, or
        /// null when anything fails.
        /// </summary>
        private ToolBarCmdGroupWrapper CreateFlyOutCommandGroup(XmlNode menuWithActionItem,
                                                                int toolbarUserId,
                                                                CallbackHandler.ModelOperationContext operationContext,
                                                                CallbackHandler.SelectionOperationContext selectionContext)
        {
            try
            {
                string toolTipText = menuWithActionItem.SelectSingleNode("./commandDescription").InnerText;
                string iconFileName = menuWithActionItem.SelectSingleNode("./icon").InnerText;

                string hintString = toolTipText;
                if (menuWithActionItem.SelectSingleNode("./tooltipDescription") != null)
                {
                    hintString = menuWithActionItem.SelectSingleNode("./tooltipDescription").InnerText;
                }
                CommandButtonTextPosition displayStyle = GetMenuItemTextPosition(menuWithActionItem, CommandButtonTextPosition.HORIZONTAL);

                // The caller supplies the user ID; the hint text serves as both the group title
                // and its hint.
                ICommandGroup cmdGroup = _iCmdMgr.CreateCommandGroup(toolbarUserId,
                                                                     LocalizationHelper.LocalizeAndCapitalize(hintString),
                                                                     LocalizationHelper.LocalizeAndCapitalize(toolTipText),
                                                                     LocalizationHelper.LocalizeAndCapitalize(hintString), -1);

                cmdGroup.LargeMainIcon = GetToolbarFormattedIcon(iconFileName);

                cmdGroup.SmallMainIcon = GetToolbarFormattedIcon(iconFileName);

                // When the tab build has not made an image list, ResourceHandler is asked for one
                // with a null name list.
                if (_imageListLocation == null)
                {
                    _imageListLocation = ResourceHandler.GetImageListLocation(null);
                }

                cmdGroup.SmallIconList = _imageListLocation;
                cmdGroup.LargeIconList = _imageListLocation;

                // Only direct MenuItem children, not items nested deeper.
                XmlNodeList menuItemNodeList = menuWithActionItem.SelectNodes("./MenuItem");
                List<int> cmdindexlist = new List<int>();
                foreach (XmlNode menuItem in menuItemNodeList)
                {

                    string menuTag = menuItem.SelectSingleNode("./menuTag").InnerText;
                    toolTipText = menuItem.SelectSingleNode("./commandDescription").InnerText;
                    iconFileName = menuItem.SelectSingleNode("./icon").InnerText;
                    bool isToggleAction = bool.Parse(menuItem.SelectSingleNode("./isToggleAction").InnerText.ToLower());
                    // hintString is reset for each child, so a child without tooltipDescription
                    // uses its own description rather than the node's hint.
                    if (menuItem.SelectSingleNode("./tooltipDescription") != null)
                    {
                        hintString = menuItem.SelectSingleNode("./tooltipDescription").InnerText;
                    }
                    else
                    {
                        hintString = toolTipText;
                    }


                    _methodList.Add(new MethodHandler(menuTag));
                    string opContext = string.Empty;
                    // With NonSpecific operation the context stays empty regardless of the
                    // selection context.
                    if (operationContext != CallbackHandler.ModelOperationContext.NonSpecific)
                    {
                        if (selectionContext != CallbackHandler.SelectionOperationContext.NoneSpecific)
                        {
                            opContext = string.Format("{0}{1}", operationContext, selectionContext);
                        }
                        else
                        {
                            opContext = operationContext.ToString();
                        }
                    }
                    if (isToggleAction)
                    {
                        opContext = opContext.Insert(0, "Toggle_");
                    }
                    string menuTagEnable = string.Format("SW_ENABLE_{0}_{1}", opContext, menuTag);
                    _methodList.Add(new MethodHandler(menuTagEnable));

                    int iconIndex = ResourceHandler.GetImageListIndex(iconFileName);

                    int commandIndex = cmdGroup.AddCommandItem2(menuTag, -1,
                                                        LocalizationHelper.LocalizeAndCapitalize(hintString), LocalizationHelper.LocalizeAndCapitalize(toolTipText), iconIndex,
                                                        menuTag, menuTagEnable, 0, (int)swCommandItemType_e.swToolbarItem);
                    cmdindexlist.Add(commandIndex);
                }

                cmdGroup.HasToolbar = true;
                cmdGroup.HasMenu = false;
                // Activated before returning; the layout reads its ToolbarId to place it.
                cmdGroup.Activate();

                return new ToolBarCmdGroupWrapper(true, cmdGroup, new List<int>(), new List<int>(), displayStyle);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #region ToolbarRelated

        /// <summary>
        /// Using the menu tag check if a menu with that tag has been created or not.
        /// Used by the CallBackHandler to figure out if it is safe to use the number associated with the toolbar,
        /// otherwise the system crashes.
        /// </summary>
        /// <param name="menuTag"></param>
        /// <returns></returns>
        public bool isToolbarCreated(string menuTag)
        {
            // Plain membership test on the recorded toolbar tags.
            if (_createdToolbars.Contains(menuTag))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the toolbar XML once; both the constructor and the tab build call it, and the
        /// early return keeps the first document. The document is created before loading, so a
        /// missing resource or load failure leaves an empty, non-null document that is never
        /// retried.
        /// </summary>
        public void LoadToolBarsFromXml()
        {
            if (_xmlToolbarsDoc != null)
            {
                return;
            }
            _xmlToolbarsDoc = new System.Xml.XmlDocument();
            // With no resolver, external DTDs or entities referenced from the XML are not fetched.
            _xmlToolbarsDoc.XmlResolver = null;

            try
            {
                // Load the document concatenated with the new Menu entries added
                using (Stream xmlstream = System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream("zalvitia.XmlDocuments.XmlToolbarsInfo.xml"))
                {
                    // The resource is looked up under a fixed name in the calling assembly;
                    // GetManifestResourceStream returns null when no such resource exists, and the
                    // document then stays empty.
                    if (xmlstream != null)
                    {
                        _xmlToolbarsDoc.Load(xmlstream);
                        xmlstream.Close();
                        xmlstream.Dispose();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the callback handler's operation context from the toolbar name, compared in lower
        /// case with the first match winning: "mesh3d_tab" gives Meshing, "plotgroup3d_tab"
        /// PostProcessing, "study_tab" Study, anything else NonSpecific. Example: "Mesh3D_Tab"
        /// lowers to "mesh3d_tab" and selects Meshing. It then activates the part tab if one
        /// exists; the assembly tab is left as it is.
        /// </summary>
        public void UpdateToolbar(string toolbar)
        {
            if (toolbar.ToLower().Contains("mesh3d_tab"))
            {
                _callbackHandler.CurrentModelOperationContext = CallbackHandler.ModelOperationContext.Meshing;
            }
            else if (toolbar.ToLower().Contains("plotgroup3d_tab"))
            {
                _callbackHandler.CurrentModelOperationContext = CallbackHandler.ModelOperationContext.PostProcessing;
            }
            else if (toolbar.ToLower().Contains("study_tab"))
            {
                _callbackHandler.CurrentModelOperationContext = CallbackHandler.ModelOperationContext.Study;
            }
            else
            {
                _callbackHandler.CurrentModelOperationContext = CallbackHandler.ModelOperationContext.NonSpecific;
            }

            if (_analyzeCmdTabPartDoc != null)
            {
                _analyzeCmdTabPartDoc.Active = true;
            }
        }

        /// <summary>
        /// Looks up another add-in by a fixed class ID string; when SOLIDWORKS returns its object,
        /// the module handle of that object's assembly and the object give its cookie, and
        /// RemoveToolTabs clears the tabs under that cookie. Any failure is swallowed.
        /// </summary>
        public void Remove42aToolTabs(ISldWorks iSwApp)
        {
            try
            {
                object addInObject = iSwApp.GetAddInObject("{39093DA4-D9D2-4eb3-B310-D6EE97079764}");
                if (addInObject != null)
                {
                    // GetCookiex64 needs the instance handle of the module that holds the add-in's
                    // type.
                    IntPtr addInModuleHandle = Marshal.GetHINSTANCE(Assembly.GetAssembly(addInObject.GetType()).ManifestModule);
                    int cookie = iSwApp.GetCookiex64("{39093DA4-D9D2-4eb3-B310-D6EE97079764}", addInModuleHandle.ToInt64(), addInObject);
                    RemoveToolTabs(iSwApp, cookie);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the command tabs that have been added (it expects only things added by the current addin,
        /// or things with the naming convention set by the current addin.
        /// </summary>
        /// <param name="iSwApp"></param>
        public void RemoveToolTabs(ISldWorks iSwApp, int cookie)
        {
            // For part and then assembly documents, reads the tab array and tab count of the
            // command manager for the given cookie and removes every listed tab, logging before
            // and after each removal. The count from GetCommandTabCount bounds the loop, and an
            // exception stops the remaining removals and is logged.
            try
            {
                object tabsObject = iSwApp.GetCommandManager(cookie).CommandTabs((int)swDocumentTypes_e.swDocPART);
                CommandTab tab;
                object[] commandTabs = (object[])(tabsObject);
                int numTabs = iSwApp.GetCommandManager(cookie).GetCommandTabCount((int)swDocumentTypes_e.swDocPART);
                for (int i = 0; i < numTabs; i++)
                {
                    tab = (CommandTab)commandTabs[i];
                    string tabName = tab.Name;

                    DebugMsgOutputer.writeToFile("Removing tab " + tabName + " in addin with cookie = " + cookie, LogLevel.NORMAL);
                    if (iSwApp.GetCommandManager(cookie).RemoveCommandTab(tab))
                    {
                        DebugMsgOutputer.writeToFile("Removed tab " + tabName + " in addin with cookie = " + cookie, LogLevel.NORMAL);
                    }
                }

                tabsObject = iSwApp.GetCommandManager(cookie).CommandTabs((int)swDocumentTypes_e.swDocASSEMBLY);
                commandTabs = (object[])(tabsObject);
                numTabs = iSwApp.GetCommandManager(cookie).GetCommandTabCount((int)swDocumentTypes_e.swDocASSEMBLY);
                for (int i = 0; i < numTabs; i++)
                {
                    tab = (CommandTab)commandTabs[i];
                    string tabName = tab.Name;
                    DebugMsgOutputer.writeToFile("Removing tab " + tabName + " in addin with cookie = " + cookie, LogLevel.NORMAL);
                    if (iSwApp.GetCommandManager(cookie).RemoveCommandTab(tab))
                    {
                        DebugMsgOutputer.writeToFile("Removed tab " + tabName + " in addin with cookie = " + cookie, LogLevel.NORMAL);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.NORMAL);
            }
        }


        #endregion ToolbarRelated

        #region Menu Related

        public void RemoveRennetorMenus()
        {
            try
            {
                // Each recorded path is removed from both part and assembly menus; the first
                // exception stops the loop and is logged. AddedMenus is not cleared, so a repeat
                // call tries the same paths again.
                foreach (string menuItemName in AddedMenus)
                {
                    SwApp.RemoveMenu((int)swDocumentTypes_e.swDocPART, menuItemName, null);
                    SwApp.RemoveMenu((int)swDocumentTypes_e.swDocASSEMBLY, menuItemName, null);
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.NORMAL);
            }
        }

        /// <summary>
        /// Loads the first embedded resource whose name ends in "XmlMenuInfo.xml" and builds the
        /// RENNETOR menu groups from it. When no resource matches, the null name makes
        /// GetManifestResourceStream throw ArgumentNullException, which is swallowed, and the
        /// method returns without touching the menus.
        /// </summary>
        public void AddRennetorMenu()
        {
            XDocument rennetorMenuXml = null;

            try
            {
                string manifestResource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames()
                .Where(name => name.EndsWith("XmlMenuInfo.xml")).FirstOrDefault();




                // Load the document concatenated with the new Menu entries added
                using (Stream xmlstream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResource))
                {
                    if (xmlstream != null)
                    {
                        using (var reader = System.Xml.XmlReader.Create(xmlstream))
                        {
                            rennetorMenuXml = XDocument.Load(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            if (rennetorMenuXml == null)
            {
                return;
            }

            // The top-level RENNETOR menu has to exist before submenus can be added under
            // "name@RENNETOR".
            AddRennetorTopMenu(SwApp);
            // collect xml data first, main menu structure
            AddMenu(rennetorMenuXml, "help");
            // Every group is added at position 0 inside AddMenu, and these calls run in this fixed
            // order.
            AddMenu(rennetorMenuXml, "options");
            AddMenu(rennetorMenuXml, "layout");
            AddMenu(rennetorMenuXml, "view");
            AddMenu(rennetorMenuXml, "edit");
            AddMenu(rennetorMenuXml, "file");

            // The develop group is added only when AddIn.Addin.DevelopMode is set.
            if (AddIn.Addin.DevelopMode)
            {
                AddMenu(rennetorMenuXml, "develop");
            }
        }

        /// <summary>
        /// Finds every Menu element whose menuTag attribute equals menuTag and adds a submenu named
        /// after the first one's localized groupName under RENNETOR. Its direct MenuItem children
        /// with the same tag follow, then one deeper submenu per nested Menu holding its matching
        /// items. Each Menu and MenuItem visited needs the attributes read here; a missing one
        /// throws, which is logged and ends the method.
        /// </summary>
        public void AddMenu(XDocument rennetorMenuXml, string menuTag)
        {
            try
            {
                var cmds = from menu in rennetorMenuXml.Root.Descendants("Menu")
                           where menu.Attribute("menuTag").Value.Equals(menuTag)
                           select menu;

                // Direct MenuItem children of all matching Menus, filtered by the same tag.
                var menus = from menuItem in cmds.Elements("MenuItem")
                            where menuItem.Attribute("menuTag").Value.Equals(menuTag)
                            select menuItem;

                int position = 0;
                // When no Menu carries the tag nothing is added.
                if (cmds.Any())
                {
                    // Paths are written child first, separated by "@". Example: group "File"
                    // becomes "File@RENNETOR".
                    string parentName = LocalizationHelper.LocalizeAndCapitalize(cmds.First().Attribute("groupName").Value) + "@RENNETOR";
                    // Only this top group path is recorded for removal; nested group paths are
                    // not.
                    if (!AddedMenus.Contains(parentName))
                    {
                        AddedMenus.Add(parentName);
                    }

                    // Added at position 0 for both part and assembly documents.
                    SwApp.AddMenu((int)swDocumentTypes_e.swDocPART, parentName, position);
                    SwApp.AddMenu((int)swDocumentTypes_e.swDocASSEMBLY, parentName, position);

                    foreach (var menuItem in menus)
                    {
                        AddRennetorMenuItem(menuItem.Attribute("menuTag").Value,
                 menuItem.Attribute("cmdTag").Value,
                menuItem.Attribute("commandDescription").Value,
                menuItem.Attribute("icon").Value,
                parentName);
                        // Counts the direct items so nested submenus are placed after them; three
                        // direct items put each nested group at position 3.
                        position++;
                    }
                    // Descendants covers Menus at any depth below the matching ones.
                    foreach (var group in from item in cmds.Descendants("Menu")
                                          select item)
                    {
                        // The nested groupName is used without localization; a group "Sub" under
                        // "File@RENNETOR" gives "Sub@File@RENNETOR".
                        string subPositionKey = group.Attribute("groupName").Value + "@" + parentName;
                        SwApp.AddMenu((int)swDocumentTypes_e.swDocPART, subPositionKey, position);
                        SwApp.AddMenu((int)swDocumentTypes_e.swDocASSEMBLY, subPositionKey, position);
                        // Items at any depth below the nested group, with the same menuTag, are
                        // added to its submenu.
                        foreach (var menuItem in from item in @group.Descendants("MenuItem")
                                                 where item.Attribute("menuTag").Value.Equals(menuTag)
                                                 select item)
                        {
                            AddRennetorMenuItem(menuItem.Attribute("menuTag").Value,
                                              menuItem.Attribute("cmdTag").Value,
                             menuItem.Attribute("commandDescription").Value,
                             menuItem.Attribute("icon").Value,
                             subPositionKey);
                        }
                    }
                }
            }
            catch (Exception exAdd)
            {
                DebugMsgOut.writeExceptionToFile(exAdd, LogLevel.NORMAL);
            }
        }

        /// <summary>
        /// Registers cmdTag and "SW_ENABLE_" plus cmdTag, then adds a menu item for part documents
        /// whose path is commandDescription, "@" and parentHierarchy, such as "Open@File@RENNETOR".
        /// Its position comes from a counter kept per parent path. Exceptions are swallowed, so a
        /// failed item leaves no trace.
        /// </summary>
        public void AddRennetorMenuItem(string menuTag, string cmdTag, string commandDescription, string iconName, string parentHierarchy)
        {
            try
            {
                string localText = commandDescription;

                _methodList.Add(new MethodHandler(cmdTag));
                string CommandTogglestatement = string.Format("SW_ENABLE_{0}", cmdTag);
                _methodList.Add(new MethodHandler(CommandTogglestatement));

                string hintText = commandDescription + "@" + parentHierarchy;
                // An empty icon name means no image file is passed.
                string imageFile = "";
                if (iconName.Length > 0)
                {
                    imageFile = ResourceHandler.GetMenuFormattedIcon(iconName);
                }

                int positionInSubMenu = 1;
                // A new path starts its counter at 0: the first item under "File@RENNETOR" gets
                // position 0, the second 1.
                if (!_menuPositions.ContainsKey(parentHierarchy))
                {
                    _menuPositions.Add(parentHierarchy, 0);
                }

                positionInSubMenu = _menuPositions[parentHierarchy];
                _menuPositions[parentHierarchy]++;
                // The plain description is also passed as the hint string, and the item is added
                // for part documents only.
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocPART, _cookie,
                                   hintText,
                                   positionInSubMenu,
                                   cmdTag,
                                   CommandTogglestatement, localText, imageFile);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds an item with an empty name at position 1 of RENNETOR for part and assembly
        /// documents, with "dummy" as callback; failures are swallowed.
        /// </summary>
        public void AddSeparatorToRennetorTopMenu(int position)
        {
            try
            {
                //Adds the separator. Seems to be no way to override this spelling.
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocPART, _cookie, "@RENNETOR", 1, "dummy", "", "", "");
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocASSEMBLY, _cookie, "@RENNETOR", 1, "dummy", "", "", "");
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        /// <summary>
        /// Removes this cookie's tabs and the recorded menus only when disposing is true and SwApp
        /// is available. The flag then prevents a second removal, while the base class disposal
        /// runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    if (SwApp != null)
                    {
                        RemoveToolTabs(SwApp, _cookie);
                        RemoveRennetorMenus();
                    }
                }
            }
            disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wraps a command group shown as a toolbar or flyout on the command tab.
        /// </summary>
        private class ToolBarCmdGroupWrapper
        {
            private bool _flyOut;
            private ICommandGroup _cmdGroup;
            private IEnumerable<int> _cmdIndexes;
            private IEnumerable<int> _seperatorIndexes;
            private CommandButtonTextPosition _commandButtonTextPosition;

            /// <summary>
            /// Fields are set only here and exposed through getters alone, so a wrapper's values
            /// stay as constructed.
            /// </summary>
            public ToolBarCmdGroupWrapper(bool flyOut, ICommandGroup cmdGroup, IEnumerable<int> cmdIndexes, IEnumerable<int> seperatorIndexes, CommandButtonTextPosition textPositon)
            {
                _flyOut = flyOut;
                _cmdGroup = cmdGroup;
                _cmdIndexes = cmdIndexes;
                _seperatorIndexes = seperatorIndexes;
                _commandButtonTextPosition = textPositon;
            }

            public bool FlyOut
            {
                get { return _flyOut; }
            }

            /// <summary>
            /// The layout reads CmdGroup.ToolbarId and TextPosition to place the group as a flyout
            /// button.
            /// </summary>
            public ICommandGroup CmdGroup
            {
                get { return _cmdGroup; }
            }

            public IEnumerable<int> CmdIndexes
            {
                get { return _cmdIndexes; }
            }

            public IEnumerable<int> SeperatorIndexes
            {
                get { return _seperatorIndexes; }
            }

            public CommandButtonTextPosition TextPosition
            {
                get { return _commandButtonTextPosition; }
            }
        }
    }
}
