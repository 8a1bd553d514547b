/*
 * Exposes a SolidWorks parameter PropertyManager page and a dimension transfer list through
 * top-menu and context-menu items. The first file-open or new-file notification asks
 * VersionHandler whether this is the highest live-link version. If it is, the page handler and
 * menu items are created; if not, startup events are detached. Either way the object is marked
 * initialized, so this check runs once. After that, each opened or new document gets save,
 * save-to-storage and close events attached on the SwParameterHandler: an opened document loads
 * its stored parameter list, and a new one clears it. The enable methods return
 * swMenuItemEnabled_e values, and one of them records the flag that decides whether the
 * transfer-list command adds or removes dimensions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using Rennetor.ComAddIn.ZalviTia.Common;
using zalvitia;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.ComAddIn.ZalviTia.Utility;


namespace Rennetor.ComAddIn.ZalviTia.Parameters
{
    public partial class ParameterUI : IParameterVersionHandler
    {
        /// <summary>
        /// Callback name for the top-menu item, passed both to AddMenuItem4 and to RemoveMenu; the
        /// two calls must use the same name.
        /// </summary>
        private readonly string callbackFunc = "ShowParametersPMPageCallback";
        private SwSelectionTransferHandler _SwSelectionsHandler;
        private SwParameterHandler _swParameterHandler;
        private ParametersPropertyManagerPageHandler _swParameterPMPHandler;
        private readonly String menuCallback1 = "ShowParametersPMPageCallback";
        private readonly String menuCallback2 = "AddDimensionsToTransferListCallback";
        /// <summary>
        /// Not readonly because AddParametersPopupItems swaps in other enable-method names when
        /// one-window mode is off. RemovePopupItems then passes the swapped names, which match what
        /// was added.
        /// </summary>
        private String menuEnableMethod1 = "SW_ENABLE_ShowParametersPMPage";
        private String menuEnableMethod2 = "SW_ENABLE_AddDimensionToTransferList";
        private readonly string hint1 = "";
        private readonly string hint2 = "";
        private int _addinId;
        private IModelDoc2 _solidWorksDoc;

        /// <summary>
        /// Set by AddParametersMenuItemToRennetorTopMenu to the localized item name plus
        /// "...@RENNETOR". It stays null until then, which lets
        /// RemoveParametersMenuItemFromRennetorTopMenu skip removal.
        /// </summary>
        private string menuItemString;
        /// <summary>
        /// Written by EnableAddDimensionToTransferListItem and read by AddDimensionsToTransferList
        /// to choose between adding and removing the selected dimensions.
        /// </summary>
        private bool _AllSelectedDimensionsIsInTransferList;
        private bool _SelectionEventsAttached;
        public ISldWorks SwApp
        {
            get
            {
                return SwAddin.SwApp;
            }
        }

        private bool _oneWindowIsEnabled = false;
        public bool OneWindowIsEnabled
        {
            get { return _oneWindowIsEnabled; }
            set { _oneWindowIsEnabled = value; }
        }

        /// <summary>
        /// Reads the callback handler's ShowParametersPMPageDel property through reflection only to
        /// learn its delegate type. It then binds ShowParametersPMPage to a delegate of that type
        /// and writes it back through the setter. If the getter is missing it returns at once; if
        /// the property holds null, GetType throws and the exception is only logged.
        /// </summary>
        public void SetShowParameterPMPDelegate(object callbackHandler)
        {

            try
            {
                Type callBackHandlerType = callbackHandler.GetType();


                MethodInfo Mi = callBackHandlerType.GetMethod("set_ShowParametersPMPageDel");
                MethodInfo Mi2 = callBackHandlerType.GetMethod("get_ShowParametersPMPageDel");

                if (Mi2 == null)
                {
                    return;
                }

                object ob = Mi2.Invoke(callbackHandler, null);

                Type delegateType = ob.GetType();

                MethodInfo tobeCalled = this.GetType().GetMethod("ShowParametersPMPage");

                if (tobeCalled != null)
                {
                    // With throwOnBindFailure false, a signature mismatch yields null instead of
                    // an exception, and nothing is assigned.
                    Delegate b1 = Delegate.CreateDelegate(delegateType, this, tobeCalled, false);

                    if (b1 != null)
                    {
                        if (Mi != null)
                        {
                            // Assigning through the setter replaces any delegate already stored,
                            // unlike the += in AddDelegatesToCallbackHandler.
                            Mi.Invoke(callbackHandler, new object[] { b1 }); ;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Common.DebugMsgOutputer.writeExceptionToFile2(e, LogLevel.ExceptionsOnly);
            }
        }

        private bool _IsHighestLiveLinkVersion = false;

        public bool IsHighestLiveLinkVersion
        {
            get { return _IsHighestLiveLinkVersion; }
        }


        /// <summary>
        /// Assigning a document attaches save, save-to-storage and close events and then loads that
        /// document's stored parameter list. This is the same work FileOpenPostNotify does for the
        /// active document.
        /// </summary>
        public IModelDoc2 SolidWorksDoc
        {
            get { return _solidWorksDoc; }
            set
            {

                _solidWorksDoc = value;
                _swParameterHandler.AttachSaveEvents(_solidWorksDoc);
                _swParameterHandler.AttachSaveToStorageEvents(_solidWorksDoc);
                _swParameterHandler.AttachCloseEvents(_solidWorksDoc);
                _swParameterHandler.LoadParameterListFromStorageStore();
            }
        }

        private bool _oneWindowIsActive = false;
        public bool OneWindowIsActive
        {
            get { return _oneWindowIsActive; }
            set { _oneWindowIsActive = value; }
        }


        /// <summary>
        /// Creates a SwParameterHandler that shares the given selection transfer handler. The page
        /// handler is not created here; it waits for the first file notification.
        /// AttachStartupEvents is called last, after all fields are set.
        /// </summary>
        public ParameterUI(BidirectionalHandler bidirectionalHandler, int addinId, string addinTitle,
            SwSelectionTransferHandler swselectiontransferhandler)
        {
            _addinId = addinId;
            _SwSelectionsHandler = swselectiontransferhandler;
            _swParameterHandler = new SwParameterHandler(bidirectionalHandler, _SwSelectionsHandler);
            _IsInitialized = false;

            _oneWindowIsEnabled = false;
            _oneWindowIsActive = false;

            AttachStartupEvents();
        }

        /// <summary>
        /// Guards the one-time version check and menu setup shared by FileOpenPostNotify and
        /// CreateMenuItems.
        /// </summary>
        private bool _IsInitialized = false;

        public void SetActiveParameterListHandler(object activeSwParameterListHandler)
        {
            _swParameterHandler.SetActiveParameterListHandler(activeSwParameterListHandler);
        }

        public object GetParameterListHandler()
        {
            return _swParameterHandler;
        }

        /// <summary>
        /// Registers the callback and enable method names used by the menus, so they can be
        /// resolved by name.
        /// </summary>
        public void AddCallbackMethods(ref List<MethodInfo> methodList)
        {

            methodList.Add(new MethodHandler("ShowParametersPMPageCallback"));
            methodList.Add(new MethodHandler("AddDimensionsToTransferListCallback"));
            methodList.Add(new MethodHandler("SW_ENABLE_ShowParametersPMPage"));
            methodList.Add(new MethodHandler("SW_ENABLE_AddDimensionToTransferList"));
            methodList.Add(new MethodHandler("SW_ENABLE_OpenParametersPMPageTopMenu"));

        }

        /// <summary>
        /// Uses +=, so the handler keeps any delegates it already holds, and gives it a
        /// back-reference to this object.
        /// </summary>
        public void AddDelegatesToCallbackHandler(CallbackHandler callbackHandler)
        {

            callbackHandler.ShowParametersPMPageDel += ShowParametersPMPage;
            callbackHandler.AddDimensionsToTransferListDel += AddDimensionsToTransferList;
            callbackHandler.ParameterUI = this;
        }

        public SwParameterHandler SwParameterHandler
        {
            get { return _swParameterHandler; }
        }

        /// <summary>
        /// Opens the page only when neither the parameters page nor the selections page is open, so
        /// the two pages are never shown together. The page opens for the current active document,
        /// and selection events are attached after Show. Requires _swParameterPMPHandler, which
        /// exists only after initialization found the highest version; the input is ignored and
        /// null is always returned.
        /// </summary>
        public object ShowParametersPMPage(object input)
        {
            {
                if (!ParametersPropertyManagerPageHandler.PMPageIsOpen() && !SelectionsPropertyManagerPageHandler.PMPageIsOpen())
                {
                    _solidWorksDoc = (ModelDoc2)SwApp.ActiveDoc;
                    _swParameterHandler.Initialize(_solidWorksDoc);
                    _swParameterPMPHandler.Show(0);
                    AttachSelectionSWEventsForParameterPMPage();
                }
            }
            return null;
        }


        public void RemoveParametersMenuItemFromRennetorTopMenu()
        {
            try
            {
                if (!string.IsNullOrEmpty(menuItemString))
                {
                    // Removes the item from both the part and assembly menus, using the same
                    // string and callback it was added with.
                    SwApp.RemoveMenu((int)swDocumentTypes_e.swDocPART, menuItemString, callbackFunc);
                    SwApp.RemoveMenu((int)swDocumentTypes_e.swDocASSEMBLY, menuItemString, callbackFunc);
                }
            }
            catch (Exception e)
            {
                DebugMsgOutputer.writeExceptionToFile(e, LogLevel.ExceptionsOnly);
            }
        }

        public void AddDimensionsToTransferListCallback()
        {

            AddDimensionsToTransferList(null);

        }

        /// <summary>
        /// Opens the page first; this does nothing if it is already open. It then toggles using the
        /// flag last set by EnableAddDimensionToTransferListItem. For example, if every selected
        /// dimension was already listed, the menu showed a gray check and this click removes them.
        /// </summary>
        public object AddDimensionsToTransferList(object input)
        {
            ShowParametersPMPage(null);
            if (!_AllSelectedDimensionsIsInTransferList)
            {
                _swParameterPMPHandler.AddSelectedDimensionsToTransferList();
            }
            else
            {
                _swParameterPMPHandler.RemoveSelectedDimensionsFromTransferList();
            }
            return null;

        }

        /// <summary>
        /// Builds the top-menu entry at position 0. The enable method is
        /// "SW_ENABLE_OpenParametersPMPageTopMenu" in one-window mode and
        /// EnableOpenParametersPMPageTopMenuItem otherwise.
        /// </summary>
        private void AddParametersMenuItemToRennetorTopMenu()
        {
            string menuHint12 = "SW_ENABLE_OpenParametersPMPageTopMenu";

            string itemName = LocalizationHelper.LocalizeAndCapitalize("Parameter_selection") + "...";
            menuItemString = itemName + "@RENNETOR";
            int menuPositionInTopRennetorMenu = 0;
            string callback = callbackFunc;
            string menuHint1 = "";
            string menuHint2 = "";

            try
            {
                if (!_oneWindowIsEnabled)
                {
                    menuHint12 = "EnableOpenParametersPMPageTopMenuItem";
                }

                // The same item is added for part and assembly documents only.
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocPART, _addinId, menuItemString,
                    menuPositionInTopRennetorMenu, callback, menuHint12, menuHint1, menuHint2);
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocASSEMBLY, _addinId, menuItemString,
                    menuPositionInTopRennetorMenu, callback, menuHint12, menuHint1, menuHint2);

            }
            catch (Exception e)
            {
                Common.DebugMsgOutputer.writeExceptionToFile2(e, LogLevel.ExceptionsOnly);
            }
        }

        private string itemNameSelection;
        private string itemNameTransferToRennetor;
        /// <summary>
        /// Adds four context-menu items for any selection type (swSelEVERYTHING): for both part and
        /// assembly documents, one with an empty name and one with the localized selection name.
        /// All four run ShowParametersPMPageCallback.
        /// </summary>
        public void AddParametersPopupItems()

        {

            itemNameSelection = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_parameter_selection") + "...";
            itemNameTransferToRennetor = LocalizationHelper.LocalizeAndCapitalizeAll("Add_to_RENNETOR");

            // Must run before the items are added, because the enable method name is fixed when
            // each item is registered.
            if (!_oneWindowIsEnabled)
            {
                menuEnableMethod1 = "EnableShowParametersPMPageItem";
                menuEnableMethod2 = "EnableAddDimensionToTransferListItem";
            }
            try
            {
                SwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocPART, _addinId, (int)swSelectType_e.swSelEVERYTHING,
                    "", menuCallback1, menuEnableMethod1, hint1, "");
                SwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocPART, _addinId, (int)swSelectType_e.swSelEVERYTHING,
                    itemNameSelection, menuCallback1, menuEnableMethod1, hint1, "");
                SwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocASSEMBLY, _addinId,
                    (int)swSelectType_e.swSelEVERYTHING, "",
                    menuCallback1, menuEnableMethod1, hint1, "");
                SwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocASSEMBLY, _addinId,
                    (int)swSelectType_e.swSelEVERYTHING, itemNameSelection,
                    menuCallback1, menuEnableMethod1, hint1, "");
            }
            catch (Exception e)
            {
                Common.DebugMsgOutputer.writeExceptionToFile2(e, LogLevel.ExceptionsOnly);
            }
        }


        /// <summary>
        /// Mirrors the four additions argument for argument. It relies on itemNameSelection and
        /// menuEnableMethod1 still holding the values set in AddParametersPopupItems.
        /// </summary>
        public void RemovePopupItems()
        {
            try
            {
                SwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocPART, _addinId,
                    (int)swSelectType_e.swSelEVERYTHING, "",
                    menuCallback1, menuEnableMethod1, hint1, "");
                SwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocASSEMBLY, _addinId,
                    (int)swSelectType_e.swSelEVERYTHING, "",
                    menuCallback1, menuEnableMethod1, hint1, "");
                SwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocPART, _addinId,
                    (int)swSelectType_e.swSelEVERYTHING, itemNameSelection,
                    menuCallback1, menuEnableMethod1, hint1, "");
                SwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocASSEMBLY, _addinId,
                    (int)swSelectType_e.swSelEVERYTHING, itemNameSelection,
                    menuCallback1, menuEnableMethod1, hint1, "");
            }
            catch (Exception e)
            {
                Common.DebugMsgOutputer.writeExceptionToFile2(e, LogLevel.ExceptionsOnly);
            }
        }

        public void ShowParametersPMPageCallback()
        {
            ShowParametersPMPage(null);
        }


        /// <summary>
        /// Performs the one-time initialization on the first call. Then, when this is the highest
        /// version, it attaches document events to the active document and loads its stored
        /// parameter list. Always returns 0.
        /// </summary>
        public int FileOpenPostNotify(string fileName)
        {

            if (!_IsInitialized)
            {
                _IsHighestLiveLinkVersion = zalvitia.VersionHandler.IsHighestLiveLinkVersion(this);

                if (_IsHighestLiveLinkVersion)
                {
                    _swParameterPMPHandler = new ParametersPropertyManagerPageHandler(_swParameterHandler, this);
                    MenuHandler.AddRennetorTopMenu(SwApp);
                    AddParametersMenuItemToRennetorTopMenu();
                    AddParametersPopupItems();

                }
                else
                {
                    DetachStartupEvents();
                }
                _IsInitialized = true;

            }

            if (IsHighestLiveLinkVersion)
            {
                _solidWorksDoc = (ModelDoc2)SwApp.ActiveDoc;
                _swParameterHandler.AttachSaveEvents(_solidWorksDoc);
                _swParameterHandler.AttachSaveToStorageEvents(_solidWorksDoc);
                _swParameterHandler.LoadParameterListFromStorageStore();
                _swParameterHandler.AttachCloseEvents(_solidWorksDoc);

            }

            return 0;
        }

        /// <summary>
        /// New documents take the CreateMenuItems path, which clears the parameter list instead of
        /// loading it.
        /// </summary>
        public int OnFileNew(Object newDoc, int docType, string templateName)
        {

            CreateMenuItems();
            return 0;
        }

        /// <summary>
        /// Repeats FileOpenPostNotify's one-time initialization for the new-file path. For each new
        /// active document it attaches the same events, then clears the parameter list because a
        /// new document has nothing stored.
        /// </summary>
        public void CreateMenuItems()
        {
            if (!_IsInitialized)
            {

                _IsHighestLiveLinkVersion = zalvitia.VersionHandler.IsHighestLiveLinkVersion(this);

                if (_IsHighestLiveLinkVersion)
                {
                    _swParameterPMPHandler = new ParametersPropertyManagerPageHandler(_swParameterHandler, this);
                    MenuHandler.AddRennetorTopMenu(SwApp);
                    AddParametersMenuItemToRennetorTopMenu();
                    AddParametersPopupItems();
                }
                else
                {
                    DetachStartupEvents();
                }
                _IsInitialized = true;

            }

            if (_IsHighestLiveLinkVersion)
            {
                _solidWorksDoc = (ModelDoc2)SwApp.ActiveDoc;
                _swParameterHandler.AttachSaveEvents(_solidWorksDoc);
                _swParameterHandler.AttachSaveToStorageEvents(_solidWorksDoc);
                _swParameterHandler.AttachCloseEvents(_solidWorksDoc);
                _swParameterHandler.ClearParameterList("");
            }

        }

        /// <summary>
        /// Detaches the handler's events from every open document. An exception stops the loop
        /// partway and is only written to the console.
        /// </summary>
        internal void DetachParameterHandlerEventHandlers()
        {
            try
            {
                dynamic swDocuments = SwApp.GetDocuments();
                if (swDocuments != null)
                {
                    foreach (dynamic doc in swDocuments)
                    {
                        IModelDoc2 swDoc;
                        swDoc = (IModelDoc2)doc;
                        _swParameterHandler.DetachSaveEvents(swDoc);
                        _swParameterHandler.DetachSaveToStorageEvents(swDoc);
                        _swParameterHandler.DetachCloseEvents(swDoc);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

        }

        /// <summary>
        /// Wrappers that log failures instead of letting them escape into SolidWorks callbacks.
        /// </summary>
        internal void AttachSelectionSWEventsForParameterPMPage()
        {
            try
            {
                AttachSWDocSelectionEvent();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                DebugMsgOutputer.writeExceptionToFile2(ex, LogLevel.ExceptionsOnly);
            }
        }

        internal void DetachSelectionSWEventsForParameterPMPage()
        {
            try
            {
                DetachSWDocSelectionEvent();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                DebugMsgOutputer.writeExceptionToFile2(ex, LogLevel.ExceptionsOnly);
            }
        }


        /// <summary>
        /// Forwards the double-click only while the parameters page is open, where
        /// _swParameterPMPHandler exists; always returns 0.
        /// </summary>
        public int OnLeftMouseButtonDoubleClicked(int x, int y, int wParam)
        {
            if (ParametersPropertyManagerPageHandler.PMPageIsOpen())
            {
                _swParameterPMPHandler.OnLeftMouseButtonDoubleClicked(x, y, wParam);
            }
            return 0;
        }

        public int OnNewSelectionInSWDoc()
        {
            if (ParametersPropertyManagerPageHandler.PMPageIsOpen())
            {
                _swParameterPMPHandler.OnNewSelectionInSWDoc();
            }
            return 0;
        }

        /// <summary>
        /// Hides the popup item while the page is open or when the selected object type is
        /// unsupported; otherwise it is enabled.
        /// </summary>
        public int EnableShowParametersPMPageItem()
        {
            if (ParametersPropertyManagerPageHandler.PMPageIsOpen())
            {
                return (int)swMenuItemEnabled_e.swMenuItemHidden;
            }
            if (!this.SwParameterHandler.IsSelectedObjectTypeSupported())
            {
                return (int)swMenuItemEnabled_e.swMenuItemHidden;
            }
            return (int) swMenuItemEnabled_e.swMenuItemEnabled;


        }

        /// <summary>
        /// In active one-window mode the item is always enabled. Otherwise it is disabled while
        /// either PropertyManager page is open.
        /// </summary>
        public int EnableOpenParametersPMPageTopMenuItem()
        {

            if (OneWindowIsActive)
            {
                return (int) swMenuItemEnabled_e.swMenuItemEnabled;
            }

            if (SelectionsPropertyManagerPageHandler.PMPageIsOpen() || ParametersPropertyManagerPageHandler.PMPageIsOpen())
            {
                return (int) swMenuItemEnabled_e.swMenuItemDisabled;
            }
            
            return (int) swMenuItemEnabled_e.swMenuItemEnabled;

        }

        /// <summary>
        /// Clears the flag on every call, then decides the state. An invalid selection gives
        /// Disabled. With the page closed, it checks the stored parameter list; with the page open,
        /// it asks the page handler. In either case, when all selected dimensions are already
        /// listed, it returns GrayCheck and sets the flag to true, so the next command removes them
        /// instead of adding them.
        /// </summary>
        public int EnableAddDimensionToTransferListItem()
        {
            _AllSelectedDimensionsIsInTransferList = false;
            if (!_swParameterHandler.IsSelectedDimensionsValid())
            {
                return (int) swMenuItemEnabled_e.swMenuItemDisabled;
            }
            if (!ParametersPropertyManagerPageHandler.PMPageIsOpen())
            {
                if (_swParameterHandler.ParameterListContainsSelectedDimensions())
                {
                    _AllSelectedDimensionsIsInTransferList = true;
                    return (int) swMenuItemEnabled_e.swMenuItemGrayCheck;
                }
                return (int) swMenuItemEnabled_e.swMenuItemEnabled;
            }
            if (!_swParameterPMPHandler.AllSelectedDimensionIsInTransferList)
            {
                return (int) swMenuItemEnabled_e.swMenuItemEnabled;
            }
            _AllSelectedDimensionsIsInTransferList = true;
            return (int) swMenuItemEnabled_e.swMenuItemGrayCheck;
        }

    }
}
