/*
 * Adds a "Selections" entry to the RENNETOR top menu and to the right-click popup menus for parts
 * and assemblies, and opens the selections property manager page when either entry is clicked.
 * SolidWorks calls back into this class by method name, so the strings registered here must match
 * the methods and delegates wired up in the callback handler. The first file-open or file-new
 * event runs a version check once. Only if it passes are the menus created, and on each opened
 * file the stored selection list is reloaded; otherwise the startup events are detached.
 */
namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    using Rennetor.ComAddIn.AddIn;
    using Rennetor.ComAddIn.ZalviTia;
    using Rennetor.ComAddIn.ZalviTia.Common;
    using Rennetor.ComAddIn.ZalviTia.Parameters;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Resources;

    public partial class SelectionTransferUI
    {
        private SwSelectionTransferHandler _SwSelectionsHandler;
        private SelectionsPropertyManagerPageHandler _SwSelectionsPMPHandler;
        private SolidWorks.Interop.sldworks.IModelDoc2 _solidWorksDoc;
        private string callbackFunc = "ShowSelectionsPMPageCallback";
        private int _AddinId;
        private bool _OneWindowIsEnabled;
        private bool _oneWindowIsActive;
        private bool _IsInitialized;
        private bool _IsHighestLiveLinkVersion;
        private ParameterUI _ParameterUI;
        private string menuItemString;

        /// <summary>
        /// The property manager page handler receives this instance, so the page and this class
        /// refer to each other. The initialization flags start false so that the first file event
        /// does the menu setup.
        /// </summary>
        public SelectionTransferUI(int addinId, SwAddin addin, SwSelectionTransferHandler swSelectionTransferHandler, ParameterUI parameterui)
        {
            _AddinId = addinId;
            SwAddin addin2 = addin;
            _SwSelectionsHandler = swSelectionTransferHandler;
            _SwSelectionsPMPHandler = new SelectionsPropertyManagerPageHandler(addin2, _SwSelectionsHandler, this, _AddinId);
            _ParameterUI = parameterui;
            _IsInitialized = false;
            _OneWindowIsEnabled = false;
            AttachStartupEvents();
        }

        /// <summary>
        /// Registers the callback and enable method names so that SolidWorks can call them by
        /// string. These must stay in line with the strings passed to AddMenuItem4 and
        /// AddMenuPopupItem3 below.
        /// </summary>
        public void AddCallbackMethods(ref List<MethodInfo> methodList)
        {
            methodList.Add(new MethodHandler("ShowSelectionsPMPageCallback"));
            methodList.Add(new MethodHandler("SW_ENABLE_OpenSelectionsPMPageTopMenu"));
            methodList.Add(new MethodHandler("SW_ENABLE_ShowSelectionsPMPage"));
        }

        public void AddDelegatesToCallbackHandler(CallbackHandler callbackHandler)
        {
            // Delegate.Combine appends to whatever is already in the delegate, so calling this
            // method twice makes ShowSelectionsPMPage run twice per command.
            callbackHandler.ShowSelectionsPMPageDel = (CallbackHandler.CommandDelegate)Delegate.Combine(callbackHandler.ShowSelectionsPMPageDel, new CallbackHandler.CommandDelegate(ShowSelectionsPMPage));
            callbackHandler.SelectionsUI = this;
        }

        /// <summary>
        /// Enable callback for the top menu item, used only when one-window mode was off at menu
        /// creation time. It returns 1 to enable the item and 0 to disable it. If one-window mode
        /// is active the item stays enabled even while a page is open. Otherwise it is disabled
        /// while the selections or the parameters page is open.
        /// </summary>
        public int EnableOpenSelectionsPMPageTopMenuItem()
        {
            if (OneWindowIsActive)
                return 1;
            if (SelectionsPropertyManagerPageHandler.PMPageIsOpen() || ParametersPropertyManagerPageHandler.PMPageIsOpen())
                return 0;
            return 1;
        }

        public void ShowSelectionsPMPageCallback()
        {
            ShowSelectionsPMPage(null);
        }

        /// <summary>
        /// The input is ignored and null is always returned. The page is not shown while either
        /// page is open, so a second click cannot open a second page.
        /// </summary>
        public object ShowSelectionsPMPage(object input)
        {
            if (!SelectionsPropertyManagerPageHandler.PMPageIsOpen() && !ParametersPropertyManagerPageHandler.PMPageIsOpen())
                _SwSelectionsPMPHandler.Show(0);
            return null;
        }

        /// <summary>
        /// The text after "@" names the menu that receives the item. The full string is kept in
        /// menuItemString because RemoveMenu needs the same text to find the item again.
        /// </summary>
        private void AddSelectionsMenuItemToRennetorTopMenu()
        {
            string text1 = "SW_ENABLE_OpenSelectionsPMPageTopMenu";
            string text2 = LocalizationHelper.LocalizeAndCapitalize("Selections") + "...";
            menuItemString = text2 + "@RENNETOR";
            int num = 1;
            string empty1 = "";
            string empty2 = "";
            try
            {
                // The enable method is fixed at registration time, so changing OneWindowIsEnabled
                // later has no effect on an item that has already been added.
                if (!_OneWindowIsEnabled)
                    text1 = "EnableOpenSelectionsPMPageTopMenuItem";
                // Registered for document types 1 and 2, which are part and assembly documents.
                SwApp.AddMenuItem4(1, _AddinId, menuItemString, num, callbackFunc, text1, empty1, empty2);
                SwApp.AddMenuItem4(2, _AddinId, menuItemString, num, callbackFunc, text1, empty1, empty2);
            }
            catch (Exception ex)
            {
                DebugMsgOut.writeExceptionToFile2(ex, LogLevel.ERROR);
            }
        }

        public void RemoveSelectionMenuItemFromRennetorTopMenu()
        {
            try
            {
                // If the item was never added, menuItemString is still null, so there is nothing
                // to remove and the call returns at once.
                if (string.IsNullOrEmpty(menuItemString))
                    return;
                SwApp.RemoveMenu(1, menuItemString, callbackFunc);
                SwApp.RemoveMenu(2, menuItemString, callbackFunc);
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex, Rennetor.ComAddIn.AddIn.LogLevel.ERROR);
            }
        }

        public void AddSelectionsPopupItems()
        {
            string hintString = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_selections") + "...";
            LocalizationHelper.LocalizeAndCapitalizeAll("Add_to_RENNETOR");
            string callbackFunc = "ShowSelectionsPMPageCallback";
            string enableMethod = "SW_ENABLE_ShowSelectionsPMPage";
            string empty2 = "";
            // Chosen the same way as for the top menu item, so the removal code below must repeat
            // this choice to match the registered entries.
            if (!_OneWindowIsEnabled)
                enableMethod = "EnableShowSelectionsPMPageItem";
            // Any failure here is swallowed with no logging, so a popup item that fails to
            // register leaves no trace.
            try
            {
                SwApp.AddMenuPopupItem3(1, _AddinId, -3, hintString, callbackFunc, enableMethod, empty2, "");
                SwApp.AddMenuPopupItem3(1, _AddinId, -3, "", callbackFunc, enableMethod, empty2, "");
                SwApp.AddMenuPopupItem3(2, _AddinId, -3, hintString, callbackFunc, enableMethod, empty2, "");
                SwApp.AddMenuPopupItem3(2, _AddinId, -3, "", callbackFunc, enableMethod, empty2, "");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds exactly the same strings and enable method that AddSelectionsPopupItems used,
        /// because removal matches on these arguments.
        /// </summary>
        public void RemoveSelectionsPopupItems()
        {
            string hintString = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_selections") + "...";
            LocalizationHelper.LocalizeAndCapitalizeAll("Add_to_RENNETOR");
            string callbackFunc = "ShowSelectionsPMPageCallback";
            string enableMethod = "SW_ENABLE_ShowSelectionsPMPage";
            string empty2 = "";
            if (!_OneWindowIsEnabled)
                enableMethod = "EnableShowSelectionsPMPageItem";
            try
            {
                SwApp.RemoveMenuPopupItem2(1, _AddinId, -3, "", callbackFunc, enableMethod, empty2, "");
                SwApp.RemoveMenuPopupItem2(1, _AddinId, -3, hintString, callbackFunc, enableMethod, empty2, "");
                SwApp.RemoveMenuPopupItem2(2, _AddinId, -3, "", callbackFunc, enableMethod, empty2, "");
                SwApp.RemoveMenuPopupItem2(2, _AddinId, -3, hintString, callbackFunc, enableMethod, empty2, "");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The first call does the one-time version check and menu setup, in the same way as
        /// CreateMenuItems. Every later call only reloads stored selections for the newly active
        /// document.
        /// </summary>
        public int FileOpenPostNotify(string fileName)
        {
            SelectionTransferUI selectionTransferUi = this;
            // Taken from the active document rather than from fileName, so this relies on the
            // opened file already being active.
            selectionTransferUi._solidWorksDoc = (SolidWorks.Interop.sldworks.ModelDoc2)SwApp.ActiveDoc;
            if (!_IsInitialized)
            {
                _IsHighestLiveLinkVersion = zalvitia.VersionHandler.IsHighestLiveLinkVersion(_ParameterUI);
                if (_IsHighestLiveLinkVersion)
                {
                    MenuHandler.AddRennetorTopMenu(SwApp);
                    AddSelectionsMenuItemToRennetorTopMenu();
                    AddSelectionsPopupItems();
                }
                else
                    DetachStartupEvents();
                _IsInitialized = true;
            }
            // Save events are attached before loading, so each opened document both restores its
            // selection list and gets later saves hooked.
            if (_IsHighestLiveLinkVersion)
            {
                _SwSelectionsHandler.AttachSaveToStorageEvents(_solidWorksDoc);
                _SwSelectionsHandler.LoadSelectionListFromStorageStore();
                _SwSelectionsPMPHandler.SelectionsLoadedFromStorage = true;
            }
            else
                _SwSelectionsPMPHandler.SelectionsLoadedFromStorage = false;
            return 0;
        }

        /// <summary>
        /// A new document has no stored selections, so only the one-time menu setup is needed.
        /// </summary>
        public int OnFileNew(object newDoc, int docType, string templateName)
        {
            CreateMenuItems();
            return 0;
        }

        public void CreateMenuItems()
        {
            // The guard ensures the version check and menu creation happen at most once, whichever
            // of the two file events fires first.
            if (_IsInitialized)
                return;
            _IsHighestLiveLinkVersion = zalvitia.VersionHandler.IsHighestLiveLinkVersion(_ParameterUI);
            if (_IsHighestLiveLinkVersion)
            {
                MenuHandler.AddRennetorTopMenu(SwApp);
                AddSelectionsMenuItemToRennetorTopMenu();
                AddSelectionsPopupItems();
            }
            else
                DetachStartupEvents();
            _IsInitialized = true;
        }

        private SolidWorks.Interop.sldworks.ISldWorks SwApp
        {
            get
            {
                return SwAddin.SwApp;
            }
        }

        public SwSelectionTransferHandler SelectionTransferHandler
        {
            get
            {
                return _SwSelectionsHandler;
            }
        }

        public bool OneWindowIsEnabled
        {
            get
            {
                return _OneWindowIsEnabled;
            }
            set
            {
                _OneWindowIsEnabled = value;
            }
        }

        /// <summary>
        /// Read on every call to EnableOpenSelectionsPMPageTopMenuItem, so unlike
        /// OneWindowIsEnabled a change takes effect at once.
        /// </summary>
        public bool OneWindowIsActive
        {
            get
            {
                return _oneWindowIsActive;
            }
            set
            {
                _oneWindowIsActive = value;
            }
        }
    }
}
