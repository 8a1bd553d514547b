/*
 * Handles closing of the selections property manager page and its checkbox, keystroke, focus, help
 * and list box events. On OK the page's selections replace the transfer list of the active
 * document, custom selections are dropped, the material-selection setting is stored with a save
 * flag raised when it changed, and a transfer is requested; Cancel only drops custom selections
 * and also requests a transfer. The events share state fields: focus on the name box records which
 * list item is being edited, Enter or Tab then runs OnLostFocus, and a list selection change keeps
 * several items only when all their entities share one type.
 */
using System;
using System.Windows.Forms;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;


namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPageHandler : IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// Static, so callers without this handler instance can ask whether the page is open;
        /// OnClose clears the flag at its end.
        /// </summary>
        public static bool PMPageIsOpen()
        {
            return _PMPageIsOpen;
        }

        public void SetPMPageIsOpen(bool value)
        {
            _PMPageIsOpen = value;
        }

        public void OnClose(int Reason)
        {
            //if the okay button is pressed
            if (Reason == (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay)
            {
                //clear material selections
                _SwSelectionsHandler.ClearSelectionsTransferList(SwApp.ActiveDoc.GetTitle());
                // The list was cleared just before, so after this call the transfer list of the
                // active document holds only the page's current entries.
                _SelectionsPMPPage.AddToSelectionTransferList(_UserAddin);
                _SwSelectionsHandler.ClearCustomSelections(SwApp.ActiveDoc.GetTitle());
                // Marks the document dirty so the selections are saved with it, but only when the
                // handler reports that they must be saved.
                if (_SwSelectionsHandler.GetSaveSelectionsStatus(SwApp.ActiveDoc))
                {
                    (SwApp.ActiveDoc).SetSaveFlag();
                }
                Settings55.SettingsRW.GenerateMaterialSelections = _SelectionsPMPPage.GetGenerateMaterialSelectionsCheckBoxValue();
                // Only a document with a status recorded at load gets this check; for example
                // loaded true and the box now unchecked gives false != true, so the status is
                // saved in the file and the document is marked dirty.
                if ((_SwSelectionsHandler.LoadedMaterialStatus.ContainsKey(SwApp.ActiveDoc)) && (Settings55.SettingsRW.GenerateMaterialSelections != _SwSelectionsHandler.LoadedMaterialStatus[(SwApp.ActiveDoc)]))
                {
                    Settings55.SettingsRW.SaveMaterialStatusInSWFile = true;
                    (SwApp.ActiveDoc).SetSaveFlag();
                }
                // Recorded after the comparison above, so the next close compares against this
                // value.
                _SwSelectionsHandler.AddMaterialStatusToCurrentMaterialStatus(SwApp.ActiveDoc, _SelectionsPMPPage.GetGenerateMaterialSelectionsCheckBoxValue());

                Settings55.SettingsRW.TransferSelectionsToRENNETOR = true;
                isSelectionCanceled = false;

                #region Delete all stored models
                // Every open document, not just the active one, is removed from the loaded-model
                // list, with the active document passed along.
                foreach (IModelDoc2 modelDocument in SwApp.GetDocuments())
                {
                    _SwSelectionsHandler.DeleteModelDocFromLoadedModelDocList(modelDocument.GetTitle(), SwApp.ActiveDoc);
                }
                #endregion
                // When the one-window UI is active, its automation is told the selections changed.
                if (_UserAddin._ParameterAndSelectionsUI.OneWindowIsActive)
                {
                    _UserAddin.OneWindowAutomation.IsSelectionChanged = true;
                }
            }
            //if cancel button is pressed
            else if (Reason == (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Cancel)
            {
                // Cancel also sets TransferSelectionsToRENNETOR, so a transfer is still requested
                // after custom groups are discarded.
                isSelectionCanceled = true;

                //clear material selections
                _SwSelectionsHandler.ClearCustomSelections((SwApp.ActiveDoc).GetTitle());
                Settings55.SettingsRW.TransferSelectionsToRENNETOR = true;
            }
            // Runs for every close reason, including ones that are neither OK nor Cancel: the
            // model selection is cleared, the page is marked closed and EnableFlagAnalyze is set
            // to 1.
            SwApp.ActiveDoc.ClearSelection2(true);
            _PMPageIsOpen = false;
            _SwSelectionsTransferUI.CallbackHandler.EnableFlagAnalyze = 1;
        }

        public void OnCheckboxCheck(int Id, bool Checked)
        {
            // Only the generate-material checkbox is handled, and only when it becomes checked;
            // unchecking does nothing here.
            if (Id == _SelectionsPMPPage.GetGenerateMaterialSelectionsCheckBoxId())
            {
                if (Checked)
                {
                    int num = _SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount;
                    List<string> list = new List<string>();

                    IModelDoc2 modelDoc = SwApp.ActiveDoc;
                    // This generates the material groups only to learn their names, for an
                    // assembly once for each of its part components, as leaving the name box does.
                    // ClearSelectionList below discards them again.
                    IComponent2 rootComponent = modelDoc is AssemblyDoc ? modelDoc.ConfigurationManager.ActiveConfiguration.GetRootComponent3(true) : null;
                    // A document that is not an assembly gets a one-item list holding null, so the
                    // loop runs once for the document itself.
                    foreach (IComponent2 component in rootComponent != null ? zalvitia.SwUtils.GetChildComponents(rootComponent) : new List<IComponent2> { null })
                    {
                        _SwSelectionsHandler.GenerateMaterialSelections(component, modelDoc, null, 0);
                        // A document or component without materials gives no material selections.
                        if (_SwSelectionsHandler.MaterialSelections != null)
                            foreach (string selection in _SwSelectionsHandler.MaterialSelections.Keys)
                            {
                                // The lookbehind takes the text after the first '|' up to the next
                                // '|' or the end, so a key "abc|Steel|x" gives "Steel".
                                string selectionName = Regex.Match(selection, @"(?<=\|)([^\|]+)").ToString();
                                list.Add(selectionName);
                            }
                    }
                    // Each list entry that equals a generated material name shows a dialog, sets
                    // the duplicate flag and unchecks the box, so two clashes show two dialogs.
                    for (int i = 0; i < num; i++)
                    {
                        string txt = _SelectionsPMPPage._SelectionsList_PM_Listbox[(short)i];
                        if (list.Contains(txt))
                        {
                            _MaterialSelNameDuplicate = true;
                            OnSelectionNameErrorDialogBox(txt);
                            _SelectionsPMPPage._GenerateMaterialSelections_PM_CheckBox.Checked = false;
                        }
                    }
                    // Discards the groups generated above, which were made only to learn their
                    // names.
                    _SwSelectionsHandler.ClearSelectionList();
                }
            }

        }

        /// <summary>
        /// Interface members that this page does not use are left empty.
        /// </summary>
        public void OnNumberBoxTrackingCompleted(int Id, double value)
        {
        }

        public void OnComboboxEditChanged(int Id, string Text)
        {
        }

        public void OnComboboxSelectionChanged(int Id, int Item)
        {
        }

        public void OnGainedFocus(int Id)
        {
            if (Id == _SelectionsPMPPage.GetNewSelectionNameTextBoxID())
            {
                // This keeps the index of the first selected list item, which is taken as the name
                // being edited. With nothing selected it is -1.
                short[] selectedItems = _SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItems();
                // Stored so the rename run from OnLostFocus knows which entry to change.
                _OldSelectionNameListBoxID = selectedItems != null && selectedItems.Length > 0 ? selectedItems[0] : (short)-1;
                _ListBoxId = Id;
            }
        }

        public void OnGroupCheck(int Id, bool Checked)
        {
        }

        public void OnGroupExpand(int Id, bool Expanded)
        {
        }

        public bool OnHelp()
        {
            // Opens the help topic for this page and returns true.
            Communication.Communication.DocClient.DocRemoteClient.ShowHelp("livelinksolidworks_selections");
            return true;
        }

        /// <summary>
        /// Wparam holds Windows virtual-key codes: 13 Enter, 9 Tab, 46 Delete, 113 F2.
        /// </summary>
        public bool OnKeystroke(int Wparam, int Message, int Lparam, int Id)
        {
            //if enter key or tab is pressed
            if (Wparam == 13 || Wparam == 9)
            {
                //if the enter key was pressed in the new name selection textbox execute renaming
                if (Id == this._SelectionsPMPPage.GetNewSelectionNameTextBoxID())
                {
                    // Enter or Tab in the name box runs the same rename as leaving the box.
                    OnLostFocus(Id);
                }
                // After a rename, the tracked control is moved back from the name box to the
                // selections list.
                if (_ListBoxId == _SelectionsPMPPage.GetNewSelectionNameTextBoxID())
                {
                    _ListBoxId = _SelectionsPMPPage.GetSelectionListID();
                }

                // Enter and Tab return true; every other key falls through to false.
                return true;
            }
            //if delete key is pressed on the selections list
            else if (Wparam == 46 && Id == _SelectionsPMPPage.GetSelectionListID())
            {
                // The page removes the current entry and returns its name, which is then removed
                // from the stored list of the active document.
                string selectionNameToRemove = _SelectionsPMPPage.DeleteCurrentSelection();
                _SwSelectionsHandler.RemoveSelectionNameFromSelectionList((SwApp.ActiveDoc).GetTitle(), selectionNameToRemove);
            }
            //if F2 key is pressed on the selection name in the list
            else if (Wparam == 113 && Id == _SelectionsPMPPage.GetSelectionListID())
            {
                string textToChange = _SelectionsPMPPage.GetSelectionName();
                string changedText = "";
                _SelectionsPMPPage.EditSelectionName(textToChange);
                if (textToChange != "" && changedText != "")
                {
                    _SwSelectionsHandler.RenameSelection((SwApp.ActiveDoc).GetTitle(), textToChange, changedText);
                }
            }
            return false;
        }

        public void OnListboxSelectionChanged(int Id, int Item)
        {
            // An InvalidCastException from anywhere in this handler is swallowed, which can leave
            // the fields set above updated while the entity list is not.
            try
            {
                // Events from other list boxes are ignored.
                if (Id == _SelectionsPMPPage.GetSelectionListID())
                {
                    _ListBoxId = Id;

                    _NumberOfEntities = _SelectionsPMPPage.NumberOfEntities();
                    short[] _SelectedItems = _SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItems();
                    // With nothing selected it returns before the model selection is cleared or
                    // the entity list is filled.
                    if (_SelectedItems == null || _SelectedItems.Length == 0)
                        return;
                    //select multiple items
                    if (_SelectedItems.Length > 1)
                    {
                        // Checks every entity of every selected group against the type of the
                        // first entity found.
                        IModelDoc2 activeModelDoc = SwApp.ActiveDoc;
                        bool allItemsAreSameType = true;
                        int firstEntityType = -1;

                        // Only multiple selections allowed if all selectons are the same type
                        foreach (short IDselectedItem in _SelectedItems)
                        {
                            string _Selection = _SelectionsPMPPage._SelectionsList_PM_Listbox[IDselectedItem];
                            List<byte[]> bodyIdLists = _SwSelectionsHandler.GetBodyIdList(activeModelDoc.GetTitle(), _Selection);
                            if (bodyIdLists != null)
                            {
                                foreach (byte[] bodyId in bodyIdLists)
                                {
                                    // Empty body ids are skipped and never looked up.
                                    if (bodyId.Length == 0) { continue; }
                                    List<byte[]> entityIdList = _SwSelectionsHandler.GetEntityIdList(activeModelDoc.GetTitle(), _Selection, bodyId);

                                    foreach (byte[] entityId in entityIdList)
                                    {
                                        int retcode_id = 0;
                                        // Resolves the stored persistent id to a live object in
                                        // the active document.
                                        object _EntityToSelect = (SwApp.ActiveDoc).Extension.GetObjectByPersistReference3(entityId, out retcode_id);

                                        // The first entity sets the reference type; any different
                                        // type sets the flag, which breaks the entity, body and
                                        // item loops in turn.
                                        if (firstEntityType == -1)
                                        {
                                            firstEntityType = EntityTypeHandler.GetEntityType(_EntityToSelect);
                                        }
                                        else if (EntityTypeHandler.GetEntityType(_EntityToSelect) != firstEntityType)
                                        {
                                            allItemsAreSameType = false;
                                            break;
                                        }
                                    } // foreach entityId

                                    if (allItemsAreSameType == false) { break; } // foreach bodyId
                                } // foreach bodyId
                            }
                            if (allItemsAreSameType == false) { break; } // foreach IDselectedItem
                        }

                        // On a type clash every item is deselected and only the one named in
                        // _FirstSelectedSelection is selected again; for example a face group "A"
                        // selected alone, then an edge group "B" added, leaves only "A" selected,
                        // and the entity list is not refilled.
                        if (allItemsAreSameType == false)
                        {
                            foreach (short IDselectedItem in _SelectedItems)
                            {
                                _SelectionsPMPPage._SelectionsList_PM_Listbox.SetSelectedItem(IDselectedItem, false);
                            }

                            for (int i = 0; i < _SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount; i++)
                            {
                                if (_SelectionsPMPPage._SelectionsList_PM_Listbox[(short)i] == _FirstSelectedSelection)
                                {
                                    _SelectionsPMPPage._SelectionsList_PM_Listbox.SetSelectedItem((short)i, true);
                                    break;
                                }
                            }
                            return;
                        }
                    }
                    else
                    {
                        //needed to cancel multiple selction
                        _FirstSelectedSelection = _SelectionsPMPPage._SelectionsList_PM_Listbox[_SelectedItems[0]];
                    }

                    (SwApp.ActiveDoc).ClearSelection2(true);
                    // The selection is read again from the list box, so the entity list reflects
                    // exactly the items that stayed selected.
                    _SelectionsPMPPage.PopulateEntityListBox(_SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItems());
                    _SelectionsPMPPage.RemoveSelectionEntities();
                }
            }
            catch(InvalidCastException){}
        }
    }
}
