/*
 * Derives named material selections from the bodies and edges of a SolidWorks part or assembly
 * component, and holds the per-document selection transfer state that those selections feed.
 * GenerateMaterialSelections resolves a material name for each body, normalizes it through a name
 * cache, and registers persistent ids under keys built from that name. SaveSelectionTransferList
 * saves a transfer list through the wrapped handler and then rebuilds the in-memory active
 * transfer list for the active document, keeping linked and migrated data from the entries it
 * replaces. Dictionaries keyed by document title or model document track loaded models, material
 * status, save status and renamed selections, and a reflection path lets another loaded copy of
 * this class hand over its active transfer list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rennetor.LiveLink.Core;
using Rennetor.Bidirectional.Base;
using System.Reflection;
using System.Reflection.Emit;
using Rennetor.ComAddIn.AddIn;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using zalvitia.SelectionTransfer;
using zalvitia;
using System.Diagnostics;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
  /// <summary>
  /// class to specialize the processing of the selections to and from SolidWorks to RENNETOR.
  /// </summary>
  public class SwSelectionTransferHandler : CADSelectionHandler
  {
    #region Private variables

    /// <summary>
    /// Stores reference to the current SolidWorks model document.  
    /// </summary>
    IModelDoc2 _solidWorksDoc;

    /// <summary>
    /// Local dictionary to store material selections
    /// </summary>
    Dictionary<string, List<byte[]>> _MaterialSelections;

    /// <summary>
    /// Local dictionary to store material vector attribute names
    /// </summary>
    Dictionary<string, List<string>> _MaterialPropIds;

    /// <summary>
    /// Local dictionary to store material vector attribute values
    /// </summary>
    Dictionary<string, List<string>> _MaterialPropValues;

    /// <summary>
    /// Local dictionary to store material vector attribute units
    /// </summary>
    Dictionary<string, List<string>> _MaterialPropUnits;

    /// <summary>
    /// Shows if the current SolidWorks document has been opened (loaded from disk) or newly created
    /// </summary>
    private Dictionary<string, bool> _SelectionsGUIShown = new Dictionary<string, bool>();

    /// <summary>
    /// Local variable to store cad selection handler.
    /// </summary>
    private CADSelectionHandler cadSelHand = null;

    #endregion
    #region Constants

    private const string _solidWorksDocStorageName = "RENNETORDocSelectionList";

    private const string _solidWorksDocStreamName = "SelectionFileStream";

    private const int _selectionVersion1 = 1;

    #endregion

    #region Public fields

    /// <summary>
    /// Stores the current instance of this handler.
    /// </summary>
    public static object CurrentInstance { get; set; }

    /// <summary>
    /// Stores saved selections dictionary
    /// </summary>
    public List<SelectionsHandler> _SelectionsData;

    /// <summary>
    /// Dictionary just used for selections transfer with the material name as the key.
    /// </summary>
    private Dictionary<string, Material> m_MaterialNameDictionary;

    /// <summary>
    /// Dictionary to store the selections to be transferred between models inside the assembly.
    /// </summary>
    private Dictionary<string, Dictionary<string, List<SelectionEntity>>> m_ActiveTransferList;

    /// <summary>
    /// Dictionary to store the selections to be transferred between models inside the assembly(PlaceHolder to store the LoadedFromDocument Selections).
    /// </summary>
    private Dictionary<string, Dictionary<string, List<SelectionEntity>>> m_LoadedFromDocumentTransferList;

    /// <summary>
    /// Dictionary to store the opened models in each assembly.
    /// </summary>
    private Dictionary<string, List<IModelDoc2>> _LoadedModelDocs = new Dictionary<string, List<IModelDoc2>>();

    /// <summary>
    /// Stores selections name before and after renaming to handle re-config.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _NewAndLoadedSelectionName = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Stores Selections in the document which has been previously opened.
    /// </summary>
    private Dictionary<IModelDoc2, List<SelectionEntity>> _LoadedSelectionEntities = new Dictionary<IModelDoc2, List<SelectionEntity>>();

    /// <summary>
    /// Stores the material status of each model document as loaded.
    /// </summary>
    private Dictionary<IModelDoc2, bool> _LoadedMaterialStatus = new Dictionary<IModelDoc2, bool>();

    /// <summary>
    /// Stores the current material status of each model document.
    /// </summary>
    private Dictionary<IModelDoc2, bool> _CurrentMaterialStatus = new Dictionary<IModelDoc2, bool>();

    /// <summary>
    /// Stores bool to indicate if currently active model has been saved after selections in it has been changed.
    /// </summary>
    private Dictionary<IModelDoc2, bool> _SaveSelectionsStatus = new Dictionary<IModelDoc2, bool>();
    #endregion

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    public SwSelectionTransferHandler(CADSelectionHandler _SwCADSelectionHandler)
    {
      // Calls are split between this handler and the one passed in here. Loading, saving, clearing
      // and listing transfer selections through LoadSelectionTransferList,
      // SaveSelectionTransferList, ClearSelectionsTransferList and GetSelectionsFromDictionary go
      // to this wrapped handler. GetSelectionsList, AddToSelectionList, RemoveSelectionEntries and
      // the body and entity id lookups act on the lists this instance inherits. Changes made
      // through one path are therefore not seen through the other unless the base handlers share
      // storage.
      cadSelHand = _SwCADSelectionHandler;
      // The three property dictionaries start empty and share their keys: a material key is always
      // added to or updated in all three together. _MaterialSelections is not created here and
      // stays null until GenerateMaterialSelections assigns it.
      m_MaterialNameDictionary = new Dictionary<string, Material>();
      _MaterialPropIds = new Dictionary<string, List<string>>();
      _MaterialPropValues = new Dictionary<string, List<string>>();
      _MaterialPropUnits = new Dictionary<string, List<string>>();
      // Each new instance overwrites this static, so it always refers to the most recently
      // constructed handler. UpdateSelectionsFromStaticSelectionsList reads a property of this
      // name through reflection, invoking its getter with a null target, which only works because
      // it is static.
      CurrentInstance = this;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Null before the first GenerateMaterialSelections call. That call also resets it to null at
    /// its start, so it stays null when the document yields no body or edge to register.
    /// </summary>
    public Dictionary<string, List<byte[]>> MaterialSelections { get { return _MaterialSelections; } }
    public Dictionary<string, List<string>> MaterialPropIds { get { return _MaterialPropIds; } }
    public Dictionary<string, List<string>> MaterialPropValues { get { return _MaterialPropValues; } }
    public Dictionary<string, List<string>> MaterialPropUnits { get { return _MaterialPropUnits; } }
    /// <summary>
    /// Both name fields are static, so every instance of the handler reads and writes the same pair
    /// of values, even through the instance property OldActiveDocumentName.
    /// </summary>
    private static string _OldActiveDocName = "";
    private static string _NewActiveDocName = "";
    public string OldActiveDocumentName
    {
      get
      {
        return SwSelectionTransferHandler._OldActiveDocName;
      }
      set
      {
        SwSelectionTransferHandler._OldActiveDocName = value;
      }

    }
    /// <summary>
    /// ChangeCachedSelectionDictionaryDocumentKey reads both static names directly, so
    /// OldActiveDocumentName and this property must both be set before it is called.
    /// </summary>
    public static string NewActiveDocumentName
    {
      get
      {
        return SwSelectionTransferHandler._NewActiveDocName;
      }
      set
      {
        SwSelectionTransferHandler._NewActiveDocName = value;
      }
    }
    public Dictionary<string, Dictionary<string, string>> NewAndLoadedSelectionName
    {
      get { return _NewAndLoadedSelectionName; }
      set { _NewAndLoadedSelectionName = value; }
    }
    /// <summary>
    /// Keeps the first mapping it sees. When the document already has an entry for
    /// selectionNameCurrent, a later call with a different loaded name is ignored rather than
    /// overwriting it. For example, adding ("Sel2", "Sel1") and then ("Sel2", "Sel9") leaves Sel2
    /// mapped to Sel1.
    /// </summary>
    public void AddSelectionNameToNewAndLoadedSelectionName(string documentName, string selectionNameCurrent, string selectionNameLoaded)
    {
      if (!_NewAndLoadedSelectionName.ContainsKey(documentName))
      {
        Dictionary<string, string> selectionNames = new Dictionary<string, string>();
        selectionNames.Add(selectionNameCurrent, selectionNameLoaded);
        _NewAndLoadedSelectionName.Add(documentName, selectionNames);
      }
      else
      {
        if (!_NewAndLoadedSelectionName[documentName].ContainsKey(selectionNameCurrent))
          _NewAndLoadedSelectionName[documentName].Add(selectionNameCurrent, selectionNameLoaded);
      }
    }
    /// <summary>
    /// Adds the selections of opened selection document to LivelinkNewAndLoadedSelections interface.
    /// </summary>
    public void AddSelectionEntitiesToLoadedSelectionEntities(IModelDoc2 componentDocument, List<SelectionEntity> loadedSelectionEntities)
    {
      // Unlike the selection-name map, this one replaces. A second call for the same document
      // discards the earlier list, and the stored value is the caller's own list instance, so
      // later changes to that list show up here.
      if (!_LoadedSelectionEntities.ContainsKey(componentDocument))
      {
        _LoadedSelectionEntities.Add(componentDocument, loadedSelectionEntities);
      }
      else
      {
        _LoadedSelectionEntities[componentDocument] = loadedSelectionEntities;
      }
    }

    /// <summary>
    /// Returns the selections of opened selection document.
    /// </summary>
    public List<SelectionEntity> GetSelectionEntitiesFromLoadedSelectionEntities(IModelDoc2 componentDocument)
    {
      // Returns null, not an empty list, for a document that was never registered, so callers must
      // check for null before iterating.
      if (_LoadedSelectionEntities.ContainsKey(componentDocument))
        return _LoadedSelectionEntities[componentDocument];
      return null;
    }

    /// <summary>
    /// Returns the cad selection handler.
    /// </summary>
    public CADSelectionHandler GetCADSelectionHandler
    {
      get { return cadSelHand; }
    }

    /// <summary>
    /// Returns dictionary for all the selections currently in transfer list.
    /// </summary>
    public Dictionary<string, Dictionary<string, List<SelectionEntity>>> GetActiveTransferList
    {
      // May be null until AddSelectionToActiveTransferList or AddIModelDocSelectionsToTransferList
      // first creates it. The setter can also replace or null the whole structure. Outer keys are
      // document titles or names; inner keys are component names or the active document title.
      get { return m_ActiveTransferList; }
      set { m_ActiveTransferList = value; }
    }
    /// <summary>
    /// Returns dictionary for all the selections currently passed as LoadedSelections.
    /// </summary>
    public Dictionary<string, Dictionary<string, List<SelectionEntity>>> GetLoadedSelectionsList
    {
      get { return m_LoadedFromDocumentTransferList; }
      set { m_LoadedFromDocumentTransferList = value; }
    }

    /// <summary>
    /// Stores Already loaded model doc's and its assembly name.
    /// </summary>
    public Dictionary<string, List<IModelDoc2>> LoadedModelDocs { get { return _LoadedModelDocs; } set { _LoadedModelDocs = value; } }

    /// <summary>
    /// Returns LoadedMaterialStatus (stored and returned by Rennetor instance in session).
    /// </summary>
    public Dictionary<IModelDoc2, bool> LoadedMaterialStatus { get { return _LoadedMaterialStatus; } }

    /// <summary>
    /// Returns CurrentMaterialStatus (stored and returned by Rennetor instance in session).
    /// </summary>
    public Dictionary<IModelDoc2, bool> CurrentMaterialStatus { get { return _CurrentMaterialStatus; } }

    /// <summary>
    /// Gets whether the selections of the document have been saved.
    /// </summary>
    public bool GetSaveSelectionsStatus(IModelDoc2 document)
    {
      // A null document or one with no recorded status both read as false, so "not saved" is the
      // default.
      if (document == null)
        return false;
      else
        return _SaveSelectionsStatus.ContainsKey(document) ? _SaveSelectionsStatus[document] : false;
    }
    /// <summary>
    /// Sets whether the selections of the document have been saved.
    /// </summary>
    public void SetSaveSelectionsStatus(IModelDoc2 document, bool status)
    {
      // A null document is silently ignored, so it never gets a status entry.
      if (document == null)
        return;
      // Add-or-replace: repeated calls for the same document keep only the last status.
      if (_SaveSelectionsStatus.ContainsKey(document))
        _SaveSelectionsStatus[document] = status;
      else
        _SaveSelectionsStatus.Add(document, status);
    }

    /// <summary>
    /// Deletes the save selections status of the document.
    /// </summary>
    public void DeleteSaveSelectionsStatus(IModelDoc2 document)
    {
      // A null or unknown document is a no-op rather than an error.
      if (document == null || !_SaveSelectionsStatus.ContainsKey(document))
        return;

      _SaveSelectionsStatus.Remove(document);
    }
    /// <summary>
    /// Adds to LoadedMaterialStatus dictionary holding the info about changes in the material fro individual model doc.
    /// </summary>
    public void AddMaterialStatusToLoadedMaterialStatus(IModelDoc2 modelDoc, bool status)
    {
      // Add-or-replace, so this holds only the latest status reported for each model document.
      if (!_LoadedMaterialStatus.ContainsKey(modelDoc))
        _LoadedMaterialStatus.Add(modelDoc, status);
      else
        _LoadedMaterialStatus[modelDoc] = status;
    }
    /// <summary>
    /// Adds to CurrentMaterialStatus dictionary holding the info about changes in the material fro individual model doc.
    /// </summary>
    public void AddMaterialStatusToCurrentMaterialStatus(IModelDoc2 modelDoc, bool status)
    {
      // Same add-or-replace rule as the loaded status. The two dictionaries are kept separately,
      // so the loaded value and the current value can be compared for each document.
      if (!_CurrentMaterialStatus.ContainsKey(modelDoc))
        _CurrentMaterialStatus.Add(modelDoc, status);
      else
        _CurrentMaterialStatus[modelDoc] = status;
    }

    /// <summary>
    /// Deleted the entry from LoadedMaterialStatus.
    /// </summary>
    public void DeleteMaterialStatusFromLoadedMaterialStatus(IModelDoc2 modelDoc)
    {
      _LoadedMaterialStatus.Remove(modelDoc);
    }
    /// <summary>
    /// Deleted the entry from CurrentMaterialStatus.
    /// </summary>
    public void DeleteMaterialStatusFromCurrentMaterialStatus(IModelDoc2 modelDoc)
    {
      _CurrentMaterialStatus.Remove(modelDoc);
    }
    /// <summary>
    /// Adds the already loaded document in RenneTor's current session.
    /// </summary>
    public void AddModelDocToLoadedModelDocList(string assemblyName, IModelDoc2 modelDoc)
    {
      // Groups model documents under their assembly name. A document already in that assembly's
      // list is not added again, and the first document for a new assembly creates the list.
      if (_LoadedModelDocs.ContainsKey(assemblyName))
      {
        if (!_LoadedModelDocs[assemblyName].Contains(modelDoc))
          _LoadedModelDocs[assemblyName].Add(modelDoc);
      }
      else
        _LoadedModelDocs.Add(assemblyName, new List<IModelDoc2>() { modelDoc });
    }
    /// <summary>
    /// Removes the entry of the loaded assembly after it is closed by the user.
    /// </summary>
    public void DeleteAssemblyNameFromLoadedModelDocList(string assemblyName)
    {
      // Removes the whole list for the assembly at once. An unknown assembly name is ignored.
      if (_LoadedModelDocs.ContainsKey(assemblyName))
        _LoadedModelDocs.Remove(assemblyName);
    }
    /// <summary>
    /// Removes the model doc entry if the model doc is unloaded from assembly via user action.
    /// </summary>
    public void DeleteModelDocFromLoadedModelDocList(string assemblyName, IModelDoc2 modelDoc)
    {
      // Leaves the assembly entry in place even when its list becomes empty. Removing a document
      // that is not in the list does nothing.
      if (_LoadedModelDocs != null && _LoadedModelDocs.ContainsKey(assemblyName))
        _LoadedModelDocs[assemblyName].Remove(modelDoc);
    }

    /// <summary>
    /// Sets the _SelectionsGUIShown variable so as to help LiveLinkForSW know if the document is open is by the Addin stored by user and what to show to the user on document 
    /// open.
    /// </summary>
    public void SetSelectionsGUIShown(string documentName, bool hasBeenOpened)
    {
      // The dictionary is recreated when null, so this setter works even if the field was cleared
      // elsewhere.
      if (_SelectionsGUIShown == null)
        _SelectionsGUIShown = new Dictionary<string, bool>();
      if (!_SelectionsGUIShown.ContainsKey(documentName))
        _SelectionsGUIShown.Add(documentName, hasBeenOpened);
      else
        _SelectionsGUIShown[documentName] = hasBeenOpened;
    }

    /// <summary>
    /// Gets bool to interface so as to know if the current document is already open is session or externally by changed by user.
    /// </summary>
    public bool GetSelectionsGUIShown(string documentName)
    {
      // True only when the document has an entry and that entry is true; a missing dictionary or a
      // missing document both read as false.
      return (_SelectionsGUIShown != null) && (_SelectionsGUIShown.ContainsKey(documentName)) && _SelectionsGUIShown[documentName];
    }

    #endregion
    #region Private properties

    private ISldWorks SwApp
    {
      // Reads the application object from the add-in's static SwApp each time rather than caching
      // it, so every use gets whatever the add-in currently holds.
      get { return SwAddin.SwApp; }
    }

    #endregion

    #region Public methods
    /// <summary>
    /// sendMatProp equal to 1 additionally looks up material database properties for each key; any
    /// other value registers ids only. Keys are the resolved material name for solid bodies, the
    /// name plus ".surface" for sheet bodies, and the name plus ".curve" for edges from
    /// objectEdgeDictionary. For example, a sheet body of "Alu" is stored under "Alu.surface".
    /// </summary>
    public void GenerateMaterialSelections(IComponent2 component, IModelDoc2 solidWorksDoc, zalvitia.Associativity.WireFrameEntityDictionary<object> objectEdgeDictionary, int sendMatProp)
    {
      // Reset first so the result reflects only this call. Every later assignment replaces it with
      // the list returned by AddToAutoGeneratedSelectionList.
      _MaterialSelections = null;

      _solidWorksDoc = solidWorksDoc;
      // The document extension is taken once and reused to turn every body into a persistent
      // reference id in both branches.
      ModelDocExtension docExtension = _solidWorksDoc.Extension;
      List<string> mpNames;
      List<string> mpValues;
      List<string> mpUnits;

      // Only parts and assemblies produce selections; any other document type falls through to the
      // default case and leaves _MaterialSelections null.
      switch (_solidWorksDoc.GetType())
      {
        case (int)swDocumentTypes_e.swDocPART:
          PartDoc part = _solidWorksDoc as PartDoc;
          // All bodies are fetched before ClearSelectionList runs, but they are not used until
          // after the edge keys have been added.
          object[] solidbodies_ = part.GetBodies2((int)swBodyType_e.swAllBodies, false) as object[];
          ClearSelectionList();
          string matName = null;

          // Edge keys are processed only when an edge dictionary is given and holds at least one
          // key. The part's material name is the one applied to every edge.
          if (objectEdgeDictionary != null && objectEdgeDictionary.EntityDictionary.Keys.Count > 0)
          {
            if (part != null)
            {
              matName = part.MaterialIdName;
            }
            else
            {
              matName = "";
            }
            // A null, "Steel" or empty name is read again from the part, and null or "Steel" then
            // become empty, so "Steel" is treated the same as having no material.
            if (matName == null || matName == "Steel" || matName == "")
            {
              matName = part.MaterialIdName;
              if (matName == null || matName == "Steel")
                matName = "";
            }
            // The feature tree is walked only until its first "MaterialFolder" feature, because of
            // the break below. If that folder's name is one of the fixed localized labels for no
            // assigned material, the name is cleared; otherwise it is read again from the part.
            if (!string.IsNullOrEmpty(matName))
            {
              IFeature firstFeature = part.FirstFeature();
              while (firstFeature != null)
              {
                if (firstFeature.GetTypeName() == "MaterialFolder")
                {
                  if (firstFeature.Name == "Material <not specified>" || firstFeature.Name == "Material <nicht festgelegt>"
                    || firstFeature.Name == "Matériau <non spécifié>" || firstFeature.Name == "Materiale <non specificato>" || firstFeature.Name == "Materiál <není určen>"
                      || firstFeature.Name == "Materiał <nieokreślony>" || firstFeature.Name == "Material <não especificado>" || firstFeature.Name == "Material <sin especificar>"
                        || firstFeature.Name == "Malzeme <belirli değil>" || firstFeature.Name == "材質 <未指定>" || firstFeature.Name == "材质 <未指定>"
                          || firstFeature.Name == "材料 <指定なし>" || firstFeature.Name == "재질 <지정안함>" || firstFeature.Name == "Материал <не указан>")
                  {
                    matName = string.Empty;
                  }
                  else
                  {
                    matName = part.MaterialIdName;
                  }
                  break;
                }
                firstFeature = firstFeature.GetNextFeature();
              }
            }
            // An empty name skips the edges entirely, so edges of a part without a usable material
            // never become selections.
            if (matName != "")
            {
              // The bar splits a database prefix from the material's own name. The cache is keyed
              // by the part after the bar, so "LibA|Alu" and "LibB|Alu" share the key "Alu", and
              // the second resolves to whichever full name was cached first.
              string[] tmpMatName = matName.Split('|');
              // A name without a bar is keyed by its whole text, as in the body and assembly
              // branches below.
              if (tmpMatName.Length > 1 && m_MaterialNameDictionary.ContainsKey(tmpMatName[1]))
                matName = m_MaterialNameDictionary[tmpMatName[1]].MaterialFullName;
              else if (tmpMatName.Length > 1)
                m_MaterialNameDictionary.Add(tmpMatName[1], new Material(matName));
              else if (tmpMatName.Length == 1 && m_MaterialNameDictionary.ContainsKey(tmpMatName[0]))
                matName = m_MaterialNameDictionary[tmpMatName[0]].MaterialFullName;
              else if (tmpMatName.Length == 1)
                m_MaterialNameDictionary.Add(tmpMatName[0], new Material(matName));

              // Fresh lists are created here so that, when sendMatProp is not 1, the property
              // dictionaries are never touched.
              mpNames = new List<string>();
              mpValues = new List<string>();
              mpUnits = new List<string>();
              // The lookup splits the resolved full name again. For "LibA|Alu" the id is "Alu" and
              // the database name "LIBA"; for a name without a bar, such as "Alu", both id and
              // database name come from that one text, giving "Alu" and "ALU".
              if (sendMatProp == 1)
              {
                string[] DBName = (string[])SwApp.GetMaterialDatabases();
                string[] nameDBId = matName.Split(new char[] { '|' });
                string matId = nameDBId[nameDBId.Length - 1];
                string dbName = nameDBId[0].ToUpper();
                SwUtils.GetMaterialPropertiesFromDB(matId, dbName, DBName, out mpNames, out mpValues, out mpUnits);
              }

              // Every edge key is added under the same ".curve" key, and the property lists are
              // stored once per key. Later writes overwrite earlier ones, so the last lookup wins
              // for each key.
              foreach (byte[] key in objectEdgeDictionary.EntityDictionary.Keys)
              {
                _MaterialSelections = AddToAutoGeneratedSelectionList(matName + ".curve", key);
                if (sendMatProp == 1)
                {
                  if (_MaterialPropIds.ContainsKey(matName + ".curve"))
                  {
                    _MaterialPropIds[matName + ".curve"] = mpNames;
                    _MaterialPropValues[matName + ".curve"] = mpValues;
                    _MaterialPropUnits[matName + ".curve"] = mpUnits;
                  } else {
                    _MaterialPropIds.Add(matName + ".curve", mpNames);
                    _MaterialPropValues.Add(matName + ".curve", mpValues);
                    _MaterialPropUnits.Add(matName + ".curve", mpUnits);
                  }
                }
              }
            }
          }

          // Second pass over the part: each body that passes the type filter gets its own material
          // name and persistent id.
          if (solidbodies_ != null)
          {
            foreach (object body_ in solidbodies_)
            {
              IBody2 body = (IBody2)body_;
              // Only solid bodies when the solids filter is on and sheet bodies when the surfaces
              // filter is on are considered. Any other body type, or a filtered-out type, is
              // skipped without changing matName.
              if ((body.GetType() == (int)swBodyType_e.swSolidBody && BidirectionalHandler.m_ObjectTypeFilterSolids) ||
                  (body.GetType() == (int)swBodyType_e.swSheetBody && BidirectionalHandler.m_ObjectTypeFilterSurfaces))
                {
                mpNames = new List<string>();
                mpValues = new List<string>();
                mpUnits = new List<string>();
                // With exactly one body, the part's material is used; with several, each body's
                // own material id is read, so bodies with different materials go under different
                // keys.
                if (solidbodies_.Length == 1)
                {
                  if (part != null)
                  {
                    matName = part.MaterialIdName;
                  }
                  else
                  {
                    matName = "";
                  }
                }
                else
                {
                  matName = body.GetMaterialIdName2();
                }

                // Fallback to the part material for a body without one. "Steel" or null from the
                // part clears the name. Any other part name is then checked against the first
                // material folder, as in the edge step.
                if (matName == null || matName == "Steel" || matName == "")
                {
                  matName = part.MaterialIdName;
                  if (matName == null || matName == "Steel")
                  {
                    matName = "";
                  }
                  else
                  {
                    IFeature firstFeature = part.FirstFeature();
                    while (firstFeature != null)
                    {
                      if (firstFeature.GetTypeName() == "MaterialFolder")
                      {
                        if (firstFeature.Name == "Material <not specified>" || firstFeature.Name == "Material <nicht festgelegt>"
                          || firstFeature.Name == "Matériau <non spécifié>" || firstFeature.Name == "Materiale <non specificato>" || firstFeature.Name == "Materiál <není určen>"
                            || firstFeature.Name == "Materiał <nieokreślony>" || firstFeature.Name == "Material <não especificado>" || firstFeature.Name == "Material <sin especificar>"
                              || firstFeature.Name == "Malzeme <belirli değil>" || firstFeature.Name == "材質 <未指定>" || firstFeature.Name == "材质 <未指定>"
                                || firstFeature.Name == "材料 <指定なし>" || firstFeature.Name == "재질 <지정안함>" || firstFeature.Name == "Материал <не указан>")
                        {
                          matName = string.Empty;
                        }
                        else
                        {
                          matName = part.MaterialIdName;
                        }
                        break;
                      }
                      firstFeature = firstFeature.GetNextFeature();
                    }
                  }
                }
                // A body whose name resolves to empty is not registered at all.
                if (matName != "")
                {
                  // The persistent reference is taken from the part document, so the id is
                  // relative to the part rather than to any assembly.
                  byte[] _compBodyId = docExtension.GetPersistReference3(body);
                  string[] tmpMatName = matName.Split('|');
                  if (tmpMatName.Length > 1 && m_MaterialNameDictionary.ContainsKey(tmpMatName[1]))
                    matName = m_MaterialNameDictionary[tmpMatName[1]].MaterialFullName;
                  else if (tmpMatName.Length > 1)
                    m_MaterialNameDictionary.Add(tmpMatName[1], new Material(matName));
                  else if (tmpMatName.Length == 1 && m_MaterialNameDictionary.ContainsKey(tmpMatName[0]))
                    matName = m_MaterialNameDictionary[tmpMatName[0]].MaterialFullName;
                  else if (tmpMatName.Length == 1)
                    m_MaterialNameDictionary.Add(tmpMatName[0], new Material(matName));

                  if (sendMatProp == 1)
                  {
                    string[] DBName = (string[])SwApp.GetMaterialDatabases();
                    string[] nameDBId = matName.Split(new char[] { '|' });
                    string matId = nameDBId[nameDBId.Length - 1];
                    string dbName = nameDBId[0].ToUpper();
                    SwUtils.GetMaterialPropertiesFromDB(matId, dbName, DBName, out mpNames, out mpValues, out mpUnits);
                  }

                  // The switch repeats the type test from the filter. Only solid and sheet bodies
                  // reach it, and default covers any other value.
                  switch ((int)body.GetType())
                  {
                    case (int)swBodyType_e.swSolidBody:
                      _MaterialSelections = AddToAutoGeneratedSelectionList(matName, _compBodyId);
                      if (sendMatProp == 1)
                      {
                        if (_MaterialPropIds.ContainsKey(matName))
                        {
                          _MaterialPropIds[matName] = mpNames;
                          _MaterialPropValues[matName] = mpValues;
                          _MaterialPropUnits[matName] = mpUnits;
                        }
                        else
                        {
                          _MaterialPropIds.Add(matName, mpNames);
                          _MaterialPropValues.Add(matName, mpValues);
                          _MaterialPropUnits.Add(matName, mpUnits);
                        }
                      }
                      break;
                    case (int)swBodyType_e.swSheetBody:
                      // Sheet bodies are kept apart from solid bodies of the same material by the
                      // ".surface" suffix. The property dictionaries follow the same key, so "Alu"
                      // and "Alu.surface" each hold their own property lists.
                      _MaterialSelections = AddToAutoGeneratedSelectionList(matName + ".surface", _compBodyId);
                      if (sendMatProp == 1)
                      {
                        if (_MaterialPropIds.ContainsKey(matName + ".surface"))
                        {
                          _MaterialPropIds[matName + ".surface"] = mpNames;
                          _MaterialPropValues[matName + ".surface"] = mpValues;
                          _MaterialPropUnits[matName + ".surface"] = mpUnits;
                        }
                        else
                        {
                          _MaterialPropIds.Add(matName + ".surface", mpNames);
                          _MaterialPropValues.Add(matName + ".surface", mpValues);
                          _MaterialPropUnits.Add(matName + ".surface", mpUnits);
                        }
                      }
                      break;
                    default:
                      break;
                  }
                }
              }
            }
          }
          break;

        case (int)swDocumentTypes_e.swDocASSEMBLY:
          //matAssignment
          IModelDoc2 assModelDoc = component.GetModelDoc2();
          string assMatName = null;
          // Bodies are taken from the component, so they are component-level bodies, while
          // persistent ids are still made through the extension of the document passed in.
          object[] solid_bodies = component.GetBodies2((int)swBodyType_e.swAllBodies);
          ClearSelectionList();
          // Holds the id of the last body registered. Consecutive bodies with the same persistent
          // id are then registered only once.
          byte[] curBodyId = null;
          // These lists start empty rather than unassigned because, unlike the part branch, they
          // are shared by the edge step and every body in the loop.
          List<string> mpNamess = new List<string>();
          List<string> mpValuess = new List<string>();
          List<string> mpUnitss = new List<string>();

          // Edge handling mirrors the part branch, except that the fallback does not treat an
          // empty name as missing and reads only the component's model document.
          if (objectEdgeDictionary != null && objectEdgeDictionary.EntityDictionary.Keys.Count > 0)
          {
            if (assModelDoc != null)
            {
              assMatName = assModelDoc.MaterialIdName;
            }
            else
            {
              assMatName = "";
            }
            if (assMatName == null || assMatName == "Steel")
            {
              if (assModelDoc != null)
                assMatName = assModelDoc.MaterialIdName;
              if (assMatName == null || assMatName == "Steel")
              {
                assMatName = "";
              }
            }
            if (!string.IsNullOrEmpty(assMatName))
            {
              // Reads the component's features, not the model document's. A folder with one of the
              // fixed "not specified" labels stops the walk and leaves the name as it was, instead
              // of clearing it as the part branch does.
              IFeature firstFeature = component.FirstFeature();
              while (firstFeature != null)
              {
                if (firstFeature.GetTypeName() == "MaterialFolder")
                {
                  if (firstFeature.Name == "Material <not specified>" || firstFeature.Name == "Material <nicht festgelegt>"
                    || firstFeature.Name == "Matériau <non spécifié>" || firstFeature.Name == "Materiale <non specificato>" || firstFeature.Name == "Materiál <není určen>"
                      || firstFeature.Name == "Materiał <nieokreślony>" || firstFeature.Name == "Material <não especificado>" || firstFeature.Name == "Material <sin especificar>"
                        || firstFeature.Name == "Malzeme <belirli değil>" || firstFeature.Name == "材質 <未指定>" || firstFeature.Name == "材质 <未指定>"
                          || firstFeature.Name == "材料 <指定なし>" || firstFeature.Name == "재질 <지정안함>" || firstFeature.Name == "Материал <не указан>")
                  {
                    break;
                  }
                  else if (assModelDoc != null)
                  {
                    // When the model document's material id contains the folder's name, the full
                    // id is kept. For example, id "LibA|Alu" with folder "Alu" keeps "LibA|Alu";
                    // otherwise the bare folder name is used.
                    string sMatName = assModelDoc.MaterialIdName;
                    if (!string.IsNullOrEmpty(sMatName) && sMatName.Contains(firstFeature.Name))
                      assMatName = sMatName;
                    else
                      assMatName = firstFeature.Name;
                  }
                  else
                  {
                    assMatName = firstFeature.Name;
                  }
                  break;
                }
                firstFeature = firstFeature.GetNextFeature();
              }
            }
            // Same cache step as in the part branch: the name after the bar is the key, and an
            // earlier full name for that key replaces this one.
            if (assMatName != "")
            {
              string[] tmpMatName = assMatName.Split('|');
              if (tmpMatName.Length > 1 && m_MaterialNameDictionary.ContainsKey(tmpMatName[1]))
                assMatName = m_MaterialNameDictionary[tmpMatName[1]].MaterialFullName;
              else if (tmpMatName.Length > 1)
                m_MaterialNameDictionary.Add(tmpMatName[1], new Material(assMatName));
              else if (tmpMatName.Length == 1 && m_MaterialNameDictionary.ContainsKey(tmpMatName[0]))
                assMatName = m_MaterialNameDictionary[tmpMatName[0]].MaterialFullName;
              else if (tmpMatName.Length == 1)
                m_MaterialNameDictionary.Add(tmpMatName[0], new Material(assMatName));

              if (sendMatProp == 1)
              {
                string[] DBName = (string[])SwApp.GetMaterialDatabases();
                string[] nameDBId = assMatName.Split(new char[] { '|' });
                string matId = nameDBId[nameDBId.Length - 1];
                string dbName = nameDBId[0].ToUpper();
                SwUtils.GetMaterialPropertiesFromDB(matId, dbName, DBName, out mpNamess, out mpValuess, out mpUnitss);
              }

              // The edge keys are added here once, and again inside the body loop below for each
              // registered body, so edges appear under ".curve" even when no body passes the
              // filter.
              foreach (byte[] key in objectEdgeDictionary.EntityDictionary.Keys)
              {
                _MaterialSelections = AddToAutoGeneratedSelectionList(assMatName + ".curve", key);
                if (sendMatProp == 1)
                {
                  if (_MaterialPropIds.ContainsKey(assMatName + ".curve"))
                  {
                    _MaterialPropIds[assMatName + ".curve"] = mpNamess;
                    _MaterialPropValues[assMatName + ".curve"] = mpValuess;
                    _MaterialPropUnits[assMatName + ".curve"] = mpUnitss;
                  }
                  else
                  {
                    _MaterialPropIds.Add(assMatName + ".curve", mpNamess);
                    _MaterialPropValues.Add(assMatName + ".curve", mpValuess);
                    _MaterialPropUnits.Add(assMatName + ".curve", mpUnitss);
                  }
                }
              }
            }
          }

          if (solid_bodies != null)
          {
            foreach (object body_ in solid_bodies)
            {
              IBody2 body = (IBody2)body_;
              if ((body.GetType() == (int)swBodyType_e.swSolidBody && BidirectionalHandler.m_ObjectTypeFilterSolids) ||
                    (body.GetType() == (int)swBodyType_e.swSheetBody && BidirectionalHandler.m_ObjectTypeFilterSurfaces))
              {
                // assMatName carries over from the edge step and from earlier bodies. The folder
                // walk and the document fallback only run while it is still null or "Steel", so
                // after the first body resolves a name, later bodies reuse it.
                if (assMatName == null || assMatName == "Steel")
                {
                  IFeature firstFeature = component.FirstFeature();
                  while (firstFeature != null)
                  {
                    if (firstFeature.GetTypeName() == "MaterialFolder")
                    {
                      if (firstFeature.Name == "Material <not specified>" || firstFeature.Name == "Material <nicht festgelegt>"
                        || firstFeature.Name == "Matériau <non spécifié>" || firstFeature.Name == "Materiale <non specificato>" || firstFeature.Name == "Materiál <není určen>"
                          || firstFeature.Name == "Materiał <nieokreślony>" || firstFeature.Name == "Material <não especificado>" || firstFeature.Name == "Material <sin especificar>"
                            || firstFeature.Name == "Malzeme <belirli değil>" || firstFeature.Name == "材質 <未指定>" || firstFeature.Name == "材质 <未指定>"
                              || firstFeature.Name == "材料 <指定なし>" || firstFeature.Name == "재질 <지정안함>" || firstFeature.Name == "Материал <не указан>")
                      {
                        break;
                      }
                      else if (assModelDoc != null)
                      {
                        string sMatName = assModelDoc.MaterialIdName;
                        if (!string.IsNullOrEmpty(sMatName) && sMatName.Contains(firstFeature.Name))
                          assMatName = sMatName;
                        else
                          assMatName = firstFeature.Name;
                      }
                      else
                      {
                        assMatName = firstFeature.Name;
                      }
                      break;
                    }
                    firstFeature = firstFeature.GetNextFeature();
                  }
                }

                // After the folder walk, a still-missing or "Steel" name falls back to the model
                // document, and clears to empty if that gives null or "Steel" too.
                if (assMatName == null || assMatName == "Steel")
                {
                  if (assModelDoc != null)
                    assMatName = assModelDoc.MaterialIdName;
                  if (assMatName == null || assMatName == "Steel")
                  {
                    assMatName = "";
                  }
                }
                if (assMatName != "")
                {
                  // The body id comes from the outer document's extension, so a component body
                  // maps to a reference in that document's context.
                  byte[] mgCompBodyId = docExtension.GetPersistReference3(body);
                  string[] tmpMatName = assMatName.Split('|');
                  if (tmpMatName.Length > 1 && m_MaterialNameDictionary.ContainsKey(tmpMatName[1]))
                    assMatName = m_MaterialNameDictionary[tmpMatName[1]].MaterialFullName;
                  else if (tmpMatName.Length > 1)
                    m_MaterialNameDictionary.Add(tmpMatName[1], new Material(assMatName));
                  else if (tmpMatName.Length == 1 && m_MaterialNameDictionary.ContainsKey(tmpMatName[0]))
                    assMatName = m_MaterialNameDictionary[tmpMatName[0]].MaterialFullName;
                  else if (tmpMatName.Length == 1)
                    m_MaterialNameDictionary.Add(tmpMatName[0], new Material(assMatName));

                  if (sendMatProp == 1)
                  {
                    string[] DBName = (string[])SwApp.GetMaterialDatabases();
                    string[] nameDBId = assMatName.Split(new char[] { '|' });
                    string matId = nameDBId[nameDBId.Length - 1];
                    string dbName = nameDBId[0].ToUpper();
                    SwUtils.GetMaterialPropertiesFromDB(matId, dbName, DBName, out mpNamess, out mpValuess, out mpUnitss);
                  }

                  // Repeats the edge registration for every body that gets this far. The ".curve"
                  // key ends up holding the same edge ids added again, in whatever form
                  // AddToAutoGeneratedSelectionList keeps them.
                  if (objectEdgeDictionary != null)
                  {
                    foreach (byte[] key in objectEdgeDictionary.EntityDictionary.Keys)
                    {
                      _MaterialSelections = AddToAutoGeneratedSelectionList(assMatName + ".curve", key);
                      if (sendMatProp == 1)
                      {
                        if (_MaterialPropIds.ContainsKey(assMatName + ".curve"))
                        {
                          _MaterialPropIds[assMatName + ".curve"] = mpNamess;
                          _MaterialPropValues[assMatName + ".curve"] = mpValuess;
                          _MaterialPropUnits[assMatName + ".curve"] = mpUnitss;
                        }
                        else
                        {
                          _MaterialPropIds.Add(assMatName + ".curve", mpNamess);
                          _MaterialPropValues.Add(assMatName + ".curve", mpValuess);
                          _MaterialPropUnits.Add(assMatName + ".curve", mpUnitss);
                        }
                      }
                    }
                  }
                  // The first body is always registered and becomes curBodyId. A later body is
                  // registered only when its id bytes differ from the one just registered, so only
                  // identical ids in a row are skipped; a repeat after a different id is added
                  // again.
                  if (curBodyId == null)
                  {
                    switch ((int)body.GetType())
                    {
                      case (int)swBodyType_e.swSolidBody:
                        _MaterialSelections = AddToAutoGeneratedSelectionList(assMatName, mgCompBodyId);
                        if (sendMatProp == 1)
                        {
                          if (_MaterialPropIds.ContainsKey(assMatName))
                          {
                            _MaterialPropIds[assMatName] = mpNamess;
                            _MaterialPropValues[assMatName] = mpValuess;
                            _MaterialPropUnits[assMatName] = mpUnitss;
                          }
                          else
                          {
                            _MaterialPropIds.Add(assMatName, mpNamess);
                            _MaterialPropValues.Add(assMatName, mpValuess);
                            _MaterialPropUnits.Add(assMatName, mpUnitss);
                          }
                        }
                        break;
                      case (int)swBodyType_e.swSheetBody:
                        _MaterialSelections = AddToAutoGeneratedSelectionList(assMatName + ".surface", mgCompBodyId);
                        if (sendMatProp == 1)
                        {
                          if (_MaterialPropIds.ContainsKey(assMatName + ".surface"))
                          {
                            _MaterialPropIds[assMatName + ".surface"] = mpNamess;
                            _MaterialPropValues[assMatName + ".surface"] = mpValuess;
                            _MaterialPropUnits[assMatName + ".surface"] = mpUnitss;
                          }
                          else
                          {
                            _MaterialPropIds.Add(assMatName + ".surface", mpNamess);
                            _MaterialPropValues.Add(assMatName + ".surface", mpValuess);
                            _MaterialPropUnits.Add(assMatName + ".surface", mpUnitss);
                          }
                        }
                        break;
                    }
                    // Tracking only the last registered id keeps the check to one byte comparison
                    // per body, at the cost of catching only back-to-back repeats.
                    curBodyId = mgCompBodyId;
                  }
                  else if (!SwUtils.ByteArrayCompare(mgCompBodyId, curBodyId))
                  {
                    switch ((int)body.GetType())
                    {
                      case (int)swBodyType_e.swSolidBody:
                        _MaterialSelections = AddToAutoGeneratedSelectionList(assMatName, mgCompBodyId);
                        if (sendMatProp == 1)
                        {
                          if (_MaterialPropIds.ContainsKey(assMatName))
                          {
                            _MaterialPropIds[assMatName] = mpNamess;
                            _MaterialPropValues[assMatName] = mpValuess;
                            _MaterialPropUnits[assMatName] = mpUnitss;
                          }
                          else
                          {
                            _MaterialPropIds.Add(assMatName, mpNamess);
                            _MaterialPropValues.Add(assMatName, mpValuess);
                            _MaterialPropUnits.Add(assMatName, mpUnitss);
                          }
                        }
                        break;
                      case (int)swBodyType_e.swSheetBody:
                        _MaterialSelections = AddToAutoGeneratedSelectionList(assMatName + ".surface", mgCompBodyId);
                        if (sendMatProp == 1)
                        {
                          if (_MaterialPropIds.ContainsKey(assMatName + ".surface"))
                          {
                            _MaterialPropIds[assMatName + ".surface"] = mpNamess;
                            _MaterialPropValues[assMatName + ".surface"] = mpValuess;
                            _MaterialPropUnits[assMatName + ".surface"] = mpUnitss;
                          }
                          else
                          {
                            _MaterialPropIds.Add(assMatName + ".surface", mpNamess);
                            _MaterialPropValues.Add(assMatName + ".surface", mpValuess);
                            _MaterialPropUnits.Add(assMatName + ".surface", mpUnitss);
                          }
                        }
                        break;
                    }
                    curBodyId = mgCompBodyId;
                  }
                }
              }
            }
          }
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// clears m_MaterialNameDictionary
    /// </summary>
    public void ClearMaterialNameDictionary()
    {
      // The cache persists across GenerateMaterialSelections calls, so without clearing it a name
      // first seen in one document keeps rewriting matching names in later ones.
      m_MaterialNameDictionary.Clear();
    }

    /// <summary>
    /// Output in multiline string format for the saved selections
    /// </summary>
    public string stringOutputFormatter(AssocBodyMap assocBody)
    {
      // Builds one line in the form type, "$", label, newline. For a label type of Face and a
      // label of 12 the result is "Face$12" followed by the platform newline.
      StringBuilder returntext = new StringBuilder();
      returntext.Append(assocBody.BodyMinLabelType);
      returntext.Append("$");
      returntext.Append(assocBody.BodyMinLabel.ToString());
      returntext.Append(Environment.NewLine);

      return returntext.ToString();
    }

    /// <summary>
    /// Use this method to load a selection transfer list
    /// </summary>
    /// <param name="docName">The path for the document from which to load the selections</param>
    public List<CADSelectionHandler.SelectionsHandler> LoadSelectionTransferList(string docName)
    {
      // Goes to the wrapped handler, not to the lists this instance inherits.
      return cadSelHand.RetrieveTransferSelectionList(docName);
    }

    /// <summary>
    /// Returns the names in the selection list of the document.
    /// </summary>
    public List<string> GetSelectionListForSelectionsGUI(string cadFileName)
    {
      // Reads this instance's own inherited list, unlike GetSelectionsFromDictionary, which asks
      // the wrapped handler.
      return GetSelectionsList(cadFileName);
    }

    /// <summary>
    /// Returns the names in the transfer selection list of the document.
    /// </summary>
    public List<string> GetSelectionTransferListForSelectionsGUI(string cadFileName)
    {
      // Also reads this instance's own inherited transfer list;
      // ChangeCachedSelectionDictionaryDocumentKey relies on it for the old document name.
      return GetTransferSelectionsList(cadFileName);
    }

    public List<string> GetSelectionsFromDictionary(string CadPathFileName)
    {
      // Same kind of lookup as GetSelectionListForSelectionsGUI but against the wrapped handler's
      // lists.
      return cadSelHand.GetSelectionsList(CadPathFileName);
    }

    public void RemoveSelectionsFromSelectionList(string docName, string selectionName)
    {
      // Acts on this instance's own selection list; the wrapped handler's copy is left untouched.
      RemoveSelectionEntries(docName, selectionName);
    }

    public void ClearSelectionsTransferList(string docName)
    {
      // Clears the wrapped handler's transfer list only; the in-memory active transfer list is
      // changed by the Delete methods instead.
      cadSelHand.ClearSelectionsTransferList(docName);
    }

    /// <summary>
    /// Works in three phases. It saves the list through the wrapped handler, then copies the active
    /// document's current entries with their linked and migrated data, and finally rebuilds the
    /// active transfer list from selectionTranferList. Rebuilt entities that match an old one by
    /// object take over its linked selections and migrated ids.
    /// </summary>
    public void SaveSelectionTransferList(string docName, List<CADSelectionHandler.SelectionsHandler> selectionTranferList)
    {
      // Saving comes first, so the persisted data is written even if the rebuild below throws.
      cadSelHand.SaveTransferSelectionList(docName, selectionTranferList);
      int solid_errorStatus_ = 0;
      IModelDoc2 activeSolidWorksDoc = SwApp.ActiveDoc as IModelDoc2;
      ComponentBodyHandler componentBodyHandler = null;
      // The component-to-body helper exists only for assemblies. In a part it stays null, and the
      // part path below never uses it.
      if (activeSolidWorksDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
        componentBodyHandler = new ComponentBodyHandler((activeSolidWorksDoc as AssemblyDoc).GetComponents(false) as object[]);
      Dictionary<string, Dictionary<string, List<SelectionEntity>>> pickedSelectionsList = new Dictionary<string, Dictionary<string, List<SelectionEntity>>>();
      Dictionary<string, List<SelectionEntity>> tempMappedEntitiesDictionary = new Dictionary<string, List<SelectionEntity>>();
      Dictionary<string, List<SelectionEntity>> migratedOrMergedDictionary = new Dictionary<string, List<SelectionEntity>>();
      List<string> pickedSelectionCurrentSelectionName = new List<string>();
      // The snapshot is taken only for assemblies with an active transfer list, so in a part the
      // two lookup maps below stay empty.
      if (activeSolidWorksDoc as AssemblyDoc != null && GetActiveTransferList != null)
      {
        foreach (string modelPath in GetActiveTransferList.Keys)
        {
          //Entries in multi-level tree will have the activeModelDoc as the only Key.
          if (modelPath != activeSolidWorksDoc.GetTitle())
            continue;
          foreach (string persistRef in GetActiveTransferList[modelPath].Keys)
          {
            foreach (SelectionEntity selEnt in GetActiveTransferList[modelPath][persistRef])
            {
              // Every picked entity is grouped under the active title, so pickedSelectionsList has
              // at most one outer key and its inner keys are the component names from the active
              // transfer list.
              if (!pickedSelectionsList.ContainsKey(activeSolidWorksDoc.GetTitle()))
              {
                Dictionary<string, List<SelectionEntity>> selectionEntities = new Dictionary<string, List<SelectionEntity>>();
                selectionEntities.Add(persistRef, new List<SelectionEntity>() { selEnt });
                pickedSelectionsList.Add(activeSolidWorksDoc.GetTitle(), selectionEntities);
              }
              else
                if (!pickedSelectionsList[activeSolidWorksDoc.GetTitle()].ContainsKey(persistRef))
                pickedSelectionsList[activeSolidWorksDoc.GetTitle()].Add(persistRef, new List<SelectionEntity>() { selEnt });
              else
                pickedSelectionsList[activeSolidWorksDoc.GetTitle()][persistRef].Add(selEnt);

              // The names collected here decide which rebuilt entities may inherit migrated ids
              // and links: only those whose selection name was already present before the save.
              if (!pickedSelectionCurrentSelectionName.Contains(selEnt.ParentSelectionName))
                pickedSelectionCurrentSelectionName.Add(selEnt.ParentSelectionName);
            }
          }
        }

        // The active title can be absent here only when nothing was picked, and the first test
        // covers that case before the indexer runs.
        if (pickedSelectionsList.Keys.Count > 0 && pickedSelectionsList[activeSolidWorksDoc.GetTitle()].Keys.Count > 0)
        {
          foreach (string persistRef in pickedSelectionsList[activeSolidWorksDoc.GetTitle()].Keys)
          {
            foreach (SelectionEntity selEnt in pickedSelectionsList[activeSolidWorksDoc.GetTitle()][persistRef])
            {
              // Two lookups keyed by component name are built: entities that carry linked
              // selections, and entities flagged as migrated or merged. An entity with both goes
              // into both.
              if (selEnt.GetLinkedSelections != null && selEnt.GetLinkedSelections.Count > 0)
              {
                if (!tempMappedEntitiesDictionary.ContainsKey(persistRef))
                  tempMappedEntitiesDictionary.Add(persistRef, new List<SelectionEntity>() { selEnt });
                else
                  tempMappedEntitiesDictionary[persistRef].Add(selEnt);
              }
              if (selEnt.IsMigratedOrMerged)
              {
                if (!migratedOrMergedDictionary.ContainsKey(persistRef))
                  migratedOrMergedDictionary.Add(persistRef, new List<SelectionEntity>() { selEnt });
                else
                  migratedOrMergedDictionary[persistRef].Add(selEnt);
              }
            }
          }
        }
      }
      // The old entries are dropped only after the snapshot above, because the rebuild below needs
      // them and they would otherwise mix with the new ones.
      DeleteSelectionsFromActiveTransferList(activeSolidWorksDoc.GetTitle());
      foreach (SelectionsHandler selectionsHandler in selectionTranferList)
      {
        foreach (string selectionName in selectionsHandler._BodyIdSelectionList.Keys)
        {
          // Also clears any remaining entries of this selection name under docName, which matters
          // when docName differs from the active title just cleared.
          DeleteSelectionFromActiveTransferList(docName, selectionName);
          foreach (BodyIDSelectionHandler bodyHandler in selectionsHandler._BodyIdSelectionList[selectionName])
          {
            foreach (byte[] bodyId in bodyHandler.EntityIdSelectionDictionary.Keys)
            {
              foreach (byte[] entityId in bodyHandler.EntityIdSelectionDictionary[bodyId])
              {
                // Each stored entity id becomes a new entity with its body id and selection name;
                // the rest of its fields are filled from the resolved objects below.
                SelectionEntity selEntity = new SelectionEntity(entityId) { ParentBodyId = bodyId, ParentSelectionName = selectionName };
                // Both ids are resolved in the active document. The error status is overwritten by
                // each call and not checked; a failed lookup shows up as a null object.
                object entityObject = activeSolidWorksDoc.Extension.GetObjectByPersistReference3(entityId, out solid_errorStatus_);
                object bodyIdObject = activeSolidWorksDoc.Extension.GetObjectByPersistReference3(bodyId, out solid_errorStatus_);
                // When the body id does not resolve at the top level but the entity does, the body
                // is reached through the entity. The entity's component is found, the body id is
                // resolved in that component's own model, and the result is mapped back to a body
                // at the current level.
                if (bodyIdObject == null && entityObject is IEntity && componentBodyHandler != null)
                {
                  IBody2 bodyObject = EntityUtils.GetBodyFromIEntity(entityObject as IEntity) as IBody2;
                  IComponent2 parentComponent = componentBodyHandler.GetComponentFromBody(bodyObject);
                  bodyIdObject = componentBodyHandler.GetCurrentLevelBodyFromOriginBody(parentComponent.GetModelDoc2().Extension.GetObjectByPersistReference3(bodyId, out solid_errorStatus_) as IBody2, parentComponent);
                }
                // Entities that do not resolve are dropped, so saved ids that no longer exist in
                // the model are not carried into the active transfer list.
                if (entityObject != null)
                {
                  selEntity.SelectionEntityObjectCurrentLevel = entityObject;
                  selEntity.SelectionEntityType = EntityTypeHandler.GetEntityType(entityObject);
                  // In a part every entity is stored under the active title. The body-, component-
                  // and entity-based branches below apply only to assemblies.
                  if (activeSolidWorksDoc.GetType() == (int)swDocumentTypes_e.swDocPART)
                  {
                    AddSelectionToActiveTransferList(docName, activeSolidWorksDoc.GetTitle(), selEntity);
                  }
                  else if (bodyIdObject is IBody2)//condition to handle top Level selections.
                  {
                    // The component that owns the body gives the inner key. If that component had
                    // linked entities and this selection name existed before, the links of the
                    // first old entity with the same object are copied over. The match compares
                    // object references.
                    if (tempMappedEntitiesDictionary.ContainsKey((componentBodyHandler.GetComponentFromBody(bodyIdObject as IBody2) as Component2).Name2))
                    {
                      if (pickedSelectionCurrentSelectionName.Contains(selEntity.ParentSelectionName))
                      {
                        foreach (SelectionEntity tempMappedEntity in tempMappedEntitiesDictionary[(componentBodyHandler.GetComponentFromBody(bodyIdObject as IBody2) as Component2).Name2])
                        {
                          if (selEntity.SelectionEntityObjectCurrentLevel == tempMappedEntity.SelectionEntityObjectCurrentLevel)
                          {
                            foreach (SelectionEntity linkedEntity in tempMappedEntity.GetLinkedSelections)
                            {
                              selEntity.AddLinkedSelection(linkedEntity);
                            }
                            break;
                          }
                        }
                      }
                    }
                    // A match in the migrated map keeps the entity tied to its origin. For a
                    // selection name that existed before, the old entity's ids, origin and loaded
                    // name are copied. Otherwise new persistent ids are computed at the active
                    // level and the loaded name is looked up only if the map has it.
                    if (migratedOrMergedDictionary.ContainsKey((componentBodyHandler.GetComponentFromBody(bodyIdObject as IBody2) as Component2).Name2))
                    {
                      foreach (SelectionEntity tempMigratedEntity in migratedOrMergedDictionary[(componentBodyHandler.GetComponentFromBody(bodyIdObject as IBody2) as Component2).Name2])
                      {
                        if (selEntity.SelectionEntityObjectCurrentLevel == tempMigratedEntity.SelectionEntityObjectCurrentLevel)
                        {
                          if (pickedSelectionCurrentSelectionName.Contains(selEntity.ParentSelectionName))
                          {
                            selEntity.IsLoadedFromComponent = true;
                            selEntity.IsMigratedOrMerged = true;
                            selEntity.EntityId = tempMigratedEntity.EntityId;
                            selEntity.ParentBodyId = tempMigratedEntity.ParentBodyId;
                            selEntity.SelectionEntityOrigin = tempMigratedEntity.SelectionEntityOrigin;
                            selEntity.LoadedSelectionName = _NewAndLoadedSelectionName[activeSolidWorksDoc.GetTitle()][tempMigratedEntity.ParentSelectionName];
                            break;
                          }
                          selEntity.IsLoadedFromComponent = true;
                          selEntity.IsMigratedOrMerged = true;
                          selEntity.EntityId = activeSolidWorksDoc.Extension.GetPersistReference3(tempMigratedEntity.SelectionEntityObjectCurrentLevel);
                          selEntity.ParentBodyId = activeSolidWorksDoc.Extension.GetPersistReference3(bodyIdObject);
                          if (_NewAndLoadedSelectionName[activeSolidWorksDoc.GetTitle()].ContainsKey(tempMigratedEntity.ParentSelectionName))
                          {
                            selEntity.LoadedSelectionName = _NewAndLoadedSelectionName[activeSolidWorksDoc.GetTitle()][tempMigratedEntity.ParentSelectionName];
                          }
                          break;
                        }
                      }
                    }
                    // Stored under the owning component's name, which is the key the next save
                    // looks up in tempMappedEntitiesDictionary and migratedOrMergedDictionary.
                    AddSelectionToActiveTransferList(docName, (componentBodyHandler.GetComponentFromBody(bodyIdObject as IBody2) as Component2).Name2, selEntity);
                  }
                  else if (bodyIdObject is IComponent2)
                  {
                    // A body id that resolves to a component is used directly as the owner. Links
                    // and migrated data are carried over the same way as for bodies, keyed by that
                    // component's name.
                    if (tempMappedEntitiesDictionary.ContainsKey((bodyIdObject as Component2).Name2))
                    {
                      if (pickedSelectionCurrentSelectionName.Contains(selEntity.ParentSelectionName))
                      {
                        foreach (SelectionEntity tempMappedEntity in tempMappedEntitiesDictionary[(bodyIdObject as Component2).Name2])
                        {
                          if (selEntity.SelectionEntityObjectCurrentLevel == tempMappedEntity.SelectionEntityObjectCurrentLevel)
                          {
                            foreach (SelectionEntity linkedEntity in tempMappedEntity.GetLinkedSelections)
                            {
                              selEntity.AddLinkedSelection(linkedEntity);
                            }
                            break;
                          }
                        }
                      }
                    }
                    // Here the migrated branch runs only for selection names that existed before,
                    // so the inner path that computes new persistent ids is reached only when that
                    // same check is false, which cannot happen inside this guard.
                    if (migratedOrMergedDictionary.ContainsKey((bodyIdObject as Component2).Name2))
                    {
                      if (pickedSelectionCurrentSelectionName.Contains(selEntity.ParentSelectionName))
                      {
                        foreach (SelectionEntity tempMigratedEntity in migratedOrMergedDictionary[(bodyIdObject as Component2).Name2])
                        {
                          if (selEntity.SelectionEntityObjectCurrentLevel == tempMigratedEntity.SelectionEntityObjectCurrentLevel)
                          {
                            if (pickedSelectionCurrentSelectionName.Contains(selEntity.ParentSelectionName))
                            {
                              selEntity.IsLoadedFromComponent = true;
                              selEntity.IsMigratedOrMerged = true;
                              selEntity.EntityId = tempMigratedEntity.EntityId;
                              selEntity.ParentBodyId = tempMigratedEntity.ParentBodyId;
                              selEntity.SelectionEntityOrigin = tempMigratedEntity.SelectionEntityOrigin;
                              selEntity.LoadedSelectionName = _NewAndLoadedSelectionName[activeSolidWorksDoc.GetTitle()][tempMigratedEntity.ParentSelectionName];
                              break;
                            }
                            selEntity.EntityId = activeSolidWorksDoc.Extension.GetPersistReference3(tempMigratedEntity.SelectionEntityObjectCurrentLevel);
                            selEntity.ParentBodyId = activeSolidWorksDoc.Extension.GetPersistReference3(bodyIdObject);
                            selEntity.LoadedSelectionName = _NewAndLoadedSelectionName[activeSolidWorksDoc.GetTitle()][tempMigratedEntity.ParentSelectionName];
                            break;
                          }
                        }
                      }
                    }
                    AddSelectionToActiveTransferList(docName, (bodyIdObject as Component2).Name2, selEntity);
                  }
                  else if (bodyIdObject is IEntity)
                  {
                    // For an entity body id, the owner is the entity's component. Without a
                    // component, a feature's faces are searched for the selected object to find
                    // the component; anything else falls back to the active document title.
                    Component2 component = (bodyIdObject as IEntity).IGetComponent2();
                    string parentModelName = string.Empty;
                    if (component == null)
                    {
                      if (bodyIdObject is IFeature)//cached face selections: the faces of the feature are searched for the selected entity.
                      {
                        object[] faceInFeature = (bodyIdObject as IFeature).GetFaces();
                        if (faceInFeature != null && faceInFeature.Length > 0)
                        {
                          foreach (IFace2 feature2 in faceInFeature)
                          {
                            // Every face is checked and the last match wins. If no face matches,
                            // parentModelName stays empty and the entity is stored under an empty
                            // key.
                            if (feature2 == selEntity.SelectionEntityObjectCurrentLevel)
                              parentModelName = componentBodyHandler.GetComponentFromBody(feature2.GetBody() as IBody2).Name2;
                          }
                        }
                        else
                          parentModelName = activeSolidWorksDoc.GetTitle();
                      }
                      else
                        parentModelName = activeSolidWorksDoc.GetTitle();
                    }
                    else
                    {
                      parentModelName = (bodyIdObject as IEntity).IGetComponent2().Name2;
                    }
                    // Links are copied only for selection names that existed before the save, as
                    // in the other branches, from the first old entity whose object reference
                    // matches.
                    if (tempMappedEntitiesDictionary.ContainsKey(parentModelName) && pickedSelectionCurrentSelectionName.Contains(selEntity.ParentSelectionName))
                    {
                      foreach (SelectionEntity tempMappedEntity in tempMappedEntitiesDictionary[parentModelName])
                      {
                        if (selEntity.SelectionEntityObjectCurrentLevel == tempMappedEntity.SelectionEntityObjectCurrentLevel)
                        {
                          foreach (SelectionEntity linkedEntity in tempMappedEntity.GetLinkedSelections)
                          {
                            selEntity.AddLinkedSelection(linkedEntity);
                          }
                          break;
                        }
                      }
                    }
                    if (migratedOrMergedDictionary.ContainsKey(parentModelName) && pickedSelectionCurrentSelectionName.Contains(selEntity.ParentSelectionName))
                    {
                      foreach (SelectionEntity tempMigratedEntity in migratedOrMergedDictionary[parentModelName])
                      {
                        if (selEntity.SelectionEntityObjectCurrentLevel == tempMigratedEntity.SelectionEntityObjectCurrentLevel)
                        {
                          if (pickedSelectionCurrentSelectionName.Contains(selEntity.ParentSelectionName))
                          {
                            selEntity.IsLoadedFromComponent = true;
                            selEntity.IsMigratedOrMerged = true;
                            selEntity.EntityId = tempMigratedEntity.EntityId;
                            selEntity.ParentBodyId = tempMigratedEntity.ParentBodyId;
                            selEntity.SelectionEntityOrigin = tempMigratedEntity.SelectionEntityOrigin;
                            selEntity.LoadedSelectionName = _NewAndLoadedSelectionName[activeSolidWorksDoc.GetTitle()][tempMigratedEntity.ParentSelectionName];
                            break;
                          }
                          selEntity.EntityId = activeSolidWorksDoc.Extension.GetPersistReference3(tempMigratedEntity.SelectionEntityObjectCurrentLevel);
                          selEntity.ParentBodyId = activeSolidWorksDoc.Extension.GetPersistReference3(bodyIdObject);
                          selEntity.LoadedSelectionName = _NewAndLoadedSelectionName[activeSolidWorksDoc.GetTitle()][tempMigratedEntity.ParentSelectionName];
                          break;
                        }
                      }
                    }
                    // Stored under the component name found above, or under the active title when
                    // no component could be found.
                    AddSelectionToActiveTransferList(docName, parentModelName, selEntity);
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// First moves the active document's entries from the old name to the new one. Then, for each
    /// loaded assembly whose model list contains the active document, it renames the name map, the
    /// assembly's selection and transfer lists, and the ParentSelectionName of matching active
    /// transfer entities.
    /// </summary>
    public void RenameSelection(string cadFileName, string oldSelectionName, string newSelectionName)
    {
      string orgSelectionName = oldSelectionName;
      string selectionName = newSelectionName;
      string activeDocLongFileName = (SwApp.ActiveDoc as IModelDoc2).GetTitle();
      // Entries are read under the active document's title but written under cadFileName, so the
      // rename also moves them between keys when the two differ.
      List<byte[]> bodyIdForNewSelectionEntityFromSelectionList = GetBodyIdList(activeDocLongFileName, orgSelectionName);
      if (bodyIdForNewSelectionEntityFromSelectionList != null)
      {
        foreach (byte[] selBodyData in bodyIdForNewSelectionEntityFromSelectionList)
        {
          List<byte[]> entityIdSelListForNewBodyId = GetEntityIdList(activeDocLongFileName, orgSelectionName, selBodyData);
          foreach (byte[] selEntityData in entityIdSelListForNewBodyId)
          {
            AddToSelectionList(cadFileName, selectionName, selBodyData, selEntityData);
          }
        }
        // The old name is removed only after all entries have been copied to the new name, so
        // nothing is lost between the two steps.
        RemoveSelectionNameFromSelectionList(activeDocLongFileName, orgSelectionName);
        // Each assembly key in the loaded-model map is handled in turn. For each, the open
        // documents are searched for the assembly with that title to build a map from component
        // name to the title of its model.
        foreach (string modelPath in _LoadedModelDocs.Keys)
        {
          //Entries in multi-level tree will have the activeModelDoc as the only Key.
          object[] allLoadedModelDocs = SwApp.GetDocuments() as object[];
          Dictionary<string, string> assemblyModelPath = new Dictionary<string, string>();
          foreach (IModelDoc2 allLoadedModelDoc in allLoadedModelDocs)
          {
            if (allLoadedModelDoc.GetTitle() != modelPath || allLoadedModelDoc.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
              continue;
            foreach (IComponent2 comp in (allLoadedModelDoc as AssemblyDoc).GetComponents(false) as object[])
            {
              // Suppressed components are left out, so entities under a suppressed component keep
              // the old selection name.
              if (comp.IsSuppressed())
                continue;
              assemblyModelPath.Add(comp.Name2, comp.GetModelDoc2().GetTitle());
            }
          }
          foreach (IModelDoc2 modelPath_ in _LoadedModelDocs[modelPath])
          {
            // Only the entry for the active document is processed, and the break at the end stops
            // after it, so at most one document per assembly is renamed.
            if (modelPath_.GetTitle() == activeDocLongFileName)
            {
              // The loaded name carried by the old key moves to the new key, so later saves still
              // find the original loaded name after a rename.
              if (_NewAndLoadedSelectionName.ContainsKey(modelPath) && _NewAndLoadedSelectionName[modelPath].ContainsKey(orgSelectionName))
              {
                _NewAndLoadedSelectionName[modelPath].Add(selectionName, _NewAndLoadedSelectionName[modelPath][orgSelectionName]);
                _NewAndLoadedSelectionName[modelPath].Remove(orgSelectionName);
              }
              bodyIdForNewSelectionEntityFromSelectionList = GetBodyIdList(modelPath, orgSelectionName);
              List<byte[]> bodyIdForNewSelectionEntityFromTransferSelectionList = GetBodyIdTransferList(modelPath, orgSelectionName);
              // Returns from the whole method, not just this assembly, so any assemblies after the
              // first one without the old name in either list are not processed.
              if (bodyIdForNewSelectionEntityFromSelectionList == null && bodyIdForNewSelectionEntityFromTransferSelectionList == null)
                return;
              if (bodyIdForNewSelectionEntityFromSelectionList != null)
              {
                foreach (byte[] sels in bodyIdForNewSelectionEntityFromSelectionList)
                {
                  List<byte[]> entityIdSelListForNewBodyId = GetEntityIdList(modelPath, orgSelectionName, sels);
                  if (entityIdSelListForNewBodyId != null)
                  {
                    foreach (byte[] modifyEnts in entityIdSelListForNewBodyId)
                    {
                      AddToSelectionList(modelPath, selectionName, sels, modifyEnts);
                    }
                  }
                }
                RemoveSelectionNameFromSelectionList(modelPath, orgSelectionName);
              }
              if (bodyIdForNewSelectionEntityFromTransferSelectionList != null)
              {
                foreach (byte[] selTs in bodyIdForNewSelectionEntityFromTransferSelectionList)
                {
                  List<byte[]> entityIdTransList = GetEntityIdTransferList(modelPath, orgSelectionName, selTs);
                  if (entityIdTransList != null)
                  {
                    foreach (byte[] tranEnt in entityIdTransList)
                    {
                      AddToTransferSelectionList(modelPath, selectionName, selTs, tranEnt);
                    }
                  }
                }
                RemoveSelectionNameFromTransferSelectionList(modelPath, orgSelectionName);
              }
              SelectionUtils persistReferenceProvider = new SelectionUtils(this, SwApp.ActiveDoc as IModelDoc2);
              // Without an active transfer entry for this assembly only the stored lists are
              // renamed, and the break moves on to the next assembly.
              if (!m_ActiveTransferList.ContainsKey(modelPath))
                break;
              foreach (string persistRefs in m_ActiveTransferList[modelPath].Keys)
              {
                if (m_ActiveTransferList[modelPath][persistRefs].Count == 0)
                  continue;
                foreach (SelectionEntity currentSelection in m_ActiveTransferList[modelPath][persistRefs])
                {
                  if (currentSelection.ParentSelectionName == orgSelectionName)
                  {
                    // An entity is renamed only when its component key maps to a model whose title
                    // equals the active document. Entities of the same name under other components
                    // keep the old name.
                    if (assemblyModelPath.ContainsKey(persistRefs) && assemblyModelPath[persistRefs] == modelPath_.GetTitle())
                    {
                      currentSelection.ParentSelectionName = selectionName;
                    }
                  }
                }
              }
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Just to remap the selections when the document key is changed.
    /// </summary>
    public void ChangeCachedSelectionDictionaryDocumentKey()
    {
      // Uses the static old and new document names. Entries in the old name's transfer list go
      // into the new name's selection list, and the old transfer list is cleared.
      List<string> transferNames = GetSelectionTransferListForSelectionsGUI(_OldActiveDocName);
      if (transferNames == null)
        return;
      foreach (string subComponent in transferNames)
      {
        List<byte[]> bodyIds = GetBodyIdTransferList(_OldActiveDocName, subComponent);
        foreach (byte[] bodyId in bodyIds)
        {
          List<byte[]> entityIds = GetEntityIdTransferList(_OldActiveDocName, subComponent, bodyId);
          foreach (byte[] entityId in entityIds)
          {
            AddToSelectionList(_NewActiveDocName, subComponent, bodyId, entityId);
          }
        }
      }
      // The clear goes through the wrapped handler, while the read above used this instance's own
      // list.
      ClearSelectionsTransferList(_OldActiveDocName);
      // Every selection now under the new name, including those copied in above, is also added to
      // the new name's transfer list, so both lists hold the same entries afterwards.
      List<string> names = GetSelectionsList(_NewActiveDocName);
      foreach (string subComponent in names)
      {
        List<byte[]> bodyIds = GetBodyIdList(_NewActiveDocName, subComponent);
        foreach (byte[] bodyId in bodyIds)
        {
          List<byte[]> entityIds = GetEntityIdList(_NewActiveDocName, subComponent, bodyId);
          foreach (byte[] entityId in entityIds)
          {
            AddToTransferSelectionList(_NewActiveDocName, subComponent, bodyId, entityId);
          }
        }
      }
    }

    #region ReflectionInteroperatingFunctions
    /// <summary>
    /// To update the selections via reflection by only transferring the data from the latest running addin hosted by SWX.
    /// </summary>
    public void UpdateSelectionsFromLatestRunningAddinVersion(string docName)
    {
      // Any exception during the lookup or transfer is logged and swallowed, so a failure leaves
      // whatever state the transfer had reached.
      try
      {
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        Version thisVersion = VersionHandler.GetLatestRunningVersion();
        // Nothing is fetched when this copy's class version already equals the latest running
        // version.
        if (VersionHandler.GetCurrentClassVersion(this) == thisVersion)
          return;//Exit as updation no longer required as this particular version is the latest running version.
        foreach (Assembly assembly in assemblies)
        {
          // Only loaded assemblies with the one fixed name are considered; all others are skipped.
          if (assembly.GetName().Name != "cslivelinksw")
            continue;
          string fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location.ToString()).FileVersion;
          Version fileVersionCached = new Version(FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion);
          Version prunedVersion = new Version(fileVersionCached.Major, fileVersionCached.Minor, fileVersionCached.Build, 0);
          if (thisVersion != prunedVersion)
            continue;

          DebugMsgOut.writeToFile("Using reflection to fetch selections from latest running add-in.");

          // The type is looked up by its full name in the other assembly. A missing type ends the
          // whole method, not just this assembly.
          Type type = assembly.GetType("Rennetor.ComAddIn.ZalviTia.SelectionTransfer.SwSelectionTransferHandler");
          if (type == null)
            return;

          //Have to use this to make sure that this document's active transferlist has been updated accordingly.
          DeleteSelectionsFromActiveTransferList(docName);

          // The method and property names are passed as strings, so renaming
          // GetLatestRunningSelectionComponentNames, GetLatestRunningComponentSelectionEntities or
          // CurrentInstance breaks the transfer without a compile error.
          if (!UpdateSelectionsFromStaticSelectionsList(type, docName, "GetLatestRunningSelectionComponentNames", "GetLatestRunningComponentSelectionEntities", "CurrentInstance"))
            return;

          DebugMsgOut.writeToFile("Fetching selections from latest running add-in is finished.");
        }
      }
      catch (Exception e)
      {
        DebugMsgOut.writeExceptionToFile(e);
      }
    }

    /// <summary>
    /// Function uses reflection to provice the data taken out from the latest running addin version.
    /// </summary>
    public bool UpdateSelectionsFromStaticSelectionsList(Type type, string docName, string getLatestRunningSelectionComponentNames, string getLatestRunningComponentSelectionEntities, string currentInstanceName)
    {
      // The transfer list is cleared before the reflection members are checked, so a false return
      // here still leaves it empty.
      ClearSelectionsTransferList(docName);
      bool success = true;
      MethodInfo GetLatestRunningSelectionComponentNamesMethodInfo = type.GetMethod(getLatestRunningSelectionComponentNames);
      MethodInfo GetLatestRunningComponentSelectionEntitiesMethodInfo = type.GetMethod(getLatestRunningComponentSelectionEntities);
      PropertyInfo CurrentInstanceMethodInfo = type.GetProperty(currentInstanceName);
      object[] fargs = new object[] { };
      // All three members must exist on the other type; if any is missing, nothing is read and
      // false is returned.
      if (CurrentInstanceMethodInfo == null || GetLatestRunningSelectionComponentNamesMethodInfo == null || GetLatestRunningComponentSelectionEntitiesMethodInfo == null)
        return false;
      try
      {
        // The static CurrentInstance getter is invoked with a null target, giving the other copy's
        // most recently constructed handler.
        object instanceObject = CurrentInstanceMethodInfo.GetMethod.Invoke(null, fargs);
        fargs = new object[] { docName }; //Resetting argumentslist.

        object selectionsComponentNamesObject = GetLatestRunningSelectionComponentNamesMethodInfo.Invoke(instanceObject, fargs);
        if (selectionsComponentNamesObject == null)
          return false;

        // The lists come back as List<string> and List<object> so they can be cast here even
        // though the element types belong to another assembly.
        foreach (string selectionComponentName in (List<string>)selectionsComponentNamesObject)
        {
          fargs = new object[] { docName, selectionComponentName }; //Resetting argumentslist.
          selectionsComponentNamesObject = GetLatestRunningComponentSelectionEntitiesMethodInfo.Invoke(instanceObject, fargs);
          foreach (object selectionEntityReflection in (List<object>)selectionsComponentNamesObject)
          {
            // The other copy's SelectionEntity is a different type from this one's, so it cannot
            // be cast. Each property is read by name through InvokeMember and copied into a new
            // local entity; a property missing on the other side throws and ends the transfer.
            SelectionEntity selectionEntity = new SelectionEntity((byte[])
                                              (selectionEntityReflection.GetType().InvokeMember("EntityId", BindingFlags.GetProperty, null, selectionEntityReflection, null)))
            {
              DocumentName = (string)(selectionEntityReflection.GetType().InvokeMember("DocumentName", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              EntityName = (string)(selectionEntityReflection.GetType().InvokeMember("EntityName", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              FeatureName = (string)(selectionEntityReflection.GetType().InvokeMember("FeatureName", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              FeatureOutputType = (int)(selectionEntityReflection.GetType().InvokeMember("FeatureOutputType", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              IsLoadedFromComponent = (bool)(selectionEntityReflection.GetType().InvokeMember("IsLoadedFromComponent", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              IsMigratedOrMerged = (bool)(selectionEntityReflection.GetType().InvokeMember("IsMigratedOrMerged", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              LoadedSelectionName = (string)(selectionEntityReflection.GetType().InvokeMember("LoadedSelectionName", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              ModelName = (string)(selectionEntityReflection.GetType().InvokeMember("ModelName", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              ParentBodyId = (byte[])(selectionEntityReflection.GetType().InvokeMember("ParentBodyId", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              ParentSelectionName = (string)(selectionEntityReflection.GetType().InvokeMember("ParentSelectionName", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              SelectionEntityObjectCurrentLevel = (selectionEntityReflection.GetType().InvokeMember("SelectionEntityObjectCurrentLevel", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              SelectionEntityOrigin = (selectionEntityReflection.GetType().InvokeMember("SelectionEntityOrigin", BindingFlags.GetProperty, null, selectionEntityReflection, null)),
              SelectionEntityType = (int)(selectionEntityReflection.GetType().InvokeMember("SelectionEntityType", BindingFlags.GetProperty, null, selectionEntityReflection, null))
            };
            // Linked selections are read through a property that returns a plain object list, then
            // rebuilt field by field the same way and attached to the new entity.
            List<object> linkedSelectionEntities = (List<object>)(selectionEntityReflection.GetType().InvokeMember("GetLinkedSelectionsReflectionFriendly", BindingFlags.GetProperty, null, selectionEntityReflection, null));
            foreach (object linkedSelEnt in linkedSelectionEntities)
            {
              SelectionEntity selectionEntity_ = new SelectionEntity((byte[])(linkedSelEnt.GetType().InvokeMember("EntityId", BindingFlags.GetProperty, null, linkedSelEnt, null)))
              {
                DocumentName = (string)(linkedSelEnt.GetType().InvokeMember("DocumentName", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                EntityName = (string)(linkedSelEnt.GetType().InvokeMember("EntityName", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                FeatureName = (string)(linkedSelEnt.GetType().InvokeMember("FeatureName", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                FeatureOutputType = (int)(linkedSelEnt.GetType().InvokeMember("FeatureOutputType", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                IsLoadedFromComponent = (bool)(linkedSelEnt.GetType().InvokeMember("IsLoadedFromComponent", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                IsMigratedOrMerged = (bool)(linkedSelEnt.GetType().InvokeMember("IsMigratedOrMerged", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                LoadedSelectionName = (string)(linkedSelEnt.GetType().InvokeMember("LoadedSelectionName", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                ModelName = (string)(linkedSelEnt.GetType().InvokeMember("ModelName", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                ParentBodyId = (byte[])(linkedSelEnt.GetType().InvokeMember("ParentBodyId", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                ParentSelectionName = (string)(linkedSelEnt.GetType().InvokeMember("ParentSelectionName", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                SelectionEntityObjectCurrentLevel = (linkedSelEnt.GetType().InvokeMember("SelectionEntityObjectCurrentLevel", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                SelectionEntityOrigin = (linkedSelEnt.GetType().InvokeMember("SelectionEntityOrigin", BindingFlags.GetProperty, null, linkedSelEnt, null)),
                SelectionEntityType = (int)(linkedSelEnt.GetType().InvokeMember("SelectionEntityType", BindingFlags.GetProperty, null, linkedSelEnt, null))
              };
              selectionEntity.AddLinkedSelection(selectionEntity_);
            }
            // Entities are stored under the same document and component keys the other copy used.
            AddSelectionToActiveTransferList(docName, selectionComponentName, selectionEntity);
          }
        }
      }
      catch (Exception)
      {
        // A failure part way through leaves the entities already added in the active transfer list
        // and reports false.
        success = false;
      }
      return success;
    }

    /// <summary>
    /// Function just to send the fully accumulated(all operation done) SelectionListData.
    /// </summary>
    public List<string> GetLatestRunningSelectionComponentNames(string documentName)
    {
      // Always returns a list, empty when there is no active transfer list or no entry for the
      // document, so the reflection caller can cast the result without a null check.
      List<string> selectionComponentNames = new List<string>();
      if (GetActiveTransferList == null || !GetActiveTransferList.ContainsKey(documentName))
        return selectionComponentNames;
      foreach (string componentName in GetActiveTransferList[documentName].Keys)
      {
        selectionComponentNames.Add(componentName);
      }
      return selectionComponentNames;
    }
    public List<object> GetLatestRunningComponentSelectionEntities(string documentName, string componentName)
    {
      // Returned as List<object> so that another loaded copy can cast the result without
      // referencing this assembly's SelectionEntity type.
      List<object> selectionDataEntities = new List<object>();
      if (GetActiveTransferList == null || !GetActiveTransferList.ContainsKey(documentName) || !GetActiveTransferList[documentName].ContainsKey(componentName))
        return selectionDataEntities;
      foreach (SelectionEntity selectionEntity in GetActiveTransferList[documentName][componentName])
      {
        selectionDataEntities.Add(selectionEntity);
      }
      return selectionDataEntities;
    }
    #endregion

    #endregion
    #region Private methods

    #region Material PropertyAssociative Functions
    /// <summary>
    /// Returns state of the form. (Open or not open).
    /// </summary>
    public bool GetSelectionsGUIIsOpen
    {
      get
      {
        // Asks the property manager page handler each time instead of keeping its own flag.
        return SelectionsPropertyManagerPageHandler.PMPageIsOpen();
      }
    }
    /// <summary>
    /// Adds a selection to the inbuilt activetransferlist which is firstly supposed to created several new transfer entities. That is if Selection is splitted in, several new
    /// component float by new persist reference. Then the parent selection is supposed to be migrated to the all of these components. This function will help to register that.
    /// </summary>
    public void AddSelectionToActiveTransferList(string activedocumentName, string documentName, SelectionEntity selectionEntity)
    {
      // Creates the outer dictionary on first use, then adds the entity under the active document
      // and component keys, creating each level that is missing. Entities are appended, so the
      // same entity added twice appears twice.
      if (m_ActiveTransferList == null)
      {
        m_ActiveTransferList = new Dictionary
        <string, Dictionary<string, List<SelectionEntity>>>();
        Dictionary<string, List<SelectionEntity>> persistReference = new Dictionary<string, List<SelectionEntity>>();
        persistReference.Add(documentName, new List<SelectionEntity> { selectionEntity });
        m_ActiveTransferList.Add(activedocumentName, persistReference);
        return;
      }
      if (!m_ActiveTransferList.ContainsKey(activedocumentName))
      {
        Dictionary<string, List<SelectionEntity>> persistReference = new Dictionary<string, List<SelectionEntity>>();
        persistReference.Add(documentName, new List<SelectionEntity> { selectionEntity });
        m_ActiveTransferList.Add(activedocumentName, persistReference);
        return;
      }
      if (!m_ActiveTransferList[activedocumentName].ContainsKey(documentName))
      {
        m_ActiveTransferList[activedocumentName].Add(documentName, new List<SelectionEntity> { selectionEntity });
        return;
      }
      m_ActiveTransferList[activedocumentName][documentName].Add(selectionEntity);
    }

    /// <summary>
    /// Deletes the entire document entry from Activetransferlist. Just use it for the Model doc where the selections are actually saved.
    /// </summary>
    public void DeleteSelectionsFromActiveTransferList(string activeDocumentName)
    {
      // Removes every component entry of the document in one step. A missing list or document is a
      // no-op.
      if (m_ActiveTransferList == null || !m_ActiveTransferList.ContainsKey(activeDocumentName))
        return;
      m_ActiveTransferList.Remove(activeDocumentName);
    }

    /// <summary>
    /// Called for each individual transferselectionlist(ieframe) per modeldoc "model"
    /// </summary>
    public void AddIModelDocSelectionsToTransferList(string documentName, Dictionary<string, List<SelectionEntity>> iModelDocSelections, bool newComponentAdded = false)
    {
      // A null or empty selection set is ignored, so it never clears an existing entry.
      if (iModelDocSelections == null || iModelDocSelections.Count == 0)
        return;
      if (m_ActiveTransferList == null)
      {
        m_ActiveTransferList = new Dictionary<string, Dictionary<string, List<SelectionEntity>>>();
        // The caller's dictionary is stored as it is, not copied, so later additions through
        // AddSelectionToActiveTransferList also change the caller's object.
        m_ActiveTransferList.Add(documentName, iModelDocSelections);
      }
      else if (!m_ActiveTransferList.ContainsKey(documentName))
      {
        m_ActiveTransferList.Add(documentName, iModelDocSelections);
      }
      else if (!newComponentAdded)
      {
        // Without newComponentAdded an existing entry is replaced as a whole, dropping components
        // missing from the new set.
        m_ActiveTransferList.Remove(documentName);
        m_ActiveTransferList.Add(documentName, iModelDocSelections);
      }
      else
      {
        // With newComponentAdded the sets are merged per component: given components are
        // overwritten and all others are kept.
        foreach (string modelDoc in iModelDocSelections.Keys)
        {
          if (m_ActiveTransferList[documentName].ContainsKey(modelDoc))
            m_ActiveTransferList[documentName][modelDoc] = iModelDocSelections[modelDoc];
          else
            m_ActiveTransferList[documentName].Add(modelDoc, iModelDocSelections[modelDoc]);
        }
      }
    }

    /// <summary>
    /// Function to call only when there is no current complete selection transfer list(maintained by selection transmitter). It wll be called by Livelink if the third arguement is
    /// false(for single level simple conf selection transfers only). However if it will be called by the user when the current document has been changed(if Livelink exists then)
    /// then the second arguement will be true so as to reset everything.
    /// </summary>
    public void AddIModelDocSelectionsToLoadedSelectionsList(string documentName, Dictionary<string, List<SelectionEntity>> iModelDocSelections, bool newComponentAdded = false)
    {
      // Same rules as AddIModelDocSelectionsToTransferList, but for the list of selections loaded
      // from documents, which is kept apart from the active transfer list.
      if (iModelDocSelections == null || iModelDocSelections.Count == 0)
        return;
      if (m_LoadedFromDocumentTransferList == null)
      {
        m_LoadedFromDocumentTransferList = new Dictionary<string, Dictionary<string, List<SelectionEntity>>>();
        m_LoadedFromDocumentTransferList.Add(documentName, iModelDocSelections);
      }
      else if (!m_LoadedFromDocumentTransferList.ContainsKey(documentName))
      {
        m_LoadedFromDocumentTransferList.Add(documentName, iModelDocSelections);
      }
      else if (!newComponentAdded)
      {
        m_LoadedFromDocumentTransferList.Remove(documentName);
        m_LoadedFromDocumentTransferList.Add(documentName, iModelDocSelections);
      }
      else
      {
        foreach (string modelDoc in iModelDocSelections.Keys)
        {
          // The indexer adds a missing component and overwrites an existing one, so this merge has
          // the same effect as the explicit check in the active-list version.
          m_LoadedFromDocumentTransferList[documentName][modelDoc] = iModelDocSelections[modelDoc];
        }
      }
    }

    /// <summary>
    /// Function to delete the entire iModelDoc's entry from m_LoadedFromDocumentTransferList. Called only when the assembly itself has been closed or unloaded by user.
    /// </summary>
    public void DeleteModelDocSelectionsFromLoadedSelectionsList(string documentName)
    {
      // Removes the whole document entry; an unknown document or a missing list is ignored.
      if (m_LoadedFromDocumentTransferList != null && m_LoadedFromDocumentTransferList.ContainsKey(documentName))
        m_LoadedFromDocumentTransferList.Remove(documentName);
    }
    public void DeleteSelectionEntityFromActiveTransferList(string activedocumentName, IModelDoc2 document, SelectionEntity selectionEntity)
    {
      // The inner key is the model document's title, so this only finds entities stored under that
      // title, not under a component name.
      if (m_ActiveTransferList == null || !m_ActiveTransferList.ContainsKey(activedocumentName) ||
                !m_ActiveTransferList[activedocumentName].ContainsKey(document.GetTitle()))
        return;
      // Entity ids are compared by their byte content rather than by array reference.
      ByteArrayComparer compare = new ByteArrayComparer();
      bool entityFound = false;
      foreach (SelectionEntity storedEntity in m_ActiveTransferList[activedocumentName][document.GetTitle()])
      {
        if (compare.Equals(selectionEntity.EntityId, storedEntity.EntityId))
        {
          entityFound = true; break;
        }
      }
      // Removal is tried only when some stored entity has the same id bytes as the one given.
      if (entityFound)
      {
        m_ActiveTransferList[activedocumentName][document.GetTitle()].Remove(selectionEntity);
      }
    }

    /// <summary>
    /// Removes every entity of the selection name from all component lists of the document, leaving
    /// the component keys in place even if their lists become empty.
    /// </summary>
    public void DeleteSelectionFromActiveTransferList(string activedocumentName, string selectionName)
    {
      if (m_ActiveTransferList == null || !m_ActiveTransferList.ContainsKey(activedocumentName))
        return;
      // Matches are collected first and removed in a second pass, because removing from a List
      // while enumerating it throws InvalidOperationException.
      Dictionary<string, List<SelectionEntity>> selectionEntities = new Dictionary<string, List<SelectionEntity>>();
      foreach (string persistRef in m_ActiveTransferList[activedocumentName].Keys)
      {
        foreach (SelectionEntity selectionEntity in m_ActiveTransferList[activedocumentName][persistRef])
        {
          if (selectionEntity.ParentSelectionName == selectionName)
          {
            if (!selectionEntities.ContainsKey(persistRef))
              selectionEntities.Add(persistRef, new List<SelectionEntity>() { selectionEntity });
            else
              selectionEntities[persistRef].Add(selectionEntity);
          }
        }
      }
      foreach (string persistRef in selectionEntities.Keys)
      {
        foreach (SelectionEntity selectionEntity in selectionEntities[persistRef])
        {
          m_ActiveTransferList[activedocumentName][persistRef].Remove(selectionEntity);
        }
      }
    }
    #endregion
    #endregion
  }
}
