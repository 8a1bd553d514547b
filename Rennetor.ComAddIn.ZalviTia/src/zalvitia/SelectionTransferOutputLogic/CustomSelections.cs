/*
 * Turns the named selections held by a SwSelectionTransferHandler into entries on a CADProperty,
 * either for a part document or for one component of an assembly. The handler's transfer list is
 * keyed first by document title and then by an inner key: the part's own title in the part path, a
 * component name or a component's model title in the assembly path. Each selection name's entities
 * are resolved to current-level objects and grouped either by body or by the AssocBodyMap of a
 * curve feature. Integer labels are then read from the AssocGlobalMap's body maps and passed to
 * AddSelection. A name with no visible body and no curve entity is recorded in the caller's
 * empty-selection list and still added, with null in place of the body name string. The fields are
 * set only in the constructor, and only when the TransferSelectionsToRENNETOR setting is on;
 * otherwise both public methods return the CADProperty unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.LiveLink.Core;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using zalvitia.SelectionTransfer;
using Settings55;

namespace zalvitia.SelectionTransferOutputLogic
{
    /// <summary>
    /// Holds one document, its extension, the transfer handler and the global association map, so
    /// that every persist-reference lookup in the helpers goes through this document's extension.
    /// </summary>
    public class CustomSelections
    {
        /// <summary>
        /// Extension of m_SolidWorksDoc. Every GetPersistReference3 and
        /// GetObjectByPersistReference3 call on it works in the top document's context, which in
        /// the assembly path is the assembly and not the component's model.
        /// </summary>
        private ModelDocExtension m_Modeldocextensions;
        /// <summary>
        /// Source of the active transfer list. It stays null when the setting is off, and both
        /// public methods test it first.
        /// </summary>
        private SwSelectionTransferHandler m_SwSelectionTransferHandler;
        /// <summary>
        /// Gives the AssocBodyMap for a body or for a feature persist id. That map holds the
        /// BodyMin label type, the BodyMin label and the labelled faces, edges and vertices.
        /// </summary>
        private AssocGlobalMap m_AssocGlobalMap;
        /// <summary>
        /// Document whose title keys the transfer list and prefixes each selection id.
        /// </summary>
        private IModelDoc2 m_SolidWorksDoc;
        
        public CustomSelections(IModelDoc2 iModelDoc2,SwSelectionTransferHandler swSelectionTransferHandler,AssocGlobalMap assocGlobalMap)
        {
            // With the setting off, all four fields stay null, so later calls stop at their check
            // on the handler and touch no document.
            if (!SettingsRW.TransferSelectionsToRENNETOR)
                return;
            m_SolidWorksDoc = iModelDoc2;
            m_AssocGlobalMap = assocGlobalMap;
            m_Modeldocextensions = m_SolidWorksDoc.Extension;
            m_SwSelectionTransferHandler = swSelectionTransferHandler;
        }

        /// <summary>
        /// Part path. It returns the same cadProperty it was given after adding one or more entries
        /// per selection name, and it appends names with no result to emptySelectionsInDocument
        /// without adding duplicates.
        /// </summary>
        public CADProperty GetCustomSelectionPart(ref List<string> emptySelectionsInDocument, CADProperty cadProperty)
        {
            // An uninitialised instance (setting off) or a missing handler leaves cadProperty
            // untouched.
            if (m_SwSelectionTransferHandler == null)
                return cadProperty;
            Dictionary<string, Dictionary<string, List<SelectionEntity>>> activeTransferList = m_SwSelectionTransferHandler.GetActiveTransferList;
            if (activeTransferList == null)
                return cadProperty;
            // Stops when the part has no entry in the transfer list or the entry is null or empty.
            if (!activeTransferList.ContainsKey(m_SolidWorksDoc.GetTitle()) || activeTransferList[m_SolidWorksDoc.GetTitle()] == null || activeTransferList[m_SolidWorksDoc.GetTitle()].Count == 0)
                return cadProperty;
            // The inner key is again the part's own title, so only selections stored under the
            // part itself are read. They are grouped by ParentSelectionName before anything is
            // resolved.
            Dictionary<string, List<SelectionEntity>> selectionNameSelectionEntities = this.GenerateSelectionNameSelectionEntities(activeTransferList[m_SolidWorksDoc.GetTitle()][m_SolidWorksDoc.GetTitle()]);
            string selectionId = "";
            // Declared outside the loop and set through the out parameters of the Process methods.
            // It carries the level reported for the last entity handled.
            int selectionLevel = -1;
            foreach (string key in selectionNameSelectionEntities.Keys)
            {
                selectionId = m_SolidWorksDoc.GetTitle() + "." + key;
                List<SelectionEntity> selectionEntityList = selectionNameSelectionEntities[key];
                string selectionEntityTypeString = string.Empty;
                bool isCurveSelection = false;
                bool isComponentSelection = false;
                bool isBodyFeatureSelection = false;
                Dictionary<IBody2, List<SelectionEntity>> bodySelectionList = new Dictionary<IBody2, List<SelectionEntity>>();
                Dictionary<AssocBodyMap, List<IEntity>> curveSelectionList = new Dictionary<AssocBodyMap, List<IEntity>>();
                // A new SelectionUtils is built for each name.
                // UpdateSelectionListThatContainsFeatureSelections may replace the list through
                // ref, and its result tells the face/edge/vertex path to skip re-resolving persist
                // references.
                SelectionUtils selectionUtils = new SelectionUtils(m_SwSelectionTransferHandler, m_SolidWorksDoc);
                bool selectionListContainingFeaturesUpdated = selectionUtils.UpdateSelectionListThatContainsFeatureSelections(ref selectionEntityList, m_Modeldocextensions);
                // The whole group is dispatched on the type of its first entity. Groups built by
                // GenerateSelectionNameSelectionEntities always hold at least one entity.
                int selectionEntityType = selectionEntityList[0].SelectionEntityType;
                foreach (SelectionEntity selectionEntity in selectionEntityList)
                {
                    IBody2 iBody = null;
                    // Faces, edges and vertices go through ProcessFaceEdgeVertexSelection. A false
                    // result (entity not resolvable, or on a hidden feature with no body) skips
                    // that entity only.
                    if (selectionEntityType == (int) swSelectType_e.swSelFACES || selectionEntityType == (int) swSelectType_e.swSelEDGES || selectionEntityType == (int) swSelectType_e.swSelVERTICES)
                    {
                        if (!this.ProcessFaceEdgeVertexSelection(out selectionEntityTypeString, out isCurveSelection, bodySelectionList, curveSelectionList, selectionEntity, out iBody, out selectionLevel, selectionListContainingFeaturesUpdated))
                            continue;
                    }
                    else if (selectionEntityType == (int) swSelectType_e.swSelSOLIDBODIES || selectionEntityType == (int) swSelectType_e.swSelSURFACEBODIES)
                    {
                        // Body selections either stay as plain body entries or, when their parent
                        // is a feature other than a body folder or weld member, are expanded into
                        // that feature's faces. The second case sets isBodyFeatureSelection.
                        this.ProcessBodySelection(out selectionEntityTypeString, out isBodyFeatureSelection, bodySelectionList, selectionEntity, out iBody, out selectionLevel);
                    }
                    else if (selectionEntityType == (int) swSelectType_e.swSelBODYFEATURES && selectionEntity.SelectionEntityObjectCurrentLevel is IFeature && !this.ProcessFeatureSelection(out selectionEntityTypeString, out isCurveSelection, curveSelectionList, selectionEntity, out selectionLevel))
                        continue;
                    // The entity is filed under its body only for plain body, face, edge or vertex
                    // results. Curve, component and expanded body-feature results already sit in
                    // their own lists.
                    if (iBody != null || isCurveSelection || isComponentSelection)
                    {
                        if (!isBodyFeatureSelection && !isCurveSelection && !isComponentSelection && !bodySelectionList.ContainsKey(iBody))
                            bodySelectionList.Add(iBody, new List<SelectionEntity>() { selectionEntity });
                        else if (!isBodyFeatureSelection && !isCurveSelection && !isComponentSelection)
                            bodySelectionList[iBody].Add(selectionEntity);
                    }
                }
                // Set once any visible body gets an entry attempt. It is then passed to
                // CreateCurveSelectionString, which may also set it.
                bool isSelectionFound = false;
                foreach (IBody2 body in bodySelectionList.Keys)
                {
                    // Hidden bodies are skipped, so a selection that exists only on hidden bodies
                    // counts as not found unless a curve entity exists.
                    if (body.Visible)
                    {
                        isSelectionFound = true;
                        this.CreateEntitySelectionString(selectionEntityTypeString, bodySelectionList, body, body, cadProperty, selectionId, key);
                    }
                }
                // In the part path the same body is used both as the key into bodySelectionList
                // and for the AssocBodyMap lookup. The component argument is null, so curve
                // entities without a usable ModelName get no labels.
                if (!CustomSelections.CreateCurveSelectionString(selectionEntityTypeString, curveSelectionList, isSelectionFound, null, cadProperty, selectionId, key, selectionLevel))
                {
                    // The name is recorded once even if several calls report it.
                    if (!emptySelectionsInDocument.Contains(key))
                        emptySelectionsInDocument.Add(key);
                    // The not-found level comes from the group's type alone: 2 for faces and
                    // surface bodies, 1 for edges, 0 for vertices, 3 for solid bodies, -1 for
                    // anything else.
                    CustomSelections.AppendSelectionNotFoundString(out selectionLevel, selectionEntityType);
                    cadProperty.AddSelection(selectionId, key, selectionLevel, null);
                }
            }
            return cadProperty;
        }

        /// <summary>
        /// Assembly path for one component. It first decides which selection entities apply to this
        /// component and maps them to objects inside it. It then groups them by name and builds
        /// entries as in the part path, appending to foundSelectionsInDocument as well as
        /// emptySelectionsInDocument.
        /// </summary>
        public CADProperty GetCustomSelectionAssembly(IComponent2 iComponent, ref List<string> emptySelectionsInDocument, ref List<string> foundSelectionsInDocument, CADProperty cadProperty)
        {
            SelectionUtils selectionUtils = new SelectionUtils(m_SwSelectionTransferHandler, m_SolidWorksDoc);
            // Checked after SelectionUtils is built. With the setting off, the method returns
            // here.
            if (m_SwSelectionTransferHandler == null)
                return cadProperty;
            Dictionary<string, Dictionary<string, List<SelectionEntity>>> activeTransferList = m_SwSelectionTransferHandler.GetActiveTransferList;
            if (activeTransferList == null)
                return cadProperty;
            // The cast requires m_SolidWorksDoc to be an assembly. GetComponents(false) passes all
            // components, not just top-level ones, to the body handler.
            ComponentBodyHandler componentBodyHandler = new ComponentBodyHandler(((AssemblyDoc) m_SolidWorksDoc).GetComponents(false));
            // Collects entities taken from component or origin-document lists and re-mapped into
            // iComponent. When it stays empty in the second branch, the assembly's own list for
            // the component name is used instead.
            List<SelectionEntity> toUpdateTransferedSelectionEntityList = new List<SelectionEntity>();
            // First branch: the assembly holds no list for this component's name, so the
            // selections are looked for through components that share iComponent's model document.
            if (!activeTransferList.ContainsKey(m_SolidWorksDoc.GetTitle()) || activeTransferList[m_SolidWorksDoc.GetTitle()] == null || (activeTransferList[m_SolidWorksDoc.GetTitle()].Count == 0 || !activeTransferList[m_SolidWorksDoc.GetTitle()].ContainsKey(iComponent.Name2)))
            {
                // Components built from the same model document as iComponent. Their names may
                // have their own entries under the assembly's title.
                List<IComponent2> componentsFromOriginDocument = componentBodyHandler.GetComponentsFromOriginDocument(iComponent.GetModelDoc2() as IModelDoc2);
                if (componentsFromOriginDocument != null)
                {
                    foreach (IComponent2 originComponent in componentsFromOriginDocument)
                    {
                        // An origin component with its own assembly-level list contributes only
                        // entities flagged IsLoadedFromComponent. These are taken as they are,
                        // without re-mapping.
                        if (activeTransferList.ContainsKey(m_SolidWorksDoc.GetTitle()) && activeTransferList[m_SolidWorksDoc.GetTitle()].ContainsKey(originComponent.Name2))
                        {
                            List<SelectionEntity> tmpList = activeTransferList[m_SolidWorksDoc.GetTitle()][originComponent.Name2];
                            if (tmpList != null && tmpList.Count != 0)
                            {
                                foreach (SelectionEntity selectionEntity in tmpList)
                                {
                                    if (selectionEntity.IsLoadedFromComponent)
                                        toUpdateTransferedSelectionEntityList.Add(selectionEntity);
                                }
                            }
                        }
                        else if (activeTransferList.ContainsKey(((IModelDoc2) iComponent.GetModelDoc2()).GetTitle()))
                        {
                            // Otherwise, the selections stored in the component's model document
                            // under its own title are used. That inner key matches the key the
                            // part path reads.
                            Dictionary<string, List<SelectionEntity>> componentTransferList = activeTransferList[((IModelDoc2) iComponent.GetModelDoc2()).GetTitle()];
                            // A copy is worked on, so the re-mapping below is meant not to write
                            // into the list the handler keeps for the model document.
                            List<SelectionEntity> aCopyOfTheSelectionList = selectionUtils.GetACopyOfTheSelectionList(componentTransferList[((IModelDoc2) iComponent.GetModelDoc2()).GetTitle()]);
                            if (aCopyOfTheSelectionList != null && aCopyOfTheSelectionList.Count != 0)
                            {
                                foreach (SelectionEntity selectionEntity in aCopyOfTheSelectionList)
                                {
                                    if (!selectionEntity.IsLoadedFromComponent)
                                    {
                                        // Entities already loaded from a component are left out.
                                        // The others are re-based from the model document onto
                                        // this component.
                                        if (selectionEntity.SelectionEntityObjectCurrentLevel != null)
                                        {
                                            byte[] currentLevelId = m_Modeldocextensions.GetPersistReference3(selectionEntity.SelectionEntityObjectCurrentLevel);
                                            // The model-level object is kept as the origin, and
                                            // the current level is cleared. It is set again only
                                            // if a matching feature is found below, or later in
                                            // the body/entity mapping pass.
                                            selectionEntity.SelectionEntityOrigin = selectionEntity.SelectionEntityObjectCurrentLevel;
                                            selectionEntity.SelectionEntityObjectCurrentLevel = null;
                                            int errors;
                                            // ParentBodyId is a persist reference from the model
                                            // document, so it is resolved through the component's
                                            // model extension, not the assembly's.
                                            object parentObject = ((IModelDoc2) iComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(selectionEntity.ParentBodyId, out errors);
                                            if (parentObject is IFeature)
                                            {
                                                string featureName = ((IFeature) parentObject).Name;
                                                // The component's feature tree is walked for a
                                                // feature of the same name. On a match, ParentBodyId
                                                // becomes that feature's assembly-level persist
                                                // reference and the feature becomes the current
                                                // object. If none matches, the current level stays
                                                // null.
                                                IFeature nextFeature = iComponent.FirstFeature();
                                                while (nextFeature != null)
                                                {
                                                    if (nextFeature.Name == featureName)
                                                    {
                                                        selectionEntity.ParentBodyId = m_Modeldocextensions.GetPersistReference3(nextFeature);
                                                        selectionEntity.SelectionEntityObjectCurrentLevel = nextFeature;
                                                        break;
                                                    }
                                                    nextFeature = nextFeature.GetNextFeature();
                                                }
                                            }
                                        }
                                        else if (selectionEntity.SelectionEntityType == SelectionEntity.SOLIDBODY)
                                        {
                                            int errors;
                                            selectionEntity.SelectionEntityOrigin = ((IModelDoc2) iComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(selectionEntity.ParentBodyId, out errors);
                                        }
                                        // Every non-loaded entity is collected whether or not the
                                        // feature match above succeeded.
                                        toUpdateTransferedSelectionEntityList.Add(selectionEntity);
                                    }
                                }
                            }
                        }
                        // Only the first origin component that yields entities is used.
                        if (toUpdateTransferedSelectionEntityList.Count != 0)
                            break;
                    }
                }
                // Nothing found for this component through any route: no entries and no list
                // changes.
                if (toUpdateTransferedSelectionEntityList.Count == 0)
                    return cadProperty;
            }
            else if (activeTransferList.ContainsKey(m_SolidWorksDoc.GetTitle()) && activeTransferList[m_SolidWorksDoc.GetTitle()] != null && activeTransferList[m_SolidWorksDoc.GetTitle()].ContainsKey(iComponent.Name2))
            {
                if (activeTransferList.ContainsKey(((IModelDoc2) iComponent.GetModelDoc2()).GetTitle()))
                {
                    if (activeTransferList[((IModelDoc2) iComponent.GetModelDoc2()).GetTitle()].Count != 0)
                    {
                        // Re-mapping is the same as in the first branch: model-level objects
                        // become origins, features are matched by name in iComponent, and solid
                        // bodies are resolved from ParentBodyId. The loop stops once anything is
                        // collected.
                        List<IComponent2> componentsFromOriginDocument = componentBodyHandler.GetComponentsFromOriginDocument(iComponent.GetModelDoc2() as IModelDoc2);
                        foreach (IComponent2 originComponent in componentsFromOriginDocument)
                        {
                            if (activeTransferList.ContainsKey(((IModelDoc2) iComponent.GetModelDoc2()).GetTitle()))
                            {
                                Dictionary<string, List<SelectionEntity>> componentTransferList = activeTransferList[((IModelDoc2) iComponent.GetModelDoc2()).GetTitle()];
                                List<SelectionEntity> aCopyOfTheSelectionList = selectionUtils.GetACopyOfTheSelectionList(componentTransferList[((IModelDoc2) iComponent.GetModelDoc2()).GetTitle()]);
                                if (aCopyOfTheSelectionList != null && aCopyOfTheSelectionList.Count != 0)
                                {
                                    foreach (SelectionEntity selectionEntity in aCopyOfTheSelectionList)
                                    {
                                        if (!selectionEntity.IsLoadedFromComponent)
                                        {
                                            if (selectionEntity.SelectionEntityObjectCurrentLevel != null)
                                            {
                                                byte[] currentLevelId = m_Modeldocextensions.GetPersistReference3(selectionEntity.SelectionEntityObjectCurrentLevel);
                                                selectionEntity.SelectionEntityOrigin = selectionEntity.SelectionEntityObjectCurrentLevel;
                                                selectionEntity.SelectionEntityObjectCurrentLevel = null;
                                                int errors;
                                                object parentObject = ((IModelDoc2) iComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(selectionEntity.ParentBodyId, out errors);
                                                if (parentObject is IFeature)
                                                {
                                                    string featureName = ((IFeature) parentObject).Name;
                                                    IFeature nextFeature = iComponent.FirstFeature();
                                                    while (nextFeature != null)
                                                    {
                                                        if (nextFeature.Name == featureName)
                                                        {
                                                            selectionEntity.ParentBodyId = m_Modeldocextensions.GetPersistReference3(nextFeature);
                                                            selectionEntity.SelectionEntityObjectCurrentLevel = nextFeature;
                                                            break;
                                                        }
                                                        nextFeature = nextFeature.GetNextFeature();
                                                    }
                                                }
                                            }
                                            else if (selectionEntity.SelectionEntityType == SelectionEntity.SOLIDBODY)
                                            {
                                                int errors;
                                                selectionEntity.SelectionEntityOrigin = ((IModelDoc2) iComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(selectionEntity.ParentBodyId, out errors);
                                            }
                                            toUpdateTransferedSelectionEntityList.Add(selectionEntity);
                                        }
                                    }
                                }
                            }
                            if (toUpdateTransferedSelectionEntityList.Count != 0)
                                break;
                        }
                    }
                }
            }
            // All body types of the component. These are the candidates for entity matching,
            // component selections and name-based body matching below.
            object bodiesInfo;
            object[] componentBodies = iComponent.GetBodies3((int) swBodyType_e.swAllBodies, out bodiesInfo);
            // Selection names are added to ignoredSelectionNames once one of their entities cannot be mapped
            // into this component; those names are then skipped entirely rather than reported as
            // not found.
            Dictionary<string, List<SelectionEntity>> _toUpdateDictionaryList = new Dictionary<string, List<SelectionEntity>>();
            List<string> ignoredSelectionNames = new List<string>();
            // Runs only for entities re-mapped above. Each one is given a current-level object
            // inside iComponent and a fresh EntityId from the assembly extension.
            if (toUpdateTransferedSelectionEntityList.Count != 0)
            {
                // Shared across all entities of this call, so successive "Solid Bodies" folder
                // entities take different bodies from the folder.
                List<IBody2> usedBodies = new List<IBody2>();
                EntityUtils.ClearCachedEntities();
                foreach (SelectionEntity selectionEntity in toUpdateTransferedSelectionEntityList)
                {
                    // Body origins are mapped to the matching body in the component. If that
                    // fails, the origin is looked up again from EntityId in the model document and
                    // mapped once more.
                    if (selectionEntity.SelectionEntityOrigin is IBody2)
                    {
                        selectionEntity.SelectionEntityObjectCurrentLevel = componentBodyHandler.GetCurrentLevelBodyFromOriginBody(selectionEntity.SelectionEntityOrigin as IBody2, iComponent);
                        if (selectionEntity.SelectionEntityObjectCurrentLevel == null)
                        {
                            int errors;
                            selectionEntity.SelectionEntityOrigin = ((IModelDoc2) iComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(selectionEntity.EntityId, out errors);
                            selectionEntity.SelectionEntityObjectCurrentLevel = componentBodyHandler.GetCurrentLevelBodyFromOriginBody(selectionEntity.SelectionEntityOrigin as IBody2, iComponent);
                        }
                        // A null persist reference means the body could not be placed in this
                        // component, so the whole selection name is ignored.
                        selectionEntity.EntityId = m_Modeldocextensions.GetPersistReference3(selectionEntity.SelectionEntityObjectCurrentLevel);
                        if (selectionEntity.EntityId == null && !ignoredSelectionNames.Contains(selectionEntity.ParentSelectionName))
                            ignoredSelectionNames.Add(selectionEntity.ParentSelectionName);
                    }
                    else if (selectionEntity.SelectionEntityOrigin is IFeature && ((IFeature) selectionEntity.SelectionEntityOrigin).Name == "Solid Bodies")
                    {
                        BodyFolder bodyFolder = ((IFeature) selectionEntity.SelectionEntityOrigin).GetSpecificFeature2() as BodyFolder;
                        object[] bodies = bodyFolder.GetBodies();
                        // The first folder entity always takes bodies[0]. Only folder entities add
                        // to usedBodies, so an empty list means none has been placed yet.
                        if (usedBodies.Count == 0)
                        {
                            selectionEntity.SelectionEntityOrigin = bodies[0];
                            usedBodies.Add(bodies[0] as IBody2);
                            selectionEntity.SelectionEntityObjectCurrentLevel = componentBodyHandler.GetCurrentLevelBodyFromOriginBody(selectionEntity.SelectionEntityOrigin as IBody2, iComponent);
                            selectionEntity.EntityId = m_Modeldocextensions.GetPersistReference3(selectionEntity.SelectionEntityObjectCurrentLevel);
                            if (selectionEntity.EntityId == null && !ignoredSelectionNames.Contains(selectionEntity.ParentSelectionName))
                                ignoredSelectionNames.Add(selectionEntity.ParentSelectionName);
                        }
                        else
                        {
                            // The first unused body is taken. When all are used, the entity keeps
                            // the folder as its origin and nothing is set.
                            foreach (IBody2 folderBody in bodies)
                            {
                                if (!usedBodies.Contains(folderBody))
                                {
                                    selectionEntity.SelectionEntityOrigin = folderBody;
                                    usedBodies.Add(folderBody);
                                    selectionEntity.SelectionEntityObjectCurrentLevel = componentBodyHandler.GetCurrentLevelBodyFromOriginBody(selectionEntity.SelectionEntityOrigin as IBody2, iComponent);
                                    selectionEntity.EntityId = m_Modeldocextensions.GetPersistReference3(selectionEntity.SelectionEntityObjectCurrentLevel);
                                    // As with bodies[0], a null EntityId marks the selection name
                                    // as ignored. A non-null result ends the search with the name
                                    // untouched.
                                    if (selectionEntity.EntityId != null || ignoredSelectionNames.Contains(selectionEntity.ParentSelectionName))
                                        break;
                                    ignoredSelectionNames.Add(selectionEntity.ParentSelectionName);
                                    break;
                                }
                            }
                        }
                    }
                    else if (!(selectionEntity.SelectionEntityOrigin is IFeature && ((IFeature) selectionEntity.SelectionEntityOrigin).Name != "Solid Bodies"))
                    {
                        if (componentBodies != null)
                        {
                            foreach (IBody2 componentBody in componentBodies)
                            {
                                // Each component body is tried until EntityUtils finds the
                                // origin's counterpart in it.
                                object currentLevelEntity = EntityUtils.GetCurrentLevelEntity(selectionEntity.SelectionEntityOrigin, componentBody, iComponent, m_SolidWorksDoc);
                                if (currentLevelEntity != null)
                                {
                                    selectionEntity.SelectionEntityObjectCurrentLevel = currentLevelEntity;
                                    // A successful match removes the name from ignoredSelectionNames again.
                                    // The name added by earlier failed bodies of the same entity,
                                    // or by earlier entities, is cleared, so the last matched
                                    // entity wins.
                                    if (!ignoredSelectionNames.Contains(selectionEntity.ParentSelectionName))
                                        break;
                                    ignoredSelectionNames.Remove(selectionEntity.ParentSelectionName);
                                    break;
                                }
                                // A body that does not contain the entity marks the name. If
                                // componentBodies is null, the entity is left unmapped and the
                                // name is not marked.
                                if (!ignoredSelectionNames.Contains(selectionEntity.ParentSelectionName))
                                    ignoredSelectionNames.Add(selectionEntity.ParentSelectionName);
                            }
                        }
                    }
                }
                // The re-mapped entities are regrouped by ParentSelectionName, which drives the
                // output loop.
                _toUpdateDictionaryList = this.GenerateSelectionNameSelectionEntities(toUpdateTransferedSelectionEntityList);
            }
            else
                _toUpdateDictionaryList = this.GenerateSelectionNameSelectionEntities(activeTransferList[m_SolidWorksDoc.GetTitle()][iComponent.Name2]);
            foreach (string key in _toUpdateDictionaryList.Keys)
            {
                // Ignored names produce nothing: no entry, and no mention in either the empty or
                // the found list.
                if (!ignoredSelectionNames.Contains(key))
                {
                    // Ids use the assembly title, not the component name. For example, assembly
                    // "Frame" and name "Holes" give "Frame.Holes" for every component.
                    string selectionId = m_SolidWorksDoc.GetTitle() + "." + key;
                    int selectionLevel = -1;
                    List<SelectionEntity> selectionEntityList = _toUpdateDictionaryList[key];
                    string selectionEntityTypeString = string.Empty;
                    bool isCurveSelection = false;
                    bool isComponentSelection = false;
                    bool isBodyFeatureSelection = false;
                    Dictionary<IBody2, List<SelectionEntity>> bodySelectionList = new Dictionary<IBody2, List<SelectionEntity>>();
                    Dictionary<AssocBodyMap, List<IEntity>> curveSelectionList = new Dictionary<AssocBodyMap, List<IEntity>>();
                    // The selection list may be replaced through ref, and the flag tells
                    // ProcessFaceEdgeVertexSelection whether to re-resolve persist references.
                    bool selectionListContainingFeaturesUpdated = selectionUtils.UpdateSelectionListThatContainsFeatureSelections(ref selectionEntityList, m_Modeldocextensions);
                    int selectionEntityType = selectionEntityList[0].SelectionEntityType;
                    foreach (SelectionEntity selectionEntity in selectionEntityList)
                    {
                        IBody2 iBody2 = null;
                        if (selectionEntityType == (int) swSelectType_e.swSelFACES || selectionEntityType == (int) swSelectType_e.swSelEDGES || selectionEntityType == (int) swSelectType_e.swSelVERTICES)
                        {
                            // The component name lets ProcessFaceEdgeVertexSelection keep entities
                            // that already belong to this component instead of looking them up
                            // again by EntityId.
                            if (!this.ProcessFaceEdgeVertexSelection(out selectionEntityTypeString, out isCurveSelection, bodySelectionList, curveSelectionList, selectionEntity, out iBody2, out selectionLevel, selectionListContainingFeaturesUpdated, iComponent.Name2))
                                continue;
                        }
                        else if (selectionEntityType == (int) swSelectType_e.swSelSOLIDBODIES || selectionEntityType == (int) swSelectType_e.swSelSURFACEBODIES)
                        {
                            this.ProcessBodySelection(out selectionEntityTypeString, out isBodyFeatureSelection, bodySelectionList, selectionEntity, out iBody2, out selectionLevel);
                        }
                        else
                        {
                            if (selectionEntityType == (int) swSelectType_e.swSelBODYFEATURES && selectionEntity.SelectionEntityObjectCurrentLevel is IFeature)
                            {
                                if (!this.ProcessFeatureSelection(out selectionEntityTypeString, out isCurveSelection, curveSelectionList, selectionEntity, out selectionLevel))
                                    continue;
                            }
                            else if (selectionEntityType == (int) swSelectType_e.swSelCOMPONENTS)
                                isComponentSelection = CustomSelections.ProcessComponentSelection(componentBodies, isComponentSelection, bodySelectionList, selectionEntity);
                        }
                        if (iBody2 != null || isCurveSelection || isComponentSelection)
                        {
                            if (!isBodyFeatureSelection && !isCurveSelection && !isComponentSelection && !bodySelectionList.ContainsKey(iBody2))
                                bodySelectionList.Add(iBody2, new List<SelectionEntity>() { selectionEntity });
                            else if (!isBodyFeatureSelection && !isCurveSelection && !isComponentSelection)
                                bodySelectionList[iBody2].Add(selectionEntity);
                        }
                    }
                    bool isSelectionFound = false;
                    // Only visible bodies are considered, and an entry is written only when a
                    // component body with the same name is found.
                    foreach (IBody2 body in bodySelectionList.Keys)
                    {
                        if (body.Visible)
                        {
                            IBody2 componentBody = body;
                            bool isBodyFound = false;
                            // A body without an assembly-level persist reference is matched to a
                            // component body by name only.
                            if (m_Modeldocextensions.GetPersistReference3(body) == null)
                            {
                                foreach (IBody2 candidateBody in componentBodies)
                                {
                                    if (candidateBody.Name == body.Name)
                                    {
                                        componentBody = candidateBody;
                                        isBodyFound = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                int errors = 0;
                                // Otherwise the body is first refreshed through a persist
                                // reference round trip in the assembly, then matched by name among
                                // the component's bodies.
                                componentBody = m_Modeldocextensions.GetObjectByPersistReference3(m_Modeldocextensions.GetPersistReference3(body), out errors) as IBody2;
                                foreach (IBody2 candidateBody in componentBodies)
                                {
                                    if (candidateBody.Name == componentBody.Name)
                                    {
                                        componentBody = candidateBody;
                                        isBodyFound = true;
                                        break;
                                    }
                                }
                            }
                            // The resolved component body feeds the AssocBodyMap lookup, while the
                            // original body stays the key into bodySelectionList.
                            if (isBodyFound)
                            {
                                isSelectionFound = true;
                                this.CreateEntitySelectionString(selectionEntityTypeString, bodySelectionList, body, componentBody, cadProperty, selectionId, key);
                            }
                        }
                    }
                    // In this path the component is passed on, so curve edges without a usable
                    // ModelName can be matched against the map's persist references inside the
                    // component's model. Each of the two lists guards only against its own
                    // duplicates, so over calls for several components one name can appear in
                    // both.
                    if (!CustomSelections.CreateCurveSelectionString(selectionEntityTypeString, curveSelectionList, isSelectionFound, iComponent, cadProperty, selectionId, key, selectionLevel))
                    {
                        if (!emptySelectionsInDocument.Contains(key))
                            emptySelectionsInDocument.Add(key);
                        CustomSelections.AppendSelectionNotFoundString(out selectionLevel, selectionEntityType);
                        cadProperty.AddSelection(selectionId, key, selectionLevel, null);
                    }
                    else if (!foundSelectionsInDocument.Contains(key))
                        foundSelectionsInDocument.Add(key);
                }
            }
            return cadProperty;
        }

        /// <summary>
        /// Groups entities by ParentSelectionName, in the order they appear in the list. Every
        /// entity needs a non-null ParentSelectionName, since a Dictionary key cannot be null.
        /// </summary>
        private Dictionary<string, List<SelectionEntity>> GenerateSelectionNameSelectionEntities(List<SelectionEntity> selectionsList)
        {
            Dictionary<string, List<SelectionEntity>> selectionNameSelectionEntities = new Dictionary<string, List<SelectionEntity>>();
            foreach (SelectionEntity selections in selectionsList)
            {
                if (!selectionNameSelectionEntities.ContainsKey(selections.ParentSelectionName))
                    selectionNameSelectionEntities.Add(selections.ParentSelectionName, new List<SelectionEntity>() { selections });
                else
                    selectionNameSelectionEntities[selections.ParentSelectionName].Add(selections);
            }
            return selectionNameSelectionEntities;
        }

        /// <summary>
        /// Resolves one face, edge or vertex entity, reports its body, level and type prefix, and
        /// files it under its body or under a curve map. It returns false when the entity must be
        /// skipped. componentName is empty in the part path.
        /// </summary>
        private bool ProcessFaceEdgeVertexSelection(out string selectionEntityTypeString, out bool isCurveSelection, Dictionary<IBody2, List<SelectionEntity>> bodySelectionList, Dictionary<AssocBodyMap, List<IEntity>> curveSelectionList, SelectionEntity selectionEntity, out IBody2 iBody, out int selectionLevel, bool isSelectionListContainingFeaturesUpdated, string componentName = "")
        {
            int errors = 0;
            isCurveSelection = false;
            // When the feature update already changed the list, the current-level objects are used
            // as they are.
            if (!isSelectionListContainingFeaturesUpdated)
            {
                object currentLevelObject;
                // In the assembly path, an entity that already belongs to the named component is
                // kept (currentLevelObject null means no change). One from another component is
                // looked up again by EntityId.
                if (componentName != string.Empty && selectionEntity.SelectionEntityObjectCurrentLevel != null && selectionEntity.SelectionEntityObjectCurrentLevel is IEntity)
                {
                    try
                    {
                        if (componentName != (((IEntity) selectionEntity.SelectionEntityObjectCurrentLevel).GetComponent() as IComponent2).Name2)
                            currentLevelObject = m_Modeldocextensions.GetObjectByPersistReference3(selectionEntity.EntityId, out errors);
                        else
                            currentLevelObject = null;
                    }
                    catch (Exception)
                    {
                        // An entity with no owning component gives a null component, and the
                        // resulting exception lands here, so the EntityId lookup is used instead.
                        currentLevelObject = m_Modeldocextensions.GetObjectByPersistReference3(selectionEntity.EntityId, out errors);
                    }
                }
                else
                    currentLevelObject = m_Modeldocextensions.GetObjectByPersistReference3(selectionEntity.EntityId, out errors);
                // On a failed lookup, the previous EntityId and current object stay in place.
                if (currentLevelObject != null)
                {
                    selectionEntity.EntityId = m_Modeldocextensions.GetPersistReference3(currentLevelObject);
                    selectionEntity.SelectionEntityObjectCurrentLevel = currentLevelObject;
                }
            }
            try
            {
                // Levels used throughout: vertex 0, edge 1, face 2, body 3. A vertex takes the
                // body of its first edge, so a vertex with no edges throws and the catch returns
                // false.
                if (selectionEntity.SelectionEntityObjectCurrentLevel is IVertex)
                {
                    object[] edges = ((IVertex) selectionEntity.SelectionEntityObjectCurrentLevel).GetEdges();
                    iBody = ((IEdge) edges[0]).GetBody();
                    selectionLevel = 0;
                    selectionEntityTypeString = "VertexSel:";
                }
                else if (selectionEntity.SelectionEntityObjectCurrentLevel is IFace2)
                {
                    iBody = ((IFace2) selectionEntity.SelectionEntityObjectCurrentLevel).GetBody();
                    selectionLevel = 2;
                    selectionEntityTypeString = "FaceSel:";
                }
                else if (selectionEntity.SelectionEntityObjectCurrentLevel is IEdge)
                {
                    iBody = ((IEdge) selectionEntity.SelectionEntityObjectCurrentLevel).GetBody();
                    selectionLevel = 1;
                    selectionEntityTypeString = "EdgeSel:";
                }
                else
                {
                    // Any other object, including null, is rejected. The out values are still set,
                    // as the compiler requires.
                    iBody = null;
                    selectionEntityTypeString = "FaceSel:";
                    selectionLevel = 2;
                    return false;
                }
            }
            catch (Exception)
            {
                // Any COM or cast failure while reading the body makes the caller skip this
                // entity.
                selectionEntityTypeString = string.Empty;
                selectionLevel = -1;
                iBody = null;
                return false;
            }
            // The entity's parent is resolved from ParentBodyId in the top document. A feature
            // parent marks a possible curve selection, and a non-feature parent means an ordinary
            // body.
            object parentObject = m_Modeldocextensions.GetObjectByPersistReference3(selectionEntity.ParentBodyId, out errors);
            if (parentObject is IFeature)
            {
                IFeature feature = (IFeature) m_Modeldocextensions.GetObjectByPersistReference3(selectionEntity.ParentBodyId, out errors);
                // A feature that is not shown rejects the entity only when no body was found for
                // it.
                if (feature.Visible != (int) swVisibilityState_e.swVisibilityStateShown && iBody == null)
                    return false;
                byte[] featureId = (byte[]) m_Modeldocextensions.GetPersistReference3(feature);
                // Only the six curve feature types set isCurveSelection. For other feature types
                // nothing is filed here, and the caller files the entity under iBody.
                isCurveSelection = this.ProcessCurveSelection(isCurveSelection, curveSelectionList, selectionEntity, featureId, feature.GetTypeName2());
            }
            else
            {
                // The entity is filed under its body here. The caller's own filing check then runs
                // as well for the same entity.
                if (!bodySelectionList.ContainsKey(iBody))
                    bodySelectionList.Add(iBody, new List<SelectionEntity>() { selectionEntity });
                else
                    bodySelectionList[iBody].Add(selectionEntity);
            }
            return true;
        }

        /// <summary>
        /// Handles a body-feature selection. It returns false only for a feature that is not shown,
        /// and true with level -1 and an empty type string for non-curve features, which add
        /// nothing.
        /// </summary>
        private bool ProcessFeatureSelection(out string selectionEntityTypeString, out bool isCurveSelection, Dictionary<AssocBodyMap, List<IEntity>> curveSelectionList, SelectionEntity selectionEntity, out int selectionLevel)
        {
            selectionEntityTypeString = string.Empty;
            isCurveSelection = false;
            IFeature feature = selectionEntity.SelectionEntityObjectCurrentLevel as IFeature;
            // Any visibility other than shown counts as hidden.
            if (feature.Visible != (int) swVisibilityState_e.swVisibilityStateShown)
            {
                selectionLevel = -1;
                return false;
            }
            // The feature's persist id selects its AssocBodyMap, so every segment of the curve
            // shares one map entry.
            byte[] featureId = (byte[]) m_Modeldocextensions.GetPersistReference3(feature);
            string typeName2 = feature.GetTypeName2();
            // The same six curve type names as in ProcessCurveSelection. A type added to one list
            // and not the other would make feature selections and edge selections on that curve
            // behave differently.
            if (typeName2 == "ImportedCurve" || typeName2 == "Helix" || (typeName2 == "3DSplineCurve" || typeName2 == "CurveInFile") || (typeName2 == "CompositeCurve" || typeName2 == "RefCurve"))
            {
                IReferenceCurve referenceCurve = (IReferenceCurve) feature.GetSpecificFeature2();
                referenceCurve.GetSegmentCount();
                object[] segments = (object[]) referenceCurve.GetSegments();
                // The map is looked up by feature id with no body argument.
                AssocBodyMap bodyAssocMap = this.m_AssocGlobalMap.getBodyAssocMap(null, this.m_Modeldocextensions, featureId, false);
                foreach (Edge edge in segments)
                {
                    if (!curveSelectionList.ContainsKey(bodyAssocMap))
                        curveSelectionList.Add(bodyAssocMap, new List<IEntity>() { edge as IEntity });
                    else
                        curveSelectionList[bodyAssocMap].Add(edge as IEntity);
                }
                // A curve is reported as edges: level 1 with the "EdgeSel:" prefix, whose
                // non-empty value lets CreateCurveSelectionString write the entry.
                selectionLevel = 1;
                selectionEntityTypeString = "EdgeSel:";
                isCurveSelection = true;
            }
            else
                selectionLevel = -1;
            return true;
        }

        /// <summary>
        /// Resolves a body selection. A plain body is left for the caller to file. A body produced
        /// by an ordinary feature is replaced by one face entity per face of that feature.
        /// </summary>
        private void ProcessBodySelection(out string selectionEntityTypeString, out bool isBodyFeatureSelection, Dictionary<IBody2, List<SelectionEntity>> bodySelectionList, SelectionEntity selectionEntity, out IBody2 iBody, out int selectionLevel)
        {
            int errors = 0;
            selectionEntityTypeString = string.Empty;
            // Defaults for a whole-body result. The empty prefix makes CreateEntitySelectionString
            // write a single body-level entry rather than labels.
            selectionLevel = 3;
            isBodyFeatureSelection = false;
            // The current object is refreshed through a persist reference round trip in this
            // document. If that fails, the stored EntityId is tried.
            iBody = m_Modeldocextensions.GetObjectByPersistReference3(m_Modeldocextensions.GetPersistReference3(selectionEntity.SelectionEntityObjectCurrentLevel), out errors) as IBody2;
            if (iBody == null)
                iBody = m_Modeldocextensions.GetObjectByPersistReference3(selectionEntity.EntityId, out errors) as IBody2;
            object parentObject = m_Modeldocextensions.GetObjectByPersistReference3(selectionEntity.ParentBodyId, out errors);
            // Body folders, weld members and non-feature parents stay whole-body selections.
            if (!(parentObject is IFeature) || (((IFeature) parentObject).GetSpecificFeature2() is BodyFolder || ((IFeature) parentObject).GetTypeName2() == "WeldMemberFeat"))
                return;
            IFeature iFeature = parentObject as IFeature;
            // The feature's faces replace the body. The face prefix and level 2 are set even if
            // the feature has no faces, but isBodyFeatureSelection becomes true only once a face
            // is filed.
            object[] faces = iFeature.GetFaces();
            selectionEntityTypeString = "FaceSel:";
            selectionLevel = 2;
            foreach (object obj in faces)
            {
                // Each new face entity is filed under its own body, so one feature that touches
                // several bodies spreads over several keys.
                SelectionEntity faceSelectionEntity = new SelectionEntity(m_Modeldocextensions.GetPersistReference3(obj));
                faceSelectionEntity.SelectionEntityType = SelectionEntity.FACE;
                faceSelectionEntity.SelectionEntityObjectCurrentLevel = obj;
                IBody2 body = ((IFace2) obj).GetBody() as IBody2;
                faceSelectionEntity.ParentBodyId = m_Modeldocextensions.GetPersistReference3(body);
                isBodyFeatureSelection = true;
                if (!bodySelectionList.ContainsKey(body))
                    bodySelectionList.Add(body, new List<SelectionEntity>() { faceSelectionEntity });
                else
                {
                    List<SelectionEntity> bodySelections = bodySelectionList[body];
                    bool isAlreadyAdded = false;
                    foreach (SelectionEntity existingSelection in bodySelections)
                    {
                        // Duplicates are found by comparing object references, so the same face
                        // object reached from two body selections is filed once.
                        if (existingSelection.SelectionEntityObjectCurrentLevel == faceSelectionEntity.SelectionEntityObjectCurrentLevel)
                        {
                            isAlreadyAdded = true;
                            break;
                        }
                    }
                    if (!isAlreadyAdded)
                        bodySelectionList[body].Add(faceSelectionEntity);
                }
            }
        }

        /// <summary>
        /// Files the component-selection entity under every body of the component and always
        /// returns true. componentBodies must not be null.
        /// </summary>
        private static bool ProcessComponentSelection(object[] componentBodies, bool isComponentSelection, Dictionary<IBody2, List<SelectionEntity>> bodySelectionList, SelectionEntity selectionEntity)
        {
            foreach (IBody2 key in componentBodies)
            {
                if (!bodySelectionList.ContainsKey(key))
                    bodySelectionList.Add(key, new List<SelectionEntity>() { selectionEntity });
                else
                    bodySelectionList[key].Add(selectionEntity);
            }
            isComponentSelection = true;
            return isComponentSelection;
        }

        /// <summary>
        /// Files a face, edge or vertex of a curve feature under that feature's AssocBodyMap. It
        /// returns the incoming flag unchanged for any other feature type.
        /// </summary>
        private bool ProcessCurveSelection(bool isCurveSelection, Dictionary<AssocBodyMap, List<IEntity>> curveSelectionList, SelectionEntity selectionEntity, byte[] virtualWireBodyId, string featureType)
        {
            if (featureType == "ImportedCurve" || featureType == "Helix" || (featureType == "3DSplineCurve" || featureType == "CurveInFile") || (featureType == "CompositeCurve" || featureType == "RefCurve"))
            {
                AssocBodyMap bodyAssocMap = this.m_AssocGlobalMap.getBodyAssocMap(null, this.m_Modeldocextensions, virtualWireBodyId, false);
                if (!curveSelectionList.ContainsKey(bodyAssocMap))
                    curveSelectionList.Add(bodyAssocMap, new List<IEntity>() { selectionEntity.SelectionEntityObjectCurrentLevel as IEntity });
                else
                    curveSelectionList[bodyAssocMap].Add(selectionEntity.SelectionEntityObjectCurrentLevel as IEntity);
                isCurveSelection = true;
            }
            // With the false passed in by ProcessFaceEdgeVertexSelection, the result is true only
            // for the six curve types.
            return isCurveSelection;
        }

        /// <summary>
        /// Writes at most one entry for one body. iBody is the key into bodySelectionList, and body
        /// chooses the AssocBodyMap. The two are the same object in the part path and can differ in
        /// the assembly path.
        /// </summary>
        private void CreateEntitySelectionString(string selectionEntityTypeString, Dictionary<IBody2, List<SelectionEntity>> bodySelectionList, IBody2 iBody, IBody2 body, CADProperty cadProperty, string selectionId, string selectionName)
        {
            int selectionLevel = -1;
            string docVirtualWireName = "";
            List<int> labels = new List<int>();
            // A non-empty prefix means face, edge or vertex labels are wanted. An empty prefix
            // means a whole-body entry.
            if (selectionEntityTypeString != string.Empty)
            {
                string bodyMinLabelType = this.m_AssocGlobalMap.getBodyAssocMap(body, this.m_Modeldocextensions, null, false).BodyMinLabelType;
                int bodyMinLabel = this.m_AssocGlobalMap.getBodyAssocMap(body, this.m_Modeldocextensions, null, false).BodyMinLabel;
                // The body name string has the form "BodyMin<type>$<label>". For example, type "X"
                // and label 7 give "BodyMinX$7".
                docVirtualWireName = string.Format("BodyMin{0}${1}", bodyMinLabelType, bodyMinLabel);
                AssocBodyMap bodyAssocMap = this.m_AssocGlobalMap.getBodyAssocMap(body, this.m_Modeldocextensions, null, false);
                List<string> addedLabels = new List<string>();
                bool isLabelFound = false;
                // Each entity's assembly- or part-level persist reference is compared byte by byte
                // with the ids of the matching kind in the body map. The first match gives its
                // label.
                foreach (SelectionEntity selectionEntity in bodySelectionList[iBody])
                {
                    if (selectionEntity.SelectionEntityObjectCurrentLevel is IEntity)
                    {
                        byte[] entityId = this.m_Modeldocextensions.GetPersistReference3(selectionEntity.SelectionEntityObjectCurrentLevel);
                        string labelString = string.Empty;
                        ByteArrayComparer byteArrayComparer = new ByteArrayComparer();
                        PersistentIdList<AssocEntity> persistentIdList = null;
                        // The level written is that of the last entity handled, so a group mixing
                        // kinds is reported at one level.
                        if (selectionEntity.SelectionEntityObjectCurrentLevel is IFace2)
                        {
                            persistentIdList = bodyAssocMap.Faces;
                            selectionLevel = 2;
                        }
                        else if (selectionEntity.SelectionEntityObjectCurrentLevel is IEdge)
                        {
                            persistentIdList = bodyAssocMap.Edges;
                            selectionLevel = 1;
                        }
                        else if (selectionEntity.SelectionEntityObjectCurrentLevel is IVertex)
                        {
                            persistentIdList = bodyAssocMap.Vertices;
                            selectionLevel = 0;
                        }
                        if (persistentIdList != null)
                        {
                            foreach (AssocEntity assocEntity in persistentIdList)
                            {
                                // Each label enters labels once, even when several entities share
                                // it.
                                if (byteArrayComparer.Equals(assocEntity.GetPersistentId(), entityId))
                                {
                                    int label = assocEntity.Label;
                                    if (!labels.Contains(label))
                                        labels.Add(label);
                                    labelString = assocEntity.Label.ToString();
                                    if (addedLabels.Count != 0 && addedLabels.Contains(labelString))
                                        break;
                                    addedLabels.Add(labelString);
                                    isLabelFound = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Nothing is written when none of the entities maps to a label.
                if (isLabelFound)
                {
                    cadProperty.AddSelection(selectionId, selectionName, selectionLevel, docVirtualWireName, labels);
                    return;
                }
            }
            else
            {
                // A body whose map label type is "Dummy" gets no entry.
                if (this.m_AssocGlobalMap.getBodyAssocMap(body, this.m_Modeldocextensions, null, false).BodyMinLabelType == "Dummy")
                    return;
                string bodyMinName = "BodyMin" + this.m_AssocGlobalMap.getBodyAssocMap(body, this.m_Modeldocextensions, null, false).BodyMinLabelType + "$" + this.m_AssocGlobalMap.getBodyAssocMap(body, this.m_Modeldocextensions, null, false).BodyMinLabel;
                // Sheet bodies are reported at face level (2) and all other body types at body
                // level (3).
                selectionLevel = body.GetType() == (int) swBodyType_e.swSheetBody ? 2 : 3;
                cadProperty.AddSelection(selectionId, selectionName, selectionLevel, bodyMinName);
            }
        }

        /// <summary>
        /// Writes one entry per curve label map, and returns true if anything was found before or
        /// during the call. Labels come from the edge's ModelName: for example "RENNETOR 12 x"
        /// becomes "12 x", then label 12. With an empty name, the edge is matched against the map's
        /// persist references inside the component.
        /// </summary>
        private static bool CreateCurveSelectionString(string selectionEntityTypeString, Dictionary<AssocBodyMap, List<IEntity>> curveSelectionList, bool isSelectionFound, IComponent2 iComponent, CADProperty cadProperty, string selectionId, string selectionName, int selectionLevel)
        {
            // Writes one entry per curve map when the prefix is set. A map whose edges yield no
            // label is still written, with an empty label list.
            foreach (AssocBodyMap assocBodyMap in curveSelectionList.Keys)
            {
                if (selectionEntityTypeString != string.Empty)
                {
                    string docVirtualWireName = "BodyMin" + assocBodyMap.BodyMinLabelType + "$" + assocBodyMap.BodyMinLabel;
                    List<int> labels = new List<int>();
                    foreach (IEntity entity in curveSelectionList[assocBodyMap])
                    {
                        // Any entity in any map makes the selection count as found, even if no
                        // label is parsed from it.
                        isSelectionFound = true;
                        string modelName = entity.ModelName.Replace("RENNETOR ", "");
                        if (modelName != "")
                        {
                            string labelText = modelName.Substring(0, modelName.IndexOf(" "));
                            int result = -1;
                            bool isParsed = Int32.TryParse(labelText, out result);
                            // Only names whose leading token parses as an integer add a label.
                            // Because & evaluates both sides, the Contains check runs with the
                            // zero that a failed parse leaves in result.
                            if (!labels.Contains(result) & isParsed)
                                labels.Add(result);
                        }
                        else if (modelName == "" && iComponent != null)
                        {
                            // Every labelled edge of the map is resolved in the component's model
                            // and compared by reference with the entity. This costs one lookup per
                            // map edge for each unnamed entity.
                            int errors = 0;
                            foreach (AssocEntity assocEntity in assocBodyMap.Edges)
                            {
                                object edgeObject = ((IModelDoc2) iComponent.GetModelDoc2()).Extension.GetObjectByPersistReference3(assocEntity.GetPersistentId(), out errors);
                                if (entity == edgeObject && !labels.Contains(assocEntity.Label))
                                    labels.Add(assocEntity.Label);
                            }
                        }
                    }
                    // The level comes from the caller and is the one reported for the last entity
                    // processed.
                    cadProperty.AddSelection(selectionId, selectionName, selectionLevel, docVirtualWireName, labels);
                }
            }
            // Returns the caller's flag when there are no curve maps, or when the prefix is empty.
            return isSelectionFound;
        }

        /// <summary>
        /// Only sets the level reported for a selection with no result. Without an argument the
        /// level is -1.
        /// </summary>
        private static void AppendSelectionNotFoundString(out int selectionLevel, int selectionEntityType = -1)
        {
            // For example, a component selection falls to the default case and gets -1, and a
            // solid-body selection gets 3.
            switch (selectionEntityType)
            {
                case (int) swSelectType_e.swSelSURFACEBODIES:
                    selectionLevel = 2;
                    break;
                case (int) swSelectType_e.swSelFACES:
                    selectionLevel = 2;
                    break;
                case (int) swSelectType_e.swSelEDGES:
                    selectionLevel = 1;
                    break;
                case (int) swSelectType_e.swSelVERTICES:
                    selectionLevel = 0;
                    break;
                default:
                    if (selectionEntityType == (int) swSelectType_e.swSelSOLIDBODIES)
                    {
                        selectionLevel = 3;
                        break;
                    }
                    selectionLevel = -1;
                    break;
            }
        }
    }
}
