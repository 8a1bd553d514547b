using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace zalvitia.UIinitializer
{
  public partial class ParameterAndSelectionsInitializer
  {
    private bool _StartupEventsAttached;
    private IModelDoc2 _selectionEventsDoc;
    private readonly HashSet<IModelDoc2> _closeEventDocs = new HashSet<IModelDoc2>();
    private readonly HashSet<IModelDoc2> _editModeEventDocs = new HashSet<IModelDoc2>();

    #region startup events

    /// <summary>
    /// A part or assembly being opened, created or activated builds the menus (CreateMenuItems)
    /// and hooks that document; activation also updates the page state (ActiveDocChanged).
    /// </summary>
    private void AttachStartupEvents()
    {
      var sldWorks = SwApp as SldWorks;
      if (sldWorks == null || _StartupEventsAttached) return;
      sldWorks.FileOpenPostNotify += OnStartupFileOpenPostNotify;
      sldWorks.FileNewNotify2 += OnStartupFileNewNotify2;
      sldWorks.ActiveDocChangeNotify += OnStartupActiveDocChangeNotify;
      _StartupEventsAttached = true;
    }

    private void DetachStartupEvents()
    {
      var sldWorks = SwApp as SldWorks;
      if (sldWorks == null || !_StartupEventsAttached) return;
      sldWorks.FileOpenPostNotify -= OnStartupFileOpenPostNotify;
      sldWorks.FileNewNotify2 -= OnStartupFileNewNotify2;
      sldWorks.ActiveDocChangeNotify -= OnStartupActiveDocChangeNotify;
      _StartupEventsAttached = false;
    }

    /// <summary>
    /// An opened document's stored transfer list, material status and selections are read back
    /// (a new document has none; its material status is recorded as off).
    /// </summary>
    private int OnStartupFileOpenPostNotify(string fileName)
    {
      if (InitializeForActiveDoc() && IsHighestLiveLinkVersion)
      {
        _swParameterHandler.LoadParameterListFromStorageStore();
        // The page lists what was read from this document (for an assembly, also from its
        // components' documents); with nothing read it gathers the components' selections when it opens.
        _SwSelectionsPMPHandler.SelectionsLoadedFromStorage = _SwSelectionsHandler.RetrieveSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle()) != null;
      }
      return 0;
    }

    private int OnStartupFileNewNotify2(object newDoc, int docType, string templateName)
    {
      if (InitializeForActiveDoc() && IsHighestLiveLinkVersion)
        _swParameterHandler.LoadParameterListFromStorageStore();
      return 0;
    }

    private int OnStartupActiveDocChangeNotify()
    {
      if (InitializeForActiveDoc() && IsHighestLiveLinkVersion)
      {
        ActiveDocChanged();
      }
      return 0;
    }

    /// <summary>
    /// True when the active document is a part or an assembly and was set up.
    /// </summary>
    private bool InitializeForActiveDoc()
    {
      var doc = SwApp.ActiveDoc as IModelDoc2;
      if (doc == null) return false;
      int docType = doc.GetType();
      if (docType != (int)swDocumentTypes_e.swDocPART && docType != (int)swDocumentTypes_e.swDocASSEMBLY) return false;
      CreateMenuItems();
      return true;
    }

    #endregion

    #region document events

    /// <summary>
    /// Closing a document drops its edit-mode state.
    /// </summary>
    private void AttachCloseEvents(IModelDoc2 doc)
    {
      if (doc == null || !_closeEventDocs.Add(doc)) return;
      string envKey = EnvironmentKey(doc);
      var partDoc = doc as PartDoc;
      if (partDoc != null) partDoc.DestroyNotify2 += destroyType => OnDocumentClosing(doc, envKey, destroyType);
      var assemblyDoc = doc as AssemblyDoc;
      if (assemblyDoc != null) assemblyDoc.DestroyNotify2 += destroyType => OnDocumentClosing(doc, envKey, destroyType);
    }

    private int OnDocumentClosing(IModelDoc2 doc, string envKey, int destroyType)
    {
      if (destroyType != (int)swDestroyNotifyType_e.swDestroyNotifyDestroy) return 0;
      if (featureSketchInEditMode != null) featureSketchInEditMode.Remove(envKey);
      if (featureInEditMode != null) featureInEditMode.Remove(envKey);
      if (inContextEditMode != null) inContextEditMode.Remove(envKey);
      _closeEventDocs.Remove(doc);
      _editModeEventDocs.Remove(doc);
      if (doc.Equals(_selectionEventsDoc)) _selectionEventsDoc = null;
      return 0;
    }

    /// <summary>
    /// Sketch and feature editing, undo and in-context editing of the document block or release
    /// the pages (see ActiveDocChanged).
    /// </summary>
    private void AttachEditModeEvent(IModelDoc2 doc)
    {
      if (doc == null || !_editModeEventDocs.Add(doc)) return;
      var partDoc = doc as PartDoc;
      if (partDoc != null)
      {
        partDoc.FeatureSketchEditPreNotify += (editFeature, featureSketch) => OnFeatureSketchEditPreNotify(doc, featureSketch);
        partDoc.FeatureEditPreNotify += editFeature => OnFeatureEditPreNotify(doc, editFeature);
        partDoc.RegenPostNotify2 += stopFeature => OnRegenPostNotify(doc);
        partDoc.UndoPostNotify += UndoPostNotify;
      }
      var assemblyDoc = doc as AssemblyDoc;
      if (assemblyDoc != null)
      {
        assemblyDoc.FeatureSketchEditPreNotify += (editFeature, featureSketch) => OnFeatureSketchEditPreNotify(doc, featureSketch);
        assemblyDoc.FeatureEditPreNotify += editFeature => OnFeatureEditPreNotify(doc, editFeature);
        assemblyDoc.RegenPostNotify2 += stopFeature => OnRegenPostNotify(doc);
        assemblyDoc.UndoPostNotify += UndoPostNotify;
        assemblyDoc.BeginInContextEditNotify += BeginInContextEditNotify;
        assemblyDoc.EndInContextEditNotify += EndInContextEditNotify;
      }
    }

    /// <summary>
    /// A sketch opened for editing blocks the pages until the next rebuild.
    /// </summary>
    private int OnFeatureSketchEditPreNotify(IModelDoc2 doc, object featureSketch)
    {
      if (featureSketchInEditMode == null) featureSketchInEditMode = new Dictionary<string, IFeature>();
      featureSketchInEditMode[EnvironmentKey(doc)] = featureSketch as IFeature;
      _SwSelectionsPMPHandler.SetPMPageIsOpen(true);
      _swParameterPMPHandler.SetPmpPageIsOpen();
      if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 0;
      return 0;
    }

    private int OnFeatureEditPreNotify(IModelDoc2 doc, object editFeature)
    {
      if (featureInEditMode == null) featureInEditMode = new Dictionary<string, IFeature>();
      featureInEditMode[EnvironmentKey(doc)] = editFeature as IFeature;
      return 0;
    }

    /// <summary>
    /// The rebuild after an edit ends the edit mode of the document.
    /// </summary>
    private int OnRegenPostNotify(IModelDoc2 doc)
    {
      string envKey = EnvironmentKey(doc);
      bool wasEditing = (featureSketchInEditMode != null && featureSketchInEditMode.Remove(envKey)) |
                        (featureInEditMode != null && featureInEditMode.Remove(envKey));
      if (wasEditing && (inContextEditMode == null || !inContextEditMode.ContainsKey(envKey)))
      {
        _SwSelectionsPMPHandler.SetPMPageIsOpen(false);
        _swParameterPMPHandler.SetPmpPageIsClosed();
        if (CallbackHandler != null) CallbackHandler.EnableFlagAnalyze = 1;
      }
      return 0;
    }

    /// <summary>
    /// Documents are keyed by full path, an unsaved one by its title.
    /// </summary>
    private static string EnvironmentKey(IModelDoc2 doc)
    {
      string envKey = doc.GetPathName();
      return string.IsNullOrEmpty(envKey) ? doc.GetTitle() : envKey;
    }

    #endregion

    #region selection events

    /// <summary>
    /// New selections in the active document reach OnNewSelectionInSWDoc.
    /// </summary>
    private void AttachSWDocSelectionEvent()
    {
      var doc = SwApp.ActiveDoc as IModelDoc2;
      if (_SelectionEventsAttached && doc != null && doc.Equals(_selectionEventsDoc)) return;
      DetachSWDocSelectionEvent();
      if (doc == null) return;
      var partDoc = doc as PartDoc;
      if (partDoc != null) partDoc.NewSelectionNotify += OnNewSelectionInSWDoc;
      var assemblyDoc = doc as AssemblyDoc;
      if (assemblyDoc != null) assemblyDoc.NewSelectionNotify += OnNewSelectionInSWDoc;
      _selectionEventsDoc = doc;
      _SelectionEventsAttached = true;
    }

    private void DetachSWDocSelectionEvent()
    {
      if (!_SelectionEventsAttached) return;
      var partDoc = _selectionEventsDoc as PartDoc;
      if (partDoc != null) partDoc.NewSelectionNotify -= OnNewSelectionInSWDoc;
      var assemblyDoc = _selectionEventsDoc as AssemblyDoc;
      if (assemblyDoc != null) assemblyDoc.NewSelectionNotify -= OnNewSelectionInSWDoc;
      _selectionEventsDoc = null;
      _SelectionEventsAttached = false;
    }

    #endregion
  }
}
