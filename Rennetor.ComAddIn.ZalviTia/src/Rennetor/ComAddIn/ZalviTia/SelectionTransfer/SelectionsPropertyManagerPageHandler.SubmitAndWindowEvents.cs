/*
 * Handles the SolidWorks property page events for named selections: accepting submitted geometry,
 * opening a right-click menu on the selection list, and carrying out that menu's add, delete,
 * clear and merge actions. Selection data lives in the selections handler's active transfer list,
 * keyed first by document title and then by a key whose value is a list of entities. Each entity
 * records the name of the selection it belongs to. Every menu action that changes the list flags
 * the active document's selections as needing a save. The fields are static, so their values are
 * shared by all instances of the handler.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Rennetor.LiveLink;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using System.Drawing;


namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPageHandler : IPropertyManagerPage2Handler9
    {
        static private bool _PMPageIsOpen = false;
        public static string _NewSelectionNameListBox = "";
        public static string _OldSelectionNameListBox = "";
        public static short _OldSelectionNameListBoxID = 0;
        public static bool _MaterialSelNameDuplicate = false;
        private static List<IComponent2> _ListOfComponents = null;


        #region Helper Functions
        /// <summary>
        /// Returns true if any entity in the document's transfer list belongs to the named
        /// selection and is either migrated or merged, or has a non-null, non-empty
        /// linked-selection list. An entity whose linked list is empty and that is not migrated
        /// passes the outer test but fails the inner one, so it does not count. The method returns
        /// false when the document has no entry in the list.
        /// </summary>
        private bool GetIfSelectionHasLinkedOrMigratedSelectionEntities(string selectionName, string docName)
        {
            Dictionary<string, List<SelectionEntity>> selectionList = null;
            // The ContainsKey check keeps the dictionary lookup from throwing when the document
            // has no stored selections.
            if (_SwSelectionsHandler.GetActiveTransferList != null && _SwSelectionsHandler.GetActiveTransferList.Keys.Count != 0 && _SwSelectionsHandler.GetActiveTransferList.ContainsKey(docName))
            {
                selectionList = _SwSelectionsHandler.GetActiveTransferList[docName]; ;
            }

            if (selectionList != null)
            {
                foreach (string key in selectionList.Keys)
                {
                    foreach (SelectionEntity selEnt in selectionList[key])
                    {
                        if (selEnt.ParentSelectionName == selectionName)
                        {
                            if (selEnt.GetLinkedSelections != null || selEnt.IsMigratedOrMerged)
                            {
                                if (selEnt.GetLinkedSelections == null || selEnt.GetLinkedSelections.Count != 0 || selEnt.IsMigratedOrMerged)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }


            return false;
        }

        #endregion
        #region IPropertyManagerPage2Handler9 events

        public void OnSliderPositionChanged(int Id, double Value)
        {
        }

        public void OnSliderTrackingCompleted(int Id, double Value)
        {
        }

        /// <summary>
        /// The first submission into the geometric-entities list sets that list's selection filters
        /// from the submitted type. The method always returns true, so SolidWorks always accepts
        /// the selection.
        /// </summary>
        public bool OnSubmitSelection(int Id, object Selection, int SelType, ref string ItemText)
        {
            if (Id == _SelectionsPMPPage.GetGeometricEntitiesListID() && !_SelectionsPMPPage.IsSelectionTypeSet)
            {
                _SelectionsPMPPage.SetGeometricEntitiesSelectionFilters(SelType);
            }

            // While the page is filling the entity list itself, the method returns before doing
            // the lookup, so the update flag is left untouched.
            if (_SelectionsPMPPage._IsUpdatingSelectionEntities)
                return true;

            string currentDocName = ((IModelDoc2)SwApp.ActiveDoc).GetTitle();
            string CurrentSelectionName = string.Empty;
            // GetSelectedItems is only read when the list has items. If nothing is selected, the
            // name stays empty and is compared as an empty string below.
            short[] selectedSelectionItems = _SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount != 0 ? (short[])_SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItems() : null;
            if (selectedSelectionItems != null && selectedSelectionItems.Length != 0)
                CurrentSelectionName = _SelectionsPMPPage._SelectionsList_PM_Listbox[selectedSelectionItems[0]];

            Dictionary<string, List<SelectionEntity>> selectionList = null;
            if (_SwSelectionsHandler.GetActiveTransferList != null && _SwSelectionsHandler.GetActiveTransferList.Keys.Count != 0 && _SwSelectionsHandler.GetActiveTransferList.ContainsKey(currentDocName))
            {
                selectionList = _SwSelectionsHandler.GetActiveTransferList[currentDocName];
                bool foundSelectionsToUpdate = false;
                foreach (string key in selectionList.Keys)
                {
                    foreach (SelectionEntity selEnt in selectionList[key])
                    {
                        if (selEnt.ParentSelectionName == CurrentSelectionName)
                        {
                            // The == on object compares references, so a match needs the exact COM
                            // object that was submitted and not merely equal geometry.
                            if (selEnt.IsLoadedFromComponent && selEnt.SelectionEntityObjectCurrentLevel == Selection)
                            {
                                foundSelectionsToUpdate = true;
                                // This break only leaves the inner loop, and the outer loop keeps
                                // scanning. The result is the same because the flag is only ever
                                // set to true.
                                break;
                            }
                        }
                    }
                }
                // The update flag is cleared here but never set. It is also left as it was when
                // the document has no transfer-list entry.
                if (!foundSelectionsToUpdate)
                    _SelectionsPMPPage._UpdateEntityListFlag = false;
            }
            return true;
        }

        public bool OnTabClicked(int Id)
        {
            return true;
        }

        public void OnTextboxChanged(int Id, string Text)
        {
        }

        public void OnUndo()
        {
        }

        public void OnWhatsNew()
        {
        }

        /// <summary>
        /// Only the selection list opens the menu. The menu is placed from the current screen mouse
        /// position, offset by 20 and 10 pixels, rather than from PosX and PosY.
        /// </summary>
        public void OnListboxRMBUp(int Id, int PosX, int PosY)
        {
            if (Id == _SelectionsPMPPage.GetSelectionListID())
            {
                Point ptScreen = System.Windows.Forms.Control.MousePosition;
                // Delete is disabled when no selection name is current, so the delete branch below
                // always has a name to remove.
                if (_SelectionsPMPPage.GetSelectionName() == "")
                    deleteToolStripMenuItem.Enabled = false;
                else
                    deleteToolStripMenuItem.Enabled = true;

                contextMenuStrip1.Show(ptScreen.X + 20, ptScreen.Y + 10);
            }
        }

        public int OnWindowFromHandleControlCreated(int Id, bool Status)
        {
            return -1;
        }

        #endregion
        #region RMB Events

        /// <summary>
        /// The menu action is chosen by comparing the clicked item's text with the stored label
        /// strings. A label that matches none of them does nothing.
        /// </summary>
        void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem Item = e.ClickedItem;

            if (Item.Text == addVar)
            {
                _SelectionsPMPPage.FillInNewSelectionName(false);
                // After a new name is filled in, the stored list-box id is reset to 0.
                _ListBoxId = 0;
                _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
                return;
            }

            if (Item.Text == deleteVar)
            {
                // The name returned by the page is also removed from the handler's list for the
                // active document, so the page and the stored data agree.
                string SelectionName = _SelectionsPMPPage.DeleteCurrentSelection();
                _SwSelectionsHandler.RemoveSelectionNameFromSelectionList(((IModelDoc2)SwApp.ActiveDoc).GetTitle(), SelectionName);
                ((IModelDoc2)SwApp.ActiveDoc).ClearSelection2(true);
                // The name textbox is emptied only once the last selection is gone.
                if (_SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount == 0)
                {
                    _SelectionsPMPPage._SelectionName_PM_Textbox.Text = "";
                }

                _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
                return;
            }
            if (Item.Text == clearVar)
            {
                _SwSelectionsHandler.ClearCustomSelections(((IModelDoc2)SwApp.ActiveDoc).GetTitle());
                _SelectionsPMPPage._SelectionsList_PM_Listbox.Clear();
                ((IModelDoc2)SwApp.ActiveDoc).ClearSelection2(true);
                _SelectionsPMPPage._SelectionName_PM_Textbox.Text = "";
                _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
                return;
            }
            if (Item.Text == mergeVar)
            {
                // A merge needs at least two selected list items. With fewer, the method returns
                // and nothing is flagged for saving.
                short[] selectedItems = (short[])_SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItems();
                if (selectedItems == null || selectedItems.Length < 2)
                {
                    return;
                }
                else
                {
                    string mergedSelectionName = _SelectionsPMPPage.MergeSelections(selectedItems);
                    // An empty name means the merge did not produce a selection. Nothing is added
                    // and no save flag is set.
                    if (mergedSelectionName == string.Empty)
                    {
                        return;
                    }
                    _SelectionsPMPPage.AddSelectionNamesToSelectionGUI(new List<string>() { mergedSelectionName });
                    _SwSelectionsHandler.SetSaveSelectionsStatus((IModelDoc2)SwApp.ActiveDoc, true);
                    _SelectionsPMPPage._SelectionName_PM_Textbox.Text = mergedSelectionName;
                    _FirstSelectedSelection = mergedSelectionName;
                    // The merge sources are deselected using their stored indices. The loop that
                    // follows then selects the first list entry whose text equals the merged name,
                    // so only the new selection stays highlighted.
                    foreach (short item in selectedItems)
                        _SelectionsPMPPage._SelectionsList_PM_Listbox.SetSelectedItem(item, false);
                    for (int i = 0; i < _SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount; i++)
                    {
                        if (_SelectionsPMPPage._SelectionsList_PM_Listbox[(short)i] == _FirstSelectedSelection)
                        {
                            _SelectionsPMPPage._SelectionsList_PM_Listbox.SetSelectedItem((short)i, true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an error dialog for the given name, centres it on the screen and shows it
        /// modally, so the call blocks until the user closes the dialog.
        /// </summary>
        private void OnSelectionNameErrorDialogBox(string selName)
        {
            _NameErrorDialog = new zalvitia.UserControls.NameErrorDialog(selName);
            System.Drawing.Point ptScreen = System.Windows.Forms.Control.MousePosition;
            _SelectionsPMPPage.Location = new System.Drawing.Point(ptScreen.X + 20, ptScreen.Y + 20);
            _NameErrorDialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            _NameErrorDialog.ShowDialog();
        } 
        #endregion
    }
}
