using System;
using System.Collections.Generic;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.ComAddIn.ZalviTia.Parameters;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace zalvitia.UIinitializer
{
  public partial class ParameterAndSelectionsInitializer : IParameterVersionHandler
  {
    #region common member variables

    private string _ParameterMenuItemString;
    private string _SelectionsMenuItemString;
    private bool   _OneWindowIsEnabled;
    private bool   _OneWindowIsActive;
    private int    _addinId;
    private SwAddin _SwAddin;

    private IModelDoc2 _solidWorksDoc;
    private const string _CallbackParametersFunc = "ShowParametersPMPageCallback";
    private const string _CallbackSelectionsFunc = "ShowSelectionsPMPageCallback";
    public bool _AllSelectedDimensionsIsInTransferList = false;
    private bool _SelectionEventsAttached;
    private Dictionary<string, IFeature> featureSketchInEditMode;
    private Dictionary<string, IFeature> featureInEditMode;
    private Dictionary<string, bool> inContextEditMode;

    #endregion common member variables


    #region Constructor and Startup Initialization

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="bidirectionalHandler"></param>
    /// <param name="addin"></param>
    public ParameterAndSelectionsInitializer(BidirectionalHandler bidirectionalHandler, SwAddin addin,
                                             int addinId, string addinTitle, SwSelectionTransferHandler swselectiontransferhandler)
    {
      // The parameter handler needs the selection transfer handler, so _SwSelectionsHandler has to
      // be assigned before it is built.
      _SwAddin = addin;
      _addinId = addinId;
      _SwSelectionsHandler = swselectiontransferhandler;
      _swParameterHandler = new SwParameterHandler(bidirectionalHandler, _SwSelectionsHandler);
      // Startup events stay attached until CreateMenuItems either builds the menus or detaches
      // them because another add-in instance has the higher version.
      _IsInitialized = false;
      _OneWindowIsEnabled = false;
      _OneWindowIsActive = false;
      AttachStartupEvents();
    }

    /// <summary>
    /// The SldWorks object
    /// </summary>
    public ISldWorks SwApp
    {
      get
      {
        return SwAddin.SwApp;
      }
    }

    public CallbackHandler CallbackHandler
    {
      get { return _CallbackHandler; }
      set { _CallbackHandler = value; }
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

    public bool OneWindowIsActive
    {
      get
      {
        return _OneWindowIsActive;
      }
      set
      {
        _OneWindowIsActive = value;
      }
    }
    /// <summary>
    /// Tell the callbackHandler which method to call when the parameter PMP is opened.
    /// </summary>
    /// <param name="callbackHandler"></param>
    public void SetShowParameterPMPDelegate(object callbackHandler)
    {
      try
      {
        var setMethod = callbackHandler.GetType().GetMethod("set_ShowParametersPMPageDel");
        var getMethod = callbackHandler.GetType().GetMethod("get_ShowParametersPMPageDel");
        if (getMethod == null)
        {
          //This is OK: in testing, we can use this function without a real call back handler.
          return;
        }
        // The delegate type is read from the value the getter currently returns, so this throws
        // into the catch below if that value is null.
        Type callbackType = getMethod.Invoke(callbackHandler, null).GetType();

        var ShowParametersPMPageMethod = this.GetType().GetMethod("ShowParametersPMPage");
        if (ShowParametersPMPageMethod != null)
        {
          // The false argument makes CreateDelegate return null instead of throwing when the
          // signature does not match the callback type, so a mismatch only skips the set call.
          Delegate delg = Delegate.CreateDelegate(callbackType, this, ShowParametersPMPageMethod,false);
          if (delg != null && setMethod != null)
          {
            setMethod.Invoke(callbackHandler, new object[] { delg });
          }
        }
      }
      catch (Exception ex)
      {
        DebugMsgOutputer.writeExceptionToFile2(ex);
      }
    }



    /// <summary>
    /// Tell the callbackHandler which method to call when the Selections PMP is opened.
    /// </summary>
    /// <param name="callbackHandler"></param>
    public void SetShowSelectionsPMPDelegate(object callbackHandler)
    {
      try
      {
        var setMethod = callbackHandler.GetType().GetMethod("set_ShowSelectionsPMPageDel");
        var getMethod = callbackHandler.GetType().GetMethod("get_ShowSelectionsPMPageDel");
        if (getMethod == null)
        {
          //This is OK: in testing, we can use this function without a real call back handler.
          return;
        }
        // As with the parameter delegate, a null getter value throws here and is only written to
        // the log.
        Type callbackType = getMethod.Invoke(callbackHandler, null).GetType();

        var ShowSelectionsPMPageMethod = this.GetType().GetMethod("ShowSelectionsPMPage");
        if (ShowSelectionsPMPageMethod != null)
        {
          // With throwOnBindFailure false, a signature mismatch leaves delg null and the handler
          // is left unchanged.
          Delegate delg = Delegate.CreateDelegate(callbackType, this, ShowSelectionsPMPageMethod, false);
          if (delg != null && setMethod != null)
          {
            setMethod.Invoke(callbackHandler, new object[] { delg });
          }
        }
      }
      catch (Exception ex)
      {
        DebugMsgOutputer.writeExceptionToFile2(ex);
      }
    }
    #endregion

    #region Version handling

    private bool _IsHighestLiveLinkVersion;
    private bool _IsInitialized;

    public bool IsHighestLiveLinkVersion
    {
      get { return _IsHighestLiveLinkVersion; }
    }

    #endregion // Version handling

    #region variables and properties used before creating the menu items
    private SelectionsPropertyManagerPageHandler _SwSelectionsPMPHandler;
    private SwSelectionTransferHandler       _SwSelectionsHandler;
    private CallbackHandler _CallbackHandler;

    public IModelDoc2 SolidWorksDoc
    {
      get
      {
        return _solidWorksDoc;
      }
      set
      {
        // Assigning the document also attaches save, save-to-storage and close events on it.
        // Assigning the same document twice attaches them again.
        _solidWorksDoc = value;
        _swParameterHandler.AttachSaveEvents(_solidWorksDoc);
        _swParameterHandler.AttachSaveToStorageEvents(_solidWorksDoc);
        _swParameterHandler.AttachCloseEvents(_solidWorksDoc);
      }
    }

    //SolidWorks ParameterMenu support
    public void SetActiveParameterListHandler(object activeSwParameterListHandler)
    {
      _swParameterHandler.SetActiveParameterListHandler(activeSwParameterListHandler);
    }

    public object GetParameterListHandler()
    {
      return _swParameterHandler;
    }

    #endregion // variables and properties used before creating the menu items

    #region variables and properties used after creating the menu items

    private SwParameterHandler _swParameterHandler;
    private ParametersPropertyManagerPageHandler _swParameterPMPHandler;

    //Show the SolidWorks Property Manager that can be used as a dialog window.
    public object ShowParametersPMPage(object input)
    {
      // The parameter panel opens only when neither panel is open, because both share the
      // selection in the active document.
      if (!ParametersPropertyManagerPageHandler.PMPageIsOpen())
      {
        if (!SelectionsPropertyManagerPageHandler.PMPageIsOpen())
        {
          // The document is taken again from the active window on each open, so the panel always
          // works on the document the user is looking at.
          _solidWorksDoc = (ModelDoc2)SwApp.ActiveDoc;
          _swParameterHandler.Initialize(_solidWorksDoc);
          _swParameterPMPHandler.Show(0);
          // Selection events are attached only after the panel is shown, so OnNewSelectionInSWDoc
          // forwards selections only while the panel is open.
          AttachSelectionSWEventsForParameterPMPage();
        }
      }
      return null; //The Input value is not needed.
    }

    public SwParameterHandler SwParameterHandler
    {
      get
      {
        return _swParameterHandler;
      }
    }
    #endregion

    #region Parameter and Selection Collection PMPs

    /// <summary>
    /// Remove the Parameter And Selections MenuItems from the Rennetor top menu
    /// </summary>
    public void RemoveParametersAndSelectionsMenuItemFromRennetorTopMenu()
    {
      try
      {
        // A null or empty string means the top menu items were never added, so there is nothing to
        // remove.
        if (!String.IsNullOrEmpty(_ParameterMenuItemString))
        {
          SwApp.RemoveMenu((int)swDocumentTypes_e.swDocPART, _ParameterMenuItemString, _CallbackParametersFunc);
          SwApp.RemoveMenu((int)swDocumentTypes_e.swDocASSEMBLY, _ParameterMenuItemString, _CallbackParametersFunc);
        }
        if (!String.IsNullOrEmpty(_SelectionsMenuItemString))
        {
          SwApp.RemoveMenu((int)swDocumentTypes_e.swDocPART, _SelectionsMenuItemString, _CallbackSelectionsFunc);
          SwApp.RemoveMenu((int)swDocumentTypes_e.swDocASSEMBLY, _SelectionsMenuItemString, _CallbackSelectionsFunc);
        }
      }
      catch (Exception err)
      {
        DebugMsgOutputer.writeExceptionToFile(err);
      }
    }
    #endregion //  CommonPropertyManagerPage

    #region AddDimensionToTransferList item

    // A wrapper is needed to turn the AddDimensionToTransferList method into a MethodInfo that 
    // can be substituted into the list (CallbackHandler.methodList)of functions that are called by SolidWorks when 
    // they are enabled.
    public void AddDimensionsToTransferListCallback()
    {
      AddDimensionsToTransferList(null);
    }

    /// <summary>
    /// Add the dimensions to the transferlist and toggle their color
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public object AddDimensionsToTransferList(object input)
    {
      ShowParametersPMPage(null);

      // This flag is set by EnableAddDimensionToTransferListItem, which SolidWorks calls before
      // the menu is shown, so the same item adds or removes depending on the checked state it
      // drew.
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
    #endregion // AddDimensionsToTransferList item

    #region create/enable RennetorHandler menu item

    /// <summary>
    /// Add the Dimension and the Parameter MenuItem to the RENNETOR Top Menu..
    ///
    ///       For SolidWorks 2009
    ///         _ParameterMenuItemString = "Parameter_selection@RENNETOR";
    ///         RENNETOR |
    ///             \
    ///              Parameter_selection...
    ///        
    /// </summary>

    private void AddParametersAndSelectionsMenuItemToRennetorTopMenu()
    {
      // The SW_ENABLE_ names must match the entries registered in
      // AddParametersAndSelectionsCallbackMethods, or SolidWorks gets no enable state for the
      // item.
      string enableFcn           = "SW_ENABLE_OpenParametersPMPageTopMenu";
      string enableSelectionsFcn = "SW_ENABLE_OpenSelectionsPMPageTopMenu";
      string menuParameters = LocalizationHelper.LocalizeAndCapitalize("Parameter_selection") + "...";
      // The "@RENNETOR" suffix places the item under the RENNETOR top menu that
      // MenuHandler.AddRennetorTopMenu creates. RemoveMenu must get the same localized string, which
      // is why it is kept in a field.
      _ParameterMenuItemString = menuParameters + "@RENNETOR";
      string menuSelections = LocalizationHelper.LocalizeAndCapitalize("Selections") + "...";
      _SelectionsMenuItemString = menuSelections + "@RENNETOR";
      // The parameters item goes at position 0 and the selections item at position 1 of the RENNETOR
      // menu.
      int position = 0;
      int positionS = 1;

      try
      {
        //Before 2014 in the assembly env. (before version 9.1 in RENNETOR)
        if (!_OneWindowIsEnabled)
        {
          // Without the one-window mode, the older enable method names defined in this class are
          // used instead of the SW_ENABLE_ entries.
          enableFcn = "EnableOpenParametersPMPageTopMenuItem";
          enableSelectionsFcn = "EnableOpenSelectionsPMPageTopMenuItem";
        }

        SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocPART,                   // Rennetor Application menu addition
                           _addinId,                                           // ID, tells SW where to send the message
                           _ParameterMenuItemString,                           // text shown for the menu category
                           position, _CallbackParametersFunc,                  // Position number and call back fcn (in this CS addin)
                           enableFcn, 
                           "",                                
                           ""
                         );

         SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocASSEMBLY,              // Rennetor Application menu addition
                           _addinId,                                           // ID, tells SW where to send the message
                           _ParameterMenuItemString,                           // text shown for the menu category
                           position, _CallbackParametersFunc,                  // Position number and call back fcn (in this CS addin)
                           enableFcn,
                           "",
                           ""
                         ); 

         SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocPART,                  // Rennetor Application menu addition
                           _addinId,                                           // ID, tells SW where to send the message
                           _SelectionsMenuItemString,                          // text shown for the menu category
                           positionS, _CallbackSelectionsFunc,                 // Position number and call back fcn (in this CS addin)
                           enableSelectionsFcn, 
                           "",                                
                           ""
                         );

         SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocASSEMBLY,              // Rennetor Application menu addition
                           _addinId,                                           // ID, tells SW where to send the message
                           _SelectionsMenuItemString,                          // text shown for the menu category
                           positionS, _CallbackSelectionsFunc,                 // Position number and call back fcn (in this CS addin)
                           enableSelectionsFcn,
                           "",
                           ""
                         ); 
                            
      }
      catch (Exception ex)
      {
        DebugMsgOutputer.writeExceptionToFile2(ex);
      }
    }
    
    /// <summary>
    /// Add the ParameterPMPage and the SelectionsPMPage to the popup menu...
    ///
    ///  ---- RENNETOR parameter selection...
    ///  ---- RENNETOR selections...
    /// </summary>
    public void AddParametersAndSelectionsPopupItems()
    {
      string menuParameters   = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_parameter_selection") + "...";
      string menuSelections   = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_selections") + "...";
 
      string enableFcn        = "SW_ENABLE_ShowParametersPMPage";
      string enableSelectionsFcn = "SW_ENABLE_ShowSelectionsPMPage";

      // These names must match the ones used in RemoveParametersAndSelectionsPopupItems, which
      // makes the same choice from _OneWindowIsEnabled. If the flag changes between add and
      // remove, the names will not match.
      if (!_OneWindowIsEnabled)
      {
        //The old name without "SW_ENABLE".
        enableFcn        = "EnableShowParametersPMPageItem";
        enableSelectionsFcn = "EnableShowSelectionsPMPageItem";
      }

      try 
      { 
        // swSelEVERYTHING puts the entry in the right-click menu for every selection type. Whether
        // it is enabled is left to the enable callback.
        SwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocPART, 
                                _addinId, (int)swSelectType_e.swSelEVERYTHING,
                                menuParameters, _CallbackParametersFunc,
                                enableFcn,
                                "", ""); 

        SwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocASSEMBLY, 
                                _addinId, (int)swSelectType_e.swSelEVERYTHING,
                                menuParameters, _CallbackParametersFunc,
                                enableFcn,
                                "", "");  


        SwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocPART, 
                                _addinId, (int)swSelectType_e.swSelEVERYTHING,
                                menuSelections, _CallbackSelectionsFunc,
                                enableSelectionsFcn,
                                "", ""); 

        SwApp.AddMenuPopupItem3((int)swDocumentTypes_e.swDocASSEMBLY, 
                                _addinId, (int)swSelectType_e.swSelEVERYTHING,
                                menuSelections, _CallbackSelectionsFunc,
                                enableSelectionsFcn,
                                "", "");                   
      }
      catch (Exception err) { DebugMsgOutputer.writeExceptionToFile2(err); }
    }

    /// <summary>
    /// Remove the popupItems
    /// </summary>
    public void RemoveParametersAndSelectionsPopupItems()
    {
      // The labels are rebuilt from the same localization keys as in
      // AddParametersAndSelectionsPopupItems, so the removal matches only if the localization has
      // not changed in between.
      string menuParameters = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_parameter_selection") + "...";
      string menuSelections = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_selections") + "...";

      string enableFcn = "SW_ENABLE_ShowParametersPMPage";
      string enableSelectionsFcn = "SW_ENABLE_ShowSelectionsPMPage";

      if (!_OneWindowIsEnabled)
      {
        //The old name without "SW_ENABLE".
        enableFcn = "EnableShowParametersPMPageItem";
        enableSelectionsFcn = "EnableShowSelectionsPMPageItem";
      }
      try
      {
        SwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocPART,
                                _addinId, (int)swSelectType_e.swSelEVERYTHING,
                                "", _CallbackParametersFunc,
                                enableFcn,
                                "", menuParameters);

        SwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocASSEMBLY,
                                _addinId, (int)swSelectType_e.swSelEVERYTHING,
                                "", _CallbackParametersFunc,
                                enableFcn,
                                "", menuParameters);


        SwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocPART,
                                _addinId, (int)swSelectType_e.swSelEVERYTHING,
                                "", _CallbackSelectionsFunc,
                                enableSelectionsFcn,
                                "", menuSelections);

        SwApp.RemoveMenuPopupItem2((int)swDocumentTypes_e.swDocASSEMBLY,
                                _addinId, (int)swSelectType_e.swSelEVERYTHING,
                                "", _CallbackSelectionsFunc,
                                enableSelectionsFcn,
                                "", menuSelections);                   
      }
      catch (Exception err) { DebugMsgOutputer.writeExceptionToFile2(err); }
    }

    #endregion // create/enable menu item


    #region RENNETOR menu item and popup menu items
    public void CreateMenuItems()
    {
      //If we were not able to initialize, we have already detached events.
      if (!_IsInitialized) 
      {
        // The version check runs once. Only the instance with the highest version builds the
        // panels and menus. Any other instance detaches its startup events and stays inert.
        _IsHighestLiveLinkVersion = VersionHandler.IsHighestLiveLinkVersion(this);
        if (IsHighestLiveLinkVersion)
        {
          _swParameterPMPHandler = new ParametersPropertyManagerPageHandler(_swParameterHandler, this);
          _SwSelectionsPMPHandler = new SelectionsPropertyManagerPageHandler(_SwAddin, _SwSelectionsHandler, this, _addinId);
          MenuHandler.AddRennetorTopMenu(SwApp);

          AddParametersAndSelectionsMenuItemToRennetorTopMenu();
          AddParametersAndSelectionsPopupItems();
        }
        else
        {
          DetachStartupEvents();
        }
        // Set on both branches, so a lower-version instance never repeats the check and never
        // builds the menus.
        _IsInitialized = true; //Don't attempt to initialize multiple times.
      }
      //Attach to the SW document if the addin is initialized and has the highest Major.Minor version.
      if (IsHighestLiveLinkVersion)
      {
        // This runs on every call, not only the first one, so each newly active document gets the
        // save, close and edit-mode events attached. It also clears the parameter list with an
        // empty key.
        _solidWorksDoc = (ModelDoc2)SwApp.ActiveDoc;
        _swParameterHandler.AttachSaveEvents(_solidWorksDoc);
        _swParameterHandler.AttachSaveToStorageEvents(_solidWorksDoc);
        _swParameterHandler.AttachCloseEvents(_solidWorksDoc);
        AttachCloseEvents(_solidWorksDoc);
        AttachEditModeEvent(_solidWorksDoc);
        _swParameterHandler.ClearParameterList("");
      }
    }// CreateMenuItems()

    #endregion RENNETOR menu item and popup menu items



    #region detach events

    /// <summary>
    ///  Remove the documents from the parameter handler attached events.
    /// </summary>
    internal void DetachParameterHandlerEventHandlers()
    {
      try
      {
        // GetDocuments can return null when no document is open. That case is skipped.
        var modelDocs = SwApp.GetDocuments();
        if (modelDocs != null)
        {
          foreach (IModelDoc2 modelDoc in modelDocs)
          {
            _swParameterHandler.DetachSaveEvents(modelDoc);
            _swParameterHandler.DetachSaveToStorageEvents(modelDoc);
            _swParameterHandler.DetachCloseEvents(modelDoc);
          }
        }
      }
      catch (Exception e)
      {
        // Failures are only written to the console, unlike most handlers here, which log to the
        // debug file.
        Console.WriteLine(e);
      }
    }

    #endregion // detach events

    #region Events in SolidWorks document

    #region change active doc or an feature is clicked due to a mouse event
    private int ActiveDocChanged()
    {
      //Get the currently active SW document.
      IModelDoc2 swDoc = SwApp.ActiveDoc as IModelDoc2;
      // Documents are keyed by full path. An unsaved document has an empty path, so its title is
      // used instead. For example, a new "Part1" is keyed as "Part1".
      string EnvKey = swDoc.GetPathName();

      if (String.IsNullOrEmpty(EnvKey))
      {
        EnvKey = swDoc.GetTitle();
      }
      // While the one-window mode is active, switching to the RENNETOR model part leaves the panel
      // state unchanged.
      if (EnvKey.EndsWith("RENNETOR Model.SLDPRT") && OneWindowIsActive)
      {
        return 0;
      }

      // A document that is in sketch edit or in-context edit keeps the panels marked open and
      // analysis disabled (EnableFlagAnalyze 0). Any other document reopens them (flag 1).
      if ((featureSketchInEditMode != null) && 
        (featureSketchInEditMode.ContainsKey(EnvKey)) && 
        (featureSketchInEditMode[EnvKey] != null))
      {
        _SwSelectionsPMPHandler.SetPMPageIsOpen(true);
        _swParameterPMPHandler.SetPmpPageIsOpen();
        if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 0;
      }
      else if ((inContextEditMode != null) && inContextEditMode.ContainsKey(EnvKey) && inContextEditMode[EnvKey])
      {
        _SwSelectionsPMPHandler.SetPMPageIsOpen(true);
        _swParameterPMPHandler.SetPmpPageIsOpen();
        if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 0;
      }
      else
      {
        _SwSelectionsPMPHandler.SetPMPageIsOpen(false);
        _swParameterPMPHandler.SetPmpPageIsClosed();
        if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 1;
      }
      return 0;
    }

    /// <summary>
    ///  Change the status for the PMPage. In case the active doc has changed, 
    ///  it will close and the event is attached to the new document
    ///  IModelDocExtension.UndoPostNotify Method
    /// </summary>
    /// <returns></returns>
    private int UndoPostNotify()
    {
      if (featureSketchInEditMode != null)
      {
        SelectionMgr swSelMgr = _solidWorksDoc.SelectionManager as SelectionMgr;
        // With exactly one selected object, the feature is read but the panel state is left as it
        // is.
        if (swSelMgr.GetSelectedObjectCount() == 1)
        {
          var Istatus = swSelMgr.GetSelectedObject5(1) as IFeature;
        }
        else
        {
          // The panels stay blocked only while a 3D sketch is being edited. Any other edit status
          // releases them.
          IFeature isketch;
          featureSketchInEditMode.TryGetValue(EnvironmentKey(_solidWorksDoc), out isketch);
          if (isketch != null && isketch.GetEditStatus() == (int)swEditStatus_e.swIs3DSketch)
          {
            _SwSelectionsPMPHandler.SetPMPageIsOpen(true);
            _swParameterPMPHandler.SetPmpPageIsOpen();
            if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 0;
          }
          else
          {
            _SwSelectionsPMPHandler.SetPMPageIsOpen(false);
            _swParameterPMPHandler.SetPmpPageIsClosed();
            if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 1;
          }
        }
      }
      else
      {
        // An undo notification raised while an equation is being set must not reopen the menus in
        // the middle of that operation.
        if (_swParameterHandler.GetInSetEquationStatus()) return 0;
        _SwSelectionsPMPHandler.SetPMPageIsOpen(false);
        _swParameterPMPHandler.SetPmpPageIsClosed();
        if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 1;
      }

      return 0;
    }
    /// <summary>
    /// Mode change Notify
    /// </summary>
    /// <param name="docBeingEdited"></param>
    /// <param name="DocType"></param>
    /// <returns></returns>
    private int EndInContextEditNotify(object docBeingEdited, int DocType)
    {
      //Get the currently active SW document.
      IModelDoc2 swDoc = SwApp.ActiveDoc as IModelDoc2;
      string EnvKey = swDoc.GetPathName();

      if (String.IsNullOrEmpty(EnvKey))
      {
        EnvKey = swDoc.GetTitle();
      }
      // Leaving in-context edit removes the document's entry, so ActiveDocChanged no longer keeps
      // the panels blocked for it.
      if (inContextEditMode.ContainsKey(EnvKey))
      {
        inContextEditMode.Remove(EnvKey);
      }
      _SwSelectionsPMPHandler.SetPMPageIsOpen(false);
      _swParameterPMPHandler.SetPmpPageIsClosed();
      if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 1;
      return 0;
    }

    /// <summary>
    /// Mode change Notify
    /// </summary>
    /// <param name="docBeingEdited"></param>
    /// <param name="DocType"></param>
    /// <returns></returns>
    private int BeginInContextEditNotify(object docBeingEdited, int DocType)
    {
      // Created lazily on the first in-context edit. Readers elsewhere check it for null.
      if (inContextEditMode == null) inContextEditMode = new Dictionary<string, bool>();
      IModelDoc2 swDoc = SwApp.ActiveDoc as IModelDoc2;
      string EnvKey = swDoc.GetPathName();

      if (String.IsNullOrEmpty(EnvKey))
      {
        EnvKey = swDoc.GetTitle();
      }
      if (!inContextEditMode.ContainsKey(EnvKey))
      {
        // Both branches leave the entry true. A repeated begin notification for the same document
        // keeps one entry.
        inContextEditMode.Add(EnvKey, true);
      }
      else
      {
        inContextEditMode[EnvKey] = true;
      }
      _SwSelectionsPMPHandler.SetPMPageIsOpen(true);
      _swParameterPMPHandler.SetPmpPageIsOpen();
      if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 0;
      return 0;
    }
    #endregion events in SW document
     
    #region selection in the Selection PMP in SW document (no events are attached in the SW selections PMP
    /// <summary>
    /// attach the selection events in the active doc.
    /// </summary>
    internal void AttachSelectionSWEventsForParameterPMPage()
    {
      // Connec to SolidWorks events
      try
      {
        AttachSWDocSelectionEvent();
      }
      catch (Exception err)
      {
        Console.WriteLine(err.Message);
        DebugMsgOutputer.writeExceptionToFile2(err);
      }
    }

    /// <summary>
    /// Detach all events to the SW Document.
    /// </summary>
    internal void DetachSelectionSWEventsForParameterPMPage()
    {
      try
      {

        // Disconnect from SolidWorks events
        DetachSWDocSelectionEvent();
      }
      catch (Exception err)
      {
        Console.WriteLine(err.Message);
        DebugMsgOutputer.writeExceptionToFile2(err);
      }
    }

    /// <summary>
    /// SW event: Called by solidworks when the selection changes
    /// </summary>
    /// <returns>S_OK if all went fine</returns>
    private int OnNewSelectionInSWDoc()
    {
      // A new selection has been created in the SW doc. This method is attached to DSelectionMgrEvents_Event::SelectionPostNotify() 
      if (ParametersPropertyManagerPageHandler.PMPageIsOpen())
      {
        _swParameterPMPHandler.OnNewSelectionInSWDoc();
      }//if (parameter)

      return 0;
    }
    #endregion 
    #endregion events in SolidWorks document


    #region to be added to the call back fcn. list

    public void AddParametersAndSelectionsCallbackMethods(ref  List<System.Reflection.MethodInfo> methodList)
    {

      // Every name listed here must be a public method of this class, so that SolidWorks callbacks
      // resolved by name find it.
      methodList.Add(new MethodHandler(_CallbackParametersFunc));
      methodList.Add(new MethodHandler("AddDimensionsToTransferListCallback"));
      methodList.Add(new MethodHandler("SW_ENABLE_ShowParametersPMPage"));
      methodList.Add(new MethodHandler("SW_ENABLE_AddDimensionToTransferList"));
      methodList.Add(new MethodHandler("SW_ENABLE_OpenParametersPMPageTopMenu"));

      methodList.Add(new MethodHandler(_CallbackSelectionsFunc));
      methodList.Add(new MethodHandler("SW_ENABLE_OpenSelectionsPMPageTopMenu"));
      methodList.Add(new MethodHandler("SW_ENABLE_ShowSelectionsPMPage"));
    }

    public void AddParametersAndSelectionsDelegatesToCallbackHandler(CallbackHandler callbackHandler)
    {
      // The += adds a handler without removing any earlier one, so calling this twice makes each
      // handler run twice.
      callbackHandler.ShowParametersPMPageDel += ShowParametersPMPage;
      callbackHandler.AddDimensionsToTransferListDel += AddDimensionsToTransferList;

      callbackHandler.ShowSelectionsPMPageDel += ShowSelectionsPMPage;
      callbackHandler.ParameterAndSelectionsUI = this;
    }
    #endregion


    #region call back fcn.
    #region Parameter properties

    public int EnableShowParametersPMPageItem()
    {
      if (ParametersPropertyManagerPageHandler.PMPageIsOpen())
      {//In the parameter selection
        // In SolidWorks enable callbacks, 1 enables the item, 0 disables it and 3 shows it
        // checked. The value 4 is returned when the panel is already open or the selection type is
        // not supported.
        return (int)swMenuItemEnabled_e.swMenuItemHidden;
      }
      if (!SwParameterHandler.IsSelectedObjectTypeSupported())
      {
        return (int)swMenuItemEnabled_e.swMenuItemHidden;
      }
      return (int)swMenuItemEnabled_e.swMenuItemEnabled;

    }

    public int EnableOpenParametersPMPageTopMenuItem()
    {
      if (SelectionsPropertyManagerPageHandler.PMPageIsOpen() ||
          ParametersPropertyManagerPageHandler.PMPageIsOpen()) return (int)swMenuItemEnabled_e.swMenuItemDisabled;
      return (int)swMenuItemEnabled_e.swMenuItemEnabled;
    }
    #endregion // parameter properties

    #region AddDimensionToTransferList Menu item
    public int EnableAddDimensionToTransferListItem()
    {
      // This is reset on every call, so it always reflects the selection at the moment the menu
      // was last drawn.
      _AllSelectedDimensionsIsInTransferList = false;
      // Returning 0 disables the item when the selection holds no valid dimension.
      if (!_swParameterHandler.IsSelectedDimensionsValid()) return (int)swMenuItemEnabled_e.swMenuItemDisabled;

      if (!ParametersPropertyManagerPageHandler.PMPageIsOpen())
      {
        // The PMP parameter is not Open

        if (_swParameterHandler.ParameterListContainsSelectedDimensions())
        {
          _AllSelectedDimensionsIsInTransferList = true;
          return (int)swMenuItemEnabled_e.swMenuItemChecked;  // The check box is displayed checked
        }
        else
          return (int)swMenuItemEnabled_e.swMenuItemEnabled;
      }
      else
      {
        //The PMP parameter is Open
        if (_swParameterPMPHandler.AllSelectedDimensionIsInTransferList)
        {
          _AllSelectedDimensionsIsInTransferList = true;
          return (int)swMenuItemEnabled_e.swMenuItemChecked;   // The check box is displayed checked
        }
        else
          return (int)swMenuItemEnabled_e.swMenuItemEnabled;
      }

    }

    /// <summary>
    /// This was added due to having to have const strings if they are used in an attribure 
    /// </summary>
    public void ShowParametersPMPageCallback()
    {
      // Menu callbacks are named by const strings, so this parameterless wrapper forwards to
      // ShowParametersPMPage.
      ShowParametersPMPage(null);
    }


    #endregion
    #region OpenSelectionsPage Menu items

    /// <summary>
    /// Enable (or disable) the item on the top level RENNETOR menu
    /// </summary>
    /// <returns></returns>
    public int EnableOpenSelectionsPMPageTopMenuItem()
    {
      if (SelectionsPropertyManagerPageHandler.PMPageIsOpen() ||
          ParametersPropertyManagerPageHandler.PMPageIsOpen()) return (int)swMenuItemEnabled_e.swMenuItemDisabled;
      return (int)swMenuItemEnabled_e.swMenuItemEnabled;
    }

    /// <summary>
    /// This was added due to having to have const strings if they are used in an attribute 
    /// </summary>
    public void ShowSelectionsPMPageCallback()
    {
      ShowSelectionsPMPage(null);
    }


    public object ShowSelectionsPMPage(object input)
    {
      // The selections panel opens only when neither panel is open, matching the rule in
      // ShowParametersPMPage.
      if (!(SelectionsPropertyManagerPageHandler.PMPageIsOpen() || ParametersPropertyManagerPageHandler.PMPageIsOpen()))
      {
        _SwSelectionsPMPHandler.Show(0);
      }

      return null; //The Input value is not needed.
    }
    #endregion // OpenSelectionsPage Menu item
    #endregion // call back fcn.
  }
}
