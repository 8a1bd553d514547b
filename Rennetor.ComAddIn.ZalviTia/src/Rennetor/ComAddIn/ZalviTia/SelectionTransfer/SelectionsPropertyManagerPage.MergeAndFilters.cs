/*
 * Edits and filters the named selection sets shown in the page's two list boxes, working through
 * the shared _SelectionHandler store keyed by the active document's title. Removal reads
 * SolidWorks objects from the selection manager and calls Select4 on each one. Merging first
 * checks that the chosen sets hold one entity type, then copies all their ids into a new set. The
 * three filter methods follow one pattern: remember the highlighted set name, clear the sets list,
 * and refill it with the names whose resolved persist references pass a test. They then highlight
 * that name again, or fall back to the first row and refresh the entity list through
 * PopulateEntityListBox.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rennetor.LiveLink;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPage : Form
    {
        /// <summary>
        /// There are two modes. With isClearingList false, only the rows picked in the entity list
        /// box are handled; with true, every object currently selected in the model is handled.
        /// Either way each object goes through Select4 with false and the shared SelectData, and
        /// the save status is set only once there is something to process.
        /// </summary>
        public void RemoveSelectedEntitites(bool isClearingList)
        {
            IModelDoc2 mActiveModel = SwApp.ActiveDoc;
            SelectionMgr mSelectionManager = mActiveModel.SelectionManager;
            SelectData selData = mSelectionManager.CreateSelectData();

            if (!isClearingList)
            {
                // These are the indices of the highlighted rows in the entity list box. Null or
                // empty means nothing was picked, so the method returns before touching the save
                // status.
                short[] rgw = (short[])_SelectionEntityList_PM_Selectionbox.GetSelectedItems();
                if (rgw == null || rgw.Length == 0)
                {
                    return;
                }
                _SelectionHandler.SetSaveSelectionsStatus(SwApp.ActiveDoc, true);
                List<object> swObjects = new List<object>();
                foreach (short t in rgw)
                {
                    // Each row is unhighlighted, and the value stored at that row is used as the
                    // index into the selection manager; mark -1 reads selections regardless of
                    // their mark.
                    _SelectionEntityList_PM_Selectionbox.SetSelectedItem(t, false);
                    int count =
                        _SelectionEntityList_PM_Selectionbox[t];
                    swObjects.Add(mSelectionManager.GetSelectedObject6(count, -1));
                }
                // Objects are gathered in a first pass and acted on in a second, so every index
                // read through GetSelectedObject6 refers to the selection as it stood before any
                // Select4 call changes it.
                foreach (object swObject in swObjects)
                {

                    // Only entities and components are handled, and any other selected object type
                    // is left as is. Components take the extra false argument of
                    // IComponent2.Select4.
                    if (swObject is IEntity)
                    {
                        (swObject as IEntity).Select4(false, selData);
                    }
                    else if (swObject is IComponent2)
                    {
                        (swObject as IComponent2).Select4(false, selData, false);
                    }
                }
            }
            else
            {
                // With nothing selected in the model there is nothing to clear, and the save
                // status stays unchanged.
                if (mSelectionManager.GetSelectedObjectCount2(-1) == 0) return;

                int entitiesCount = mSelectionManager.GetSelectedObjectCount2(-1);
                _SelectionHandler.SetSaveSelectionsStatus(SwApp.ActiveDoc, true);
                // The count is taken once before the loop, and index 1 is read on every pass
                // instead of i, so each pass works on whatever object is first in the selection at
                // that moment. With 3 selected objects the loop runs 3 times, reading index 1 each
                // time.
                for (int i = 1; i <= entitiesCount; i++)
                {
                    object swObject = mSelectionManager.GetSelectedObject6(1, -1);

                    if (swObject is IEntity)
                    {
                        (swObject as IEntity).Select4(false, selData);
                    }
                    else if (swObject is IComponent2)
                    {
                        (swObject as IComponent2).Select4(false, selData, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the new set's name, or an empty string when the chosen sets hold entities of
        /// more than one type. At least one index is needed, because the first chosen item names
        /// the result. The save status is set before the type check, so it is set even when no
        /// merge happens.
        /// </summary>
        public string MergeSelections(short[] selectedSelectionItems)
        {
            IModelDoc2 mActiveModel = SwApp.ActiveDoc;

            _SelectionHandler.SetSaveSelectionsStatus(mActiveModel, true);

            string mergedName = string.Empty;

            List<string> namesToMerge = new List<string>();
            bool canMergeGeometries = true;
            int stdEnitytype = -1;
            // Find out if all geometries are same type
            foreach (short item in selectedSelectionItems)
            {
                // Items are resolved to names, and a name already seen is skipped, so a set chosen
                // twice is neither checked nor copied twice.
                string selectionName = _SelectionsList_PM_Listbox[item];

                if (namesToMerge.Contains(selectionName)) continue;
                namesToMerge.Add(selectionName);

                // A null body list means the set has no stored data for this document, and such a
                // set adds nothing to the check or the merge.
                List<byte[]> bodyIds = _SelectionHandler.GetBodyIdList(mActiveModel.GetTitle(), selectionName);

                if (bodyIds == null) continue;

                foreach (byte[] item1 in bodyIds)
                {
                    // Empty body ids are skipped here and in the copy loop below, so they never
                    // reach GetEntityIdList or the merged set.
                    if (item1.Length == 0)
                    {
                        continue;
                    }
                    List<byte[]> entityIds = _SelectionHandler.GetEntityIdList(mActiveModel.GetTitle(), selectionName, item1);

                    int type = 0;
                    foreach (byte[] data in entityIds)
                    {
                        object retgeo = mActiveModel.Extension.GetObjectByPersistReference3(data, out type);
                        // The first resolved entity across all sets fixes the reference type, and
                        // the break then moves on to the next body without checking the rest of
                        // this one. For later bodies every entity is compared until one differs.
                        // Example: faces in the first set and an edge in the second set make
                        // canMergeGeometries false.
                        if (stdEnitytype == -1)
                        {
                            stdEnitytype = EntityTypeHandler.GetEntityType(retgeo);
                            break;
                        }
                        else if (EntityTypeHandler.GetEntityType(retgeo) != stdEnitytype)
                        {
                            canMergeGeometries = false;
                            break;
                        }
                    }
                    // A mismatch leaves the body loop here and the name loop just below, so no
                    // further lookups are made.
                    if (!canMergeGeometries) break;

                }
                if (!canMergeGeometries) break;
            }

            if (!canMergeGeometries)
            {
                return mergedName;
            }
            // The merged name is the first chosen item plus a suffix: for the items Holes and
            // Slots it is Holes.Merged. If every chosen set has a null body list, the name is
            // still returned even though nothing is stored under it.
            mergedName = _SelectionsList_PM_Listbox[selectedSelectionItems[0]] + ".Merged";

            foreach (string selItem2 in namesToMerge)
            {
                List<byte[]> bodyIds = _SelectionHandler.GetBodyIdList(mActiveModel.GetTitle(), selItem2);
                if (bodyIds == null) continue;

                foreach (byte[] item in bodyIds)
                {
                    if (item.Length == 0)
                    {
                        continue;
                    }
                    List<byte[]> entityIds = _SelectionHandler.GetEntityIdList(mActiveModel.GetTitle(), selItem2, item);

                    foreach (byte[] data in entityIds)
                    {
                        // Each entity id is stored under the merged name with the body id it came
                        // from, which keeps the body grouping of the source sets.
                        _SelectionHandler.AddToSelectionList(mActiveModel.GetTitle(), mergedName, item, data);
                    }
                }
            }

            return mergedName;
        }

        /// <summary>
        /// Rebuilds the sets list with every name from both the selection list and the transfer
        /// selection list, keeping only the first occurrence of each name.
        /// </summary>
        public void AllFilterSelections()
        {
            IModelDoc2 mActiveModel = SwApp.ActiveDoc;
            string moduleName = mActiveModel.GetTitle();
            _SelectionHandler.GetSelectionTransferListForSelectionsGUI(mActiveModel.GetTitle());

            // Remember current active item
            string activeItem = string.Empty;
            // Only the first highlighted name is remembered. It is matched again by its text after
            // the rebuild, because row indices change once the list is cleared.
            if (_SelectionsList_PM_Listbox.GetSelectedItemsCount() > 0)
            {
                short selItem = ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0];
                activeItem = _SelectionsList_PM_Listbox[selItem];
            }
            _SelectionsList_PM_Listbox.Clear();
            bool reselectActive = false;

            List<string> namesAdded = new List<string>();

            List<CADSelectionHandler.SelectionsHandler> transferListItems = _SelectionHandler.RetrieveSelectionList(mActiveModel.GetTitle());

            foreach (CADSelectionHandler.SelectionsHandler item in transferListItems)
            {
                foreach (string selItem in item._BodyIdSelectionList.Keys)
                {
                    if (!namesAdded.Contains(selItem))
                    {
                        // This inner loop runs only when the name has at least one body entry, so
                        // a name with an empty body list is not shown. The repeated Contains check
                        // lets only the first entry add the name.
                        foreach (CADSelectionHandler.BodyIDSelectionHandler selItem2 in item._BodyIdSelectionList[selItem])
                        {
                            if (!namesAdded.Contains(selItem))
                            {
                                namesAdded.Add(selItem);
                                _SelectionsList_PM_Listbox.AddItems(selItem);
                                if (activeItem == selItem) reselectActive = true;
                            }
                        }
                    }
                }
            }
            // The transfer list may be null, in which case it is skipped. Names already added from
            // the selection list are not repeated.
            List<CADSelectionHandler.SelectionsHandler> transferListItems2 = _SelectionHandler.RetrieveTransferSelectionList(mActiveModel.GetTitle());

            if (transferListItems2 != null)
            {
                foreach (CADSelectionHandler.SelectionsHandler item in transferListItems2)
                {
                    foreach (string selItem in item._BodyIdSelectionList.Keys)
                    {
                        if (!namesAdded.Contains(selItem))
                        {
                            foreach (CADSelectionHandler.BodyIDSelectionHandler selItem2 in item._BodyIdSelectionList[selItem])
                            {
                                if (!namesAdded.Contains(selItem))
                                {
                                    namesAdded.Add(selItem);
                                    _SelectionsList_PM_Listbox.AddItems(selItem);
                                    if (activeItem == selItem) reselectActive = true;
                                }
                            }
                        }
                    }
                }
            }

            // When the remembered name is gone or nothing was highlighted, the model selection is
            // cleared, and the first row, if any, is highlighted and its entities loaded. An empty
            // list leaves nothing highlighted.
            if (!reselectActive)
            {
                // Select first item
                mActiveModel.ClearSelection2(true);
                if (_SelectionsList_PM_Listbox.ItemCount != 0)
                {
                    _SelectionsList_PM_Listbox.SetSelectedItem(0, true);
                    activeItem = _SelectionsList_PM_Listbox[0];
                    PopulateEntityListBox(new short[1] { 0 });
                }
            }
            else
            {
                // Names in the rebuilt list are unique, so this highlights exactly one row. This
                // branch neither reloads the entity list nor clears the model selection.
                for (short ii = 0; ii < _SelectionsList_PM_Listbox.ItemCount; ii++)
                {
                    if (_SelectionsList_PM_Listbox[ii] == activeItem)
                    {
                        _SelectionsList_PM_Listbox.SetSelectedItem(ii, true);
                    }
                }
            }
        }

        /// <summary>
        /// Lists only the sets that hold at least one component, solid body, surface body or
        /// component-pattern feature, judged by resolving their stored persist references in the
        /// active document.
        /// </summary>
        public void ObjectFilterSelections()
        {
            IModelDoc2 mActiveModel = SwApp.ActiveDoc;
            string moduleName = mActiveModel.GetTitle();
            string activeItem = string.Empty;
            _SelectionHandler.GetSelectionTransferListForSelectionsGUI(mActiveModel.GetTitle());

            // Remember current active item
            if (_SelectionsList_PM_Listbox.GetSelectedItemsCount() > 0)
            {
                short selItem = ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0];
                activeItem = _SelectionsList_PM_Listbox[selItem];
            }

            _SelectionsList_PM_Listbox.Clear();
            bool reselectActive = false;

            List<string> namesAdded = new List<string>();

            ComponentBodyHandler compOriginBodyHandler = null;
            // The body-to-component helper is built only for assemblies, from
            // GetComponents(false), which returns components at every level rather than only the
            // top level.
            if (mActiveModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                compOriginBodyHandler = new ComponentBodyHandler(((AssemblyDoc)mActiveModel).GetComponents(false) as object[]);
            }

            List<CADSelectionHandler.SelectionsHandler> transferList =
                    _SelectionHandler.RetrieveSelectionList(mActiveModel.GetTitle());

            foreach (CADSelectionHandler.SelectionsHandler selOuter in transferList)
            {
                foreach (string selName in selOuter._BodyIdSelectionList.Keys)
                {
                    if (namesAdded.Contains(selName)) continue;
                    bool breakLoops = false;

                    // The keys of each entity dictionary are body or component ids, and each key
                    // maps to the entity ids stored under it.
                    foreach (CADSelectionHandler.BodyIDSelectionHandler selMiddle in selOuter._BodyIdSelectionList[selName])
                    {
                        // Body Id = Component Id
                        foreach (byte[] selEntityId in selMiddle.EntityIdSelectionDictionary.Keys)
                        {
                            foreach (byte[] itemIds in selMiddle.EntityIdSelectionDictionary[selEntityId])
                            {
                                int componenttype = -1;
                                // Each stored entity id is resolved in the active document. A
                                // reference that no longer resolves gives null and does not count.
                                object retItem = mActiveModel.Extension.GetObjectByPersistReference3(itemIds, out componenttype);

                                // In an assembly, when the key id does not resolve at assembly
                                // level, the entity's body leads to its owning component. The key
                                // is then resolved inside that component's own document and passed
                                // with the component to GetCurrentLevelBodyFromOriginBody.
                                if (compOriginBodyHandler != null && mActiveModel.Extension.GetObjectByPersistReference3(selEntityId, out componenttype) == null)
                                {
                                    if (retItem is IEntity)
                                    {
                                        IBody2 swBody = EntityUtils.GetBodyFromIEntity(retItem as IEntity) as IBody2;
                                        IComponent2 compVal = compOriginBodyHandler.GetComponentFromBody(swBody);
                                        compOriginBodyHandler.GetCurrentLevelBodyFromOriginBody(((ModelDoc2)compVal.GetModelDoc2()).Extension.GetObjectByPersistReference3(selEntityId, out componenttype) as IBody2, compVal);
                                    }
                                }

                                if (retItem != null)
                                {

                                    int gType = EntityTypeHandler.GetEntityType(retItem);
                                    // A qualifying type ends the search for this name, because one
                                    // match is enough to list the whole set. Example: a set with
                                    // ten faces and one solid body is listed, while a set of faces
                                    // only is not.
                                    if (gType == SelectionEntity.COMPONENT ||
                                        gType == SelectionEntity.SOLIDBODY ||
                                        gType == SelectionEntity.SURFACEBODY ||
                                        gType == SelectionEntity.BODYFEATURE)
                                    {
                                        // A body feature counts only when it is a component
                                        // pattern. One that is an entity of another select type is
                                        // skipped with continue, which moves on to the next entity
                                        // id; one that is not an IEntity is kept.
                                        if (gType == SelectionEntity.BODYFEATURE)
                                        {
                                            IEntity ent2 = retItem as IEntity;
                                            if (ent2 != null && ent2.GetType() != (int)swSelectType_e.swSelCOMPPATTERN) continue;
                                        }
                                        namesAdded.Add(selName);
                                        _SelectionsList_PM_Listbox.AddItems(selName);
                                        if (activeItem == selName) reselectActive = true;
                                        // breakLoops carries the match out through the enclosing
                                        // entity-id and body loops, so the name is added once and
                                        // the next name is examined.
                                        breakLoops = true;
                                        break;
                                    }
                                }
                            }
                            if (breakLoops) break;
                        }
                        if (breakLoops) break;
                    }
                }
            }

            // Update listbox items
            if (reselectActive)
            {
                // This is the same restore step as in AllFilterSelections: highlight the
                // remembered name again, or else clear the model selection and fall back to the
                // first row.
                for (short ii = 0; ii < _SelectionsList_PM_Listbox.ItemCount; ii++)
                {
                    if (_SelectionsList_PM_Listbox[ii] == activeItem)
                    {
                        _SelectionsList_PM_Listbox.SetSelectedItem(ii, true);
                    }
                }
            }
            else
            {
                // Select first item
                mActiveModel.ClearSelection2(true);
                if (_SelectionsList_PM_Listbox.ItemCount != 0)
                {
                    _SelectionsList_PM_Listbox.SetSelectedItem(0, true);
                    activeItem = _SelectionsList_PM_Listbox[0];
                    PopulateEntityListBox(new short[1] { 0 });
                }
            }
        }

        /// <summary>
        /// Lists only the sets that hold at least one face, or a body feature that is neither a
        /// component pattern nor one of the curve feature types named below. The walk over the
        /// stored ids and the restore step match ObjectFilterSelections.
        /// </summary>
        public void BoundaryFilterSelections()
        {

            IModelDoc2 mActiveModel = SwApp.ActiveDoc;
            string moduleName = mActiveModel.GetTitle();
            string activeItem = string.Empty;
            _SelectionHandler.GetSelectionTransferListForSelectionsGUI(mActiveModel.GetTitle());

            // Remember current active item
            if (_SelectionsList_PM_Listbox.GetSelectedItemsCount() > 0)
            {
                short selItem = ((short[])_SelectionsList_PM_Listbox.GetSelectedItems())[0];
                activeItem = _SelectionsList_PM_Listbox[selItem];
            }

            _SelectionsList_PM_Listbox.Clear();

            ComponentBodyHandler compOriginBodyHandler = null;
            if (mActiveModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                compOriginBodyHandler = new ComponentBodyHandler(((AssemblyDoc)mActiveModel).GetComponents(false) as object[]);
            }

            List<CADSelectionHandler.SelectionsHandler> transferList =
                    _SelectionHandler.RetrieveSelectionList(mActiveModel.GetTitle());
            bool reselectActive = false;
            List<string> namesAdded = new List<string>();

            foreach (CADSelectionHandler.SelectionsHandler selOuter in transferList)
            {
                foreach (string selName in selOuter._BodyIdSelectionList.Keys)
                {
                    if (namesAdded.Contains(selName)) continue;

                    bool breakLoops = false;

                    foreach (CADSelectionHandler.BodyIDSelectionHandler selMiddle in selOuter._BodyIdSelectionList[selName])
                    {
                        // Body Id = Component Id
                        foreach (byte[] selEntityId in selMiddle.EntityIdSelectionDictionary.Keys)
                        {
                            foreach (byte[] itemIds in selMiddle.EntityIdSelectionDictionary[selEntityId])
                            {
                                int componenttype = -1;
                                object retItem = mActiveModel.Extension.GetObjectByPersistReference3(itemIds, out componenttype);


                                // This is the same assembly-level component lookup as in
                                // ObjectFilterSelections.
                                if (compOriginBodyHandler != null && mActiveModel.Extension.GetObjectByPersistReference3(selEntityId, out componenttype) == null)
                                {
                                    if (retItem is IEntity)
                                    {
                                        IBody2 swBody = EntityUtils.GetBodyFromIEntity(retItem as IEntity) as IBody2;
                                        IComponent2 compVal = compOriginBodyHandler.GetComponentFromBody(swBody);
                                        compOriginBodyHandler.GetCurrentLevelBodyFromOriginBody(((ModelDoc2)compVal.GetModelDoc2()).Extension.GetObjectByPersistReference3(selEntityId, out componenttype) as IBody2, compVal);
                                    }
                                }

                            

                                // Faces qualify directly, while body features must first pass the
                                // exclusion test below.
                                if (retItem != null && (EntityTypeHandler.GetEntityType(retItem) == SelectionEntity.FACE ||
                                    EntityTypeHandler.GetEntityType(retItem) == SelectionEntity.BODYFEATURE))
                                {
                                    // A body feature is excluded when it is a component pattern or
                                    // when its GetTypeName2 value is one of the listed curve
                                    // feature names, so component patterns are treated the
                                    // opposite way from ObjectFilterSelections. continue moves on
                                    // to the next entity id of the same set.
                                    if (EntityTypeHandler.GetEntityType(retItem) == SelectionEntity.BODYFEATURE)
                                    {
                                        string typeName = (retItem as IFeature).GetTypeName2();
                                        IEntity ent2 = retItem as IEntity;
                                        if ((ent2 != null && ent2.GetType() == (int) swSelectType_e.swSelCOMPPATTERN)
                                            || typeName == "ImportedCurve"
                                            || typeName == "Helix"
                                            || typeName == "3DSplineCurve"
                                            || typeName == "CurveInFile"
                                            || typeName == "CompositeCurve"
                                            || typeName == "RefCurve"
                                            ) continue;
                                    }
                                    // The first qualifying entity adds the name and breaks out of
                                    // all three loops.
                                    namesAdded.Add(selName);
                                    _SelectionsList_PM_Listbox.AddItems(selName);
                                    if (activeItem == selName) reselectActive = true;
                                    breakLoops = true;
                                    break;
                                }
                            }
                            if (breakLoops) break;
                        }
                        if (breakLoops) break;
                    }
                }
            }

            // Update listbox items
            if (reselectActive)
            {
                // Highlight the remembered name again, matching it by text.
                for (short ii = 0; ii < _SelectionsList_PM_Listbox.ItemCount; ii++)
                {
                    if (_SelectionsList_PM_Listbox[ii] == activeItem)
                    {
                        _SelectionsList_PM_Listbox.SetSelectedItem(ii, true);
                    }
                }
            }
            else
            {
                // Select first item
                mActiveModel.ClearSelection2(true);
                // For the fallback, the first row is highlighted and PopulateEntityListBox is
                // given index 0 so the entity list shows that set.
                if (_SelectionsList_PM_Listbox.ItemCount != 0)
                {
                    _SelectionsList_PM_Listbox.SetSelectedItem(0, true);
                    activeItem = _SelectionsList_PM_Listbox[0];
                    PopulateEntityListBox(new short[1] { 0 });
                }
            }
        }
    }
}
