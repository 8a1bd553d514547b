/*
 * Restores the stored entities of chosen selection items into the SolidWorks selection and manages
 * the selection list box of the property manager page. For each chosen name, stored body
 * persistent references are fetched by active document title, falling back to the transfer list,
 * and then resolved and selected. Bodies and components are selected directly; otherwise the
 * stored face, edge or vertex references of that body are resolved, with a search through visible,
 * unsuppressed child components when the assembly cannot resolve them. Selection filters are
 * hinted from the resolved types while _IsUpdatingSelectionEntities and _UpdateEntityListFlag mark
 * the changes as coming from this restore. In assemblies the selection is then extended to other
 * components that share the resolved origin body. The remaining methods save the document's
 * selection lists as its transfer list, count entities and delete list items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Rennetor.ComAddIn.ZalviTia.SelectionTransfer.CADSelectionHandler;
using Rennetor.ComAddIn.ComCommonController;
using Rennetor.ComAddIn.ComCommonController.ModelBuilder.GeometryContent;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksTools.File;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPage
    {
        /// <summary>
        /// Restores the stored entities of the selection items chosen in the selection listbox.
        /// </summary>
        /// <param name="items"> an array of selection items to be selected, maybe more than one items when using multiple selections. </param>
        public void PopulateEntityListBox(short[] items)
        {
            // All names are read from the list box before any restore starts. Each name then runs
            // a full pass, so with several items chosen the textbox ends on the last name, and
            // appended selections from every pass add up.
            List<string> selectionNameList = new List<string>();
            foreach(var itemIndex in items)
            {
                selectionNameList.Add(_SelectionsList_PM_Listbox[itemIndex]);
            }
            foreach(var selectionName in selectionNameList)
            {
                _SelectionName_PM_Textbox.Text = selectionName;
                var activeModel = (IModelDoc2)SwApp.ActiveDoc;
                // Ensures the selection filter follows only the first face, edge or vertex entity
                // resolved for this name; later entities leave it unchanged.
                bool firstHint = false;

                // >> "CAD selection transfer" support:
                InitializeGeometricEntitiesSelectionFilters();
                ModelDocExtension swModelDocExt = (ModelDocExtension)activeModel.Extension;
                // One SelectData is shared by every Select call of this pass.
                SelectData swSelectionData = (SelectData)((SelectionMgr)activeModel.SelectionManager).CreateSelectData();
                // Retrieve previously saved transfer entities for current model and selection item, if any
                List<Byte[]> bodyIdentifierList = _SelectionHandler.GetBodyIdList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionName);
                List<IEntity> originSelectionList = new List<IEntity>();
                // If no transfer entities were found, check for a potential transfer list file and use it.
                if(bodyIdentifierList == null || bodyIdentifierList.Count == 0)
                {
                    bodyIdentifierList = _SelectionHandler.GetBodyIdTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionName);
                }

                // Receives the outcome of every GetObjectByPersistReference3 call; the code does
                // not read it.
                int status = 0;
                // These flags are never reset inside the body loop, so once a body folder, body
                // feature or component has been selected, every later body ID skips the per-entity
                // restore step.
                bool bodySelected = false;
                bool componentSelected = false;
                ComponentBodyHandler componentBodyHandler = null;
                // Overwritten for each non-empty body ID, so after the loop it holds the object
                // resolved from the last one, possibly null; it gates the assembly extension step.
                object firstEntity = null;
                if(bodyIdentifierList != null)
                {
                    // Use ComponentBodyHandler to retrieve origin part body of current level body after selection transfer activation, if any.
                    if(activeModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                    {
                        // Built only for assemblies; the extension step further down also runs
                        // only for assemblies and relies on this instance.
                        componentBodyHandler = new ComponentBodyHandler(((AssemblyDoc)activeModel).GetComponents(false));
                    }
                    foreach(var bodyId in bodyIdentifierList)
                    {
                        // Set on every iteration but cleared only after the whole loop has
                        // finished.
                        _IsUpdatingSelectionEntities = true;
                        // Empty references are skipped and leave firstEntity unchanged.
                        if(bodyId.Length != 0)
                        {
                            // Search for currently selected entity
                            object selectedEntity = swModelDocExt.GetObjectByPersistReference3(bodyId, out status);
                            firstEntity = selectedEntity;
                            // Body or feature selected
                            IEntity activeEntity = selectedEntity as IEntity;
                            if(activeEntity != null)
                            {
                                // The entity type is read as a swSelectType_e value; only body
                                // folders and body features are selected at this level, and any
                                // other type is left to the stored per-entity references.
                                swSelectType_e selectedEntityType = (swSelectType_e)activeEntity.GetType();
                                switch(selectedEntityType)
                                {
                                    case swSelectType_e.swSelBODYFOLDER:
                                        _UpdateEntityListFlag = true;
                                        // Passing true appends to the current selection rather
                                        // than replacing it.
                                        activeEntity.Select4(true, swSelectionData);
                                        bodySelected = true;
                                        SetGeometricEntitiesSelectionFilters(activeEntity.GetType());
                                        break;
                                    case swSelectType_e.swSelBODYFEATURES:
                                        _UpdateEntityListFlag = true;
                                        activeEntity.Select4(true, swSelectionData);
                                        bodySelected = true;
                                        SetGeometricEntitiesSelectionFilters(activeEntity.GetType());
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Component selected
                            IComponent2 swComp = selectedEntity as IComponent2;
                            if(swComp != null && swSelectionData != null)
                            {
                                _UpdateEntityListFlag = true;
                                // Deselecting first and then selecting with append gives a fresh
                                // selection of the component.
                                swComp.DeSelect();
                                swComp.Select4(true, swSelectionData, true);
                                componentSelected = true;
                                // Component: 20
                                SetGeometricEntitiesSelectionFilters((int)swSelectType_e.swSelCOMPONENTS);
                            }
                            // Check if current body belongs to a Selection Entity (boundary/face/edge/vertex): if not, 
                            // it is to be selected.
                            if(!bodySelected && !componentSelected)
                            {
                                // Per-entity references are stored under the body reference as
                                // well as the document title and selection name.
                                List<Byte[]> entityIdentifierList = _SelectionHandler.GetEntityIdList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionName, bodyId);
                                if(entityIdentifierList == null || entityIdentifierList.Count == 0)
                                {
                                    entityIdentifierList = _SelectionHandler.GetEntityIdTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selectionName, bodyId);
                                }

                                if(entityIdentifierList != null)
                                {
                                    foreach(var entityId in entityIdentifierList)
                                    {
                                        // Null entries in the list are skipped.
                                        if(entityId != null)
                                        {
                                            // Search for currently selected entity
                                            object entityObject = swModelDocExt.GetObjectByPersistReference3(entityId, out status);
                                            // Special case when part-in-assembly with holes/faces/edges: check in all components.
                                            if(entityObject == null && activeModel is AssemblyDoc)
                                            {
                                                // When the assembly cannot resolve the reference,
                                                // each child component's own model document is tried
                                                // in turn, skipping suppressed or hidden ones; the
                                                // first that resolves wins, and if none does nothing
                                                // is selected.
                                                AssemblyDoc swAsm = (AssemblyDoc)activeModel;
                                                object[] swChildComponents = (object[])swAsm.GetComponents(false);
                                                foreach(IComponent2 swChildComp in swChildComponents)
                                                {
                                                    if(!swChildComp.IsSuppressed() && !swChildComp.IsHidden(true))
                                                    {
                                                        activeEntity = selectedEntity as IEntity;
                                                        ModelDocExtension extension = ((IModelDoc2)swChildComp.GetModelDoc2()).Extension;
                                                        entityObject = extension.GetObjectByPersistReference3(entityId, out status);
                                                        if(entityObject != null)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            // Face/Edge/Vertex selected.
                                            activeEntity = entityObject as IEntity;
                                            if(activeEntity != null)
                                            {
                                                // A helix takes priority for the hint; any other
                                                // type sets the filter only when no hint has been
                                                // given yet.
                                                if(activeEntity.GetType() == (int)swSelectType_e.swSelHELIX && firstHint == false)
                                                {
                                                    // Hint hole rather than cylindrical face.
                                                    SetGeometricEntitiesSelectionFilters((int)swSelectType_e.swSelHELIX);
                                                    firstHint = true;
                                                }
                                                else if(firstHint == false)
                                                {
                                                    SetGeometricEntitiesSelectionFilters(activeEntity.GetType());
                                                    firstHint = true;
                                                }
                                                // Select only if entity is non-null and if not already selected (avoid repeated entities).
                                                if(activeEntity != null && (originSelectionList.Count == 0 || !originSelectionList.Contains(activeEntity)))
                                                {
                                                    // The entity is turned into a persistent reference
                                                    // of the active document and resolved back, so the
                                                    // object selected and recorded is the one the active
                                                    // document returns; if that yields null, the entity
                                                    // is neither selected nor added.
                                                    byte[] entityIdentifier = (byte[])((IModelDoc2)SwApp.ActiveDoc).Extension.GetPersistReference3(activeEntity);
                                                    int stateVar = 0;
                                                    activeEntity = ((IModelDoc2)SwApp.ActiveDoc).Extension.GetObjectByPersistReference3(entityIdentifier, out stateVar) as IEntity;
                                                    if(activeEntity != null)
                                                    {
                                                        _UpdateEntityListFlag = true;
                                                        activeEntity.Select4(true, swSelectionData);
                                                        // Recording the entity keeps later duplicate
                                                        // references, and the assembly extension step, from
                                                        // selecting it again.
                                                        originSelectionList.Add(activeEntity);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Special case for construction offset body >> switch to body type selection
                                                IBody2 swBody = entityObject as IBody2;
                                                if(swBody != null)
                                                {
                                                    _UpdateEntityListFlag = true;
                                                    swBody.Select2(true, swSelectionData);
                                                    // Body: 76
                                                    SetGeometricEntitiesSelectionFilters((int)swSelectType_e.swSelSOLIDBODIES);
                                                }
                                                else
                                                {
                                                    IComponent2 swComponent = entityObject as IComponent2;
                                                    if(swComponent != null)
                                                    {
                                                        _UpdateEntityListFlag = true;
                                                        // Unlike the earlier component case, the component
                                                        // is appended without deselecting it first.
                                                        swComponent.Select4(true, swSelectionData, false);
                                                        SetGeometricEntitiesSelectionFilters((int)swSelectType_e.swSelCOMPONENTS);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached only when a body list existed; the updating flag is cleared on every
                    // path.
                    _UpdateEntityListFlag = false;
                }
                _IsUpdatingSelectionEntities = false;
                // If a body part was found, check whether current assembly belongs to a component that holds a Rennetor CAD operation with entities in selection.
                if(firstEntity != null && activeModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && _SelectionHandler.GetActiveTransferList != null)
                {
                    // The list is indexed first by part name and then by component title, giving
                    // the selection entities stored for that pair.
                    var activeTransferList = _SelectionHandler.GetActiveTransferList;
                    List<IComponent2> unloadedComponentList = new List<IComponent2>();
                    List<Object> bodyListToSelect = new List<object>();
                    if(firstEntity is IBody2)
                    {
                        // The origin part body of the resolved body is looked up, then every
                        // component that uses that origin body.
                        var swComponentList = componentBodyHandler.GetComponentFromOriginBody(componentBodyHandler.GetOriginBodyFromCurrentLevelBody(firstEntity as IBody2));
                        // Check all components with same part body as candidates for additional selection transfer
                        foreach(IComponent2 swComponent in swComponentList)
                        {
                            bool unloaded = false;
                            string componentModelTitle = swComponent.Name2;
                            // Keys start as the active document title and the component name. If
                            // that title is not a key but the component's model title is, both
                            // keys become the model title; for example, with "Asm1" absent and
                            // "PartA" present, entries are read from [PartA][PartA].
                            string partName = ((IModelDoc2)SwApp.ActiveDoc).GetTitle();
                            if(!activeTransferList.Keys.Contains(partName))
                            {
                                if(activeTransferList.Keys.Contains(((IModelDoc2)swComponent.GetModelDoc2()).GetTitle()))
                                {
                                    partName = ((IModelDoc2)swComponent.GetModelDoc2()).GetTitle();
                                    componentModelTitle = ((IModelDoc2)swComponent.GetModelDoc2()).GetTitle();
                                }
                            }
                            if(activeTransferList != null && activeTransferList.Keys.Count != 0 && activeTransferList.Keys.Contains(partName) && activeTransferList[partName].ContainsKey(componentModelTitle))
                            {
                                foreach(var selectionEntity in activeTransferList[partName][componentModelTitle])
                                {
                                    // Entries for this selection name that were loaded from a
                                    // component add their origin once to the shared list and mark
                                    // the component as loaded; components with no such entry are
                                    // collected as unloaded.
                                    if(selectionEntity.ParentSelectionName == selectionName && selectionEntity.IsLoadedFromComponent)
                                    {
                                        if(!bodyListToSelect.Contains(selectionEntity.SelectionEntityOrigin))
                                        {
                                            bodyListToSelect.Add(selectionEntity.SelectionEntityOrigin);
                                        }
                                        unloaded = true;
                                    }
                                }
                            }
                            if(!unloaded)
                            {
                                unloadedComponentList.Add(swComponent);
                            }
                        }
                    }
                    if(unloadedComponentList.Count != 0)
                    {
                        // Cached entities are cleared before mapping origins onto the unloaded
                        // components.
                        EntityUtils.ClearCachedEntities();
                        foreach(var swComponent in unloadedComponentList)
                        {
                            object component_objects_out;
                            // All body types of the component are candidates for mapping.
                            object[] component_bodies = (object[])swComponent.GetBodies3((int)swBodyType_e.swAllBodies, out component_objects_out);
                            foreach(var current_body in bodyListToSelect)
                            {
                                _UpdateEntityListFlag = true;
                                if(current_body is IEntity)
                                {
                                    object baseBody = null;

                                    foreach(IBody2 activeBody in component_bodies)
                                    {
                                        // Each origin entity is mapped onto the component's bodies
                                        // in turn; the first body that yields a current-level
                                        // entity is used, and entities already in
                                        // originSelectionList are not selected again.
                                        baseBody = EntityUtils.GetCurrentLevelEntity(current_body, activeBody, swComponent, (IModelDoc2)SwApp.ActiveDoc);
                                        if(baseBody != null)
                                        {
                                            break;
                                        }
                                    }
                                    if(baseBody != null && !originSelectionList.Contains((IEntity)baseBody))
                                    {
                                        originSelectionList.Add((IEntity)baseBody);
                                        ((IEntity)baseBody).Select4(true, swSelectionData);
                                    }
                                }
                                else if(current_body is IBody2)
                                {
                                    foreach(IBody2 activeBody in component_bodies)
                                    {
                                        // Origin bodies are matched to component bodies by name
                                        // alone, and only the first match is deselected and
                                        // appended.
                                        if(activeBody.Name == ((IBody2)current_body).Name)
                                        {
                                            activeBody.DeSelect();
                                            activeBody.Select2(true, swSelectionData);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // << "CAD selection transfer" support
            }
        }

        /// <summary>
        /// Collects the stored selection lists of the active document and saves them as its selection transfer list.
        /// </summary>
        /// <param name="userAddin"> the add-in instance.</param>
        public void AddToSelectionTransferList(SwAddin userAddin)
        {
            // Replaced on every call, so the saved list holds only what is currently stored for
            // the active document.
            _SelectionTransferList = new List<SelectionsHandler>();
            // When nothing is stored for the title, an empty list is still saved.
            if(_SelectionHandler.RetrieveSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle()) != null)
            {
                _SelectionTransferList.AddRange(_SelectionHandler.RetrieveSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle()));
            }

            _SelectionHandler.SaveSelectionTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), _SelectionTransferList);

        }

        /// <summary>
        /// Counts the items currently held in the entity selection box.
        /// </summary>
        public int NumberOfEntities()
        {
            return _SelectionEntityList_PM_Selectionbox.ItemCount;
        }

        /// <summary>
        /// The name is read before the item is deleted so it can still be returned.
        /// </summary>
        public string DeleteCurrentSelection(short id)
        {
            var currentSelectionName = _SelectionsList_PM_Listbox[id];
            _SelectionsList_PM_Listbox.DeleteItem(id);
            return currentSelectionName;
        }

        public string DeleteCurrentSelection()
        {
            var currentSelectionName = GetSelectionName();
            // Needs at least one selected item; only the first selected index is deleted, even
            // when several are selected.
            short currentSelectionIndex = ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0];
            _SelectionsList_PM_Listbox.DeleteItem(currentSelectionIndex);
            return currentSelectionName;
        }

    }
}
