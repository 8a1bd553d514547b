/*
 * Handles every button press on the selections PropertyManager page. The pressed Id is compared
 * against each button ID from _SelectionsPMPPage in a fixed order, and the first match handles the
 * press and returns. The four filter buttons act as mutually exclusive toggles. The add, delete,
 * clear, merge and revert buttons change both the page's list box and the per-document selection
 * store in _SwSelectionsHandler, which is keyed by the active document's title. Each of these
 * branches then sets the document's save-selections status. The branches also share _ListBoxId and
 * _FirstSelectedSelection with the rest of the partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;


namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPageHandler : SolidWorks.Interop.swpublished.IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// Occurs when a PropertyManagerPageButton is pressed.
        /// </summary>
        public void OnButtonPress(int Id)
        {
            // When the object filter is switched on, the other three filter buttons are switched
            // off so only one filter applies at a time. Switching it off falls back to
            // AllFilterSelections. The boundary, edge and vertex blocks below follow the same
            // pattern.
            if (Id == _SelectionsPMPPage.GetObjectFilterButtonID())
            {
                if (_SelectionsPMPPage.GetFilterObjectButtonStatus())
                {
                    _SelectionsPMPPage.SetFilterBoundaryButtonStatus(false);
                    _SelectionsPMPPage.SetFilterEdgeButtonStatus(false);
                    _SelectionsPMPPage.SetFilterVertexButtonStatus(false);
                    _SelectionsPMPPage.ObjectFilterSelections();
                }
                else
                {
                    _SelectionsPMPPage.AllFilterSelections();
                }
                return;
            }

            // Boundary toggle: it clears the object, edge and vertex buttons before applying the
            // boundary filter.
            if (Id == _SelectionsPMPPage.GetBoundaryFilterButtonID())
            {
                if (_SelectionsPMPPage.GetFilterBoundaryButtonStatus())
                {
                    _SelectionsPMPPage.SetFilterObjectButtonStatus(false);
                    _SelectionsPMPPage.SetFilterEdgeButtonStatus(false);
                    _SelectionsPMPPage.SetFilterVertexButtonStatus(false);
                    _SelectionsPMPPage.BoundaryFilterSelections();
                }
                else
                {
                    _SelectionsPMPPage.AllFilterSelections();
                }
                return;
            }
            
            // Edge toggle: it clears the object, boundary and vertex buttons before applying the
            // edge filter.
            if (Id == _SelectionsPMPPage.GetEdgeFilterButtonID())
            {
                if (_SelectionsPMPPage.GetFilterEdgeButtonStatus())
                {
                    _SelectionsPMPPage.SetFilterObjectButtonStatus(false);
                    _SelectionsPMPPage.SetFilterBoundaryButtonStatus(false);
                    _SelectionsPMPPage.SetFilterVertexButtonStatus(false);
                    _SelectionsPMPPage.EdgeFilterSelections();
                }
                else
                {
                    _SelectionsPMPPage.AllFilterSelections();
                }
                return;
            }
            
            // Vertex toggle: it clears the object, boundary and edge buttons before applying the
            // vertex filter.
            if (Id == _SelectionsPMPPage.GetVertexButtonID())
            {
                if (_SelectionsPMPPage.GetFilterVertexButtonStatus())
                {
                    _SelectionsPMPPage.SetFilterObjectButtonStatus(false);
                    _SelectionsPMPPage.SetFilterBoundaryButtonStatus(false);
                    _SelectionsPMPPage.SetFilterEdgeButtonStatus(false);
                    _SelectionsPMPPage.VertexFilterSelections();
                }
                else
                {
                    _SelectionsPMPPage.AllFilterSelections();
                }
                return;
            }

            // Handle the case in which the user clicks the Add Selections button. 
            if (Id == _SelectionsPMPPage.GetAddSelectionsButtonID())
            {
                _SelectionsPMPPage.FillInNewSelectionName(false);
                // After the new name is filled in, _ListBoxId is reset to 0.
                _ListBoxId = 0;
                // Setting the status to true here matches the delete, clear and merge branches.
                // Revert is the only branch that sets it to false.
                _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
                return;
            }

            // Handle the case in which the user clicks the Delete Selections button. 
            if (Id == _SelectionsPMPPage.GetDeleteSelectionsButtonID())
            {
                // The name returned by the page's delete is reused to remove the same entry from
                // the handler's store under the document title. This keeps the list box and the
                // store in step.
                var name = _SelectionsPMPPage.DeleteCurrentSelection();
                _SwSelectionsHandler.RemoveSelectionNameFromSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), name);
                ((IModelDoc2)SwApp.ActiveDoc).ClearSelection2(true);
                // Once the last list entry is gone, the name textbox is blanked so it no longer
                // shows the deleted selection.
                if (_SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount == 0)
                {
                    _SelectionsPMPPage._SelectionName_PM_Textbox.Text = "";
                }
                _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
                return;
            }

            // Handle the case in which the user clicks the Clear Selections button.
            if (Id == _SelectionsPMPPage.GetClearSelectionsButtonID())
            {
                // The handler's store for this title is emptied first, and then the list box, the
                // model's current selection and the name textbox are reset to match.
                _SwSelectionsHandler.ClearCustomSelections(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
                _SelectionsPMPPage._SelectionsList_PM_Listbox.Clear();
                ((IModelDoc2)SwApp.ActiveDoc).ClearSelection2(true);
                _SelectionsPMPPage._SelectionName_PM_Textbox.Text = "";
                _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
                return;
            }

            // Handle the case in which the user clicks the Remove Entities button.
            if (Id == _SelectionsPMPPage.GetDeleteEntitiesButtonID())
            {
                // Remove Entities and Clear Entities differ only in the flag passed here. Neither
                // of them changes the save-selections status.
                _SelectionsPMPPage.RemoveSelectedEntitites(false);
                return;
            }
            
            // Handle the case in which the user clicks Clear Entities button.
            if (Id == _SelectionsPMPPage.GetClearEntitiesButtonID())
            {
                _SelectionsPMPPage.RemoveSelectedEntitites(true);
                return;
            }
            
            // Handle the case in which the user clicks the Merge Selections button. Must select two entities.
            if (Id == _SelectionsPMPPage.GetMergeSelectionsButtonID())
            {
                // The selected indices are cast to short[]. A null result or fewer than two
                // indices leaves everything unchanged.
                var selectedItems = (short[])_SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItems();
                if (selectedItems == null || selectedItems.Length < 2)
                {
                    return; // Don't do anything if less than two items are selected.
                }
                var mergedSelectionName = _SelectionsPMPPage.MergeSelections(selectedItems);
                // MergeSelections signals failure with an empty string, so nothing is added to the
                // list in that case.
                if (mergedSelectionName == string.Empty)
                {
                    return; // Failed to create merged selection, abort mission.
                }
                // The merged name is appended to the list, shown in the textbox and stored in
                // _FirstSelectedSelection.
                _SelectionsPMPPage.AddSelectionNamesToSelectionGUI(new List<string> { mergedSelectionName });
                _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
                _SelectionsPMPPage._SelectionName_PM_Textbox.Text = mergedSelectionName;
                _FirstSelectedSelection = mergedSelectionName;
                // The source items are deselected, and a linear scan then selects the first entry
                // whose text equals the merged name. For example, if items 0 and 2 were merged
                // into "X", both are deselected and only the index holding "X" ends up selected.
                foreach (var itemId in selectedItems)
                {
                    _SelectionsPMPPage._SelectionsList_PM_Listbox.SetSelectedItem(itemId, false);
                }
                for (var i = 0; i < _SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount; i++)
                {
                    if (_SelectionsPMPPage._SelectionsList_PM_Listbox[(short)i] == _FirstSelectedSelection)
                    {
                        _SelectionsPMPPage._SelectionsList_PM_Listbox.SetSelectedItem((short)i, true);
                        break;
                    }
                }
                return;
            }

            // Handle the case in which the user clicks the Revert to Saved button.
            if (Id == _SelectionsPMPPage.GetRevertToSavedButtonID())
            {
                // Material status is keyed by the document object rather than its title. If an
                // entry exists, the checkbox is restored and SaveMaterialStatusInSWFile is set to
                // false. This happens even when no selections were loaded.
                var doesDocumentHaveLoadedStates = _SwSelectionsHandler.LoadedMaterialStatus;
                if (doesDocumentHaveLoadedStates.ContainsKey((IModelDoc2)SwApp.ActiveDoc))
                {
                    _SelectionsPMPPage._GenerateMaterialSelections_PM_CheckBox.Checked =
                        _SwSelectionsHandler.LoadedMaterialStatus[(IModelDoc2)SwApp.ActiveDoc];
                    Settings55.SettingsRW.SaveMaterialStatusInSWFile = false;
                }
                
                var selectionStatuses = _SwSelectionsHandler.GetLoadedSelectionsList;
                // When nothing is loaded for this title, the method returns before the list or the
                // store is touched.
                if (selectionStatuses == null || !selectionStatuses.ContainsKey(((IModelDoc2)SwApp.ActiveDoc).GetTitle())) // nothing loaded
                    return;
                
                var activeSelectionNames = new List<string>();
                // documentDictionary maps names to lists of entries, each carrying
                // ParentSelectionName, ParentBodyId and EntityId.
                var documentDictionary = selectionStatuses[((IModelDoc2)SwApp.ActiveDoc).GetTitle()];
                
                // A part is reloaded only from the entry under its own title. A part without that
                // key fails this test, is not an assembly, and so reaches the final else and
                // returns.
                if (((IModelDoc2)SwApp.ActiveDoc).GetType() == (int)swDocumentTypes_e.swDocPART
                    && documentDictionary.ContainsKey(((IModelDoc2)SwApp.ActiveDoc).GetTitle()))
                {
                    var documentSelectionStatus = documentDictionary[((IModelDoc2)SwApp.ActiveDoc).GetTitle()];
                    
                    // The store is cleared before re-adding, so entries added since loading are
                    // dropped rather than merged in.
                    _SwSelectionsHandler.ClearCustomSelections(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
                    foreach (var selection in documentSelectionStatus)
                    {
                        _SwSelectionsHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selection.ParentSelectionName, selection.ParentBodyId, selection.EntityId);
                        // activeSelectionNames keeps each selection name once, in first-seen
                        // order. For example, entries A, A, B give the list [A, B].
                        if (!activeSelectionNames.Contains(selection.ParentSelectionName))
                        {
                            activeSelectionNames.Add(selection.ParentSelectionName);
                        }
                    }
                    // The dictionary is registered again in both the loaded list and the transfer
                    // list, with the flag set to false.
                    _SwSelectionsHandler.AddIModelDocSelectionsToLoadedSelectionsList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), documentDictionary, false);
                    _SwSelectionsHandler.AddIModelDocSelectionsToTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), documentDictionary, false);
                }
                else if (((IModelDoc2)SwApp.ActiveDoc).GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                {
                    // For an assembly, the entries under every key are flattened into the store
                    // with the same de-duplication of names.
                    _SwSelectionsHandler.ClearCustomSelections(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
                    foreach (var partName in documentDictionary.Keys)
                    {
                        foreach (var selection in documentDictionary[partName])
                        {
                            _SwSelectionsHandler.AddToSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), selection.ParentSelectionName, selection.ParentBodyId, selection.EntityId);
                            if (!activeSelectionNames.Contains(selection.ParentSelectionName))
                            {
                                activeSelectionNames.Add(selection.ParentSelectionName);
                            }
                        }
                    }

                    _SwSelectionsHandler.AddIModelDocSelectionsToLoadedSelectionsList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), documentDictionary, false);
                    _SwSelectionsHandler.AddIModelDocSelectionsToTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), documentDictionary, false);
                }
                else
                {
                    // Any other document type returns here, leaving the list and the store
                    // unchanged.
                    return;
                }
                // The list box, the model's selection and the textbox are reset before the names
                // are added back, so old entries never mix with the reloaded ones.
                _SelectionsPMPPage._SelectionsList_PM_Listbox.Clear();
                ((IModelDoc2)SwApp.ActiveDoc).ClearSelection2(true);
                _SelectionsPMPPage._SelectionName_PM_Textbox.Text = "";
                // Active transfer entries for the title are deleted after both lists were
                // re-registered above.
                _SwSelectionsHandler.DeleteSelectionsFromActiveTransferList(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
                _SelectionsPMPPage.AddSelectionNamesToSelectionGUI(activeSelectionNames);
                // After the list is refilled, its first selected index is read back. A value of -1
                // skips populating the entity list.
                var firstSelectedItem = (short[])_SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItems();
                if (firstSelectedItem[0] != -1)
                {
                    _SelectionsPMPPage.PopulateEntityListBox(new []{firstSelectedItem[0]});
                }
                // The status is set to false because the document now matches its loaded state.
                _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, false);
            }
        }
    }
}
