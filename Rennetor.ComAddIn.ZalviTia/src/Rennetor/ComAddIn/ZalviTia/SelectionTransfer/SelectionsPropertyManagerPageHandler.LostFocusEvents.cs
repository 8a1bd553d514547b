/*
 * Handles the name text box losing focus on the selections property manager page, and renames the
 * chosen stored selection when the typed name is new. It also supplies the page's remaining
 * callbacks, which do nothing or just return true. The rename reads the page's list box and name
 * text box. It checks the name against the current list items, the selections stored for the
 * active document's title and, when the material option is checked, names built from material
 * selections. It then updates both the list box and the selections handler. The outcome is kept in
 * the class fields _ListBoxId, _NewSelectionNameListBox and _MaterialSelNameDuplicate, while
 * _OldSelectionNameListBoxID supplies the index of the entry being renamed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using zalvitia;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;


namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    public partial class SelectionsPropertyManagerPageHandler : IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// Acts only when the id is the name text box's id; any other id has no effect.
        /// </summary>
        public void OnLostFocus(int Id)
        {
            // If focus is lost from _NewSelectionName_Textbox, rename the mapped selection
            if (Id == _SelectionsPMPPage.GetNewSelectionNameTextBoxID())
            {
                //This list is added just to detect duplicate name in case of selection transfer. In case of material
                //selection, we iterate through each material and generate the corresponding name.
                var materialSelNames = new List<string>();
                var listNames = _SelectionsPMPPage._SelectionsList_PM_Listbox;
                // With no item selected there is nothing to rename. When the trimmed text still
                // equals the currently selected item the name is unchanged, so nothing is checked
                // or renamed, and the list box id leaves the name text box so that picks are
                // taken again. Only the first selected index is read.
                if (_SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItemsCount() == 0 || listNames[((short[]) _SelectionsPMPPage._SelectionsList_PM_Listbox.GetSelectedItems())[0]] == _SelectionsPMPPage._SelectionName_PM_Textbox.Text.Trim())
                {
                    _ListBoxId = _SelectionsPMPPage.GetSelectionListID();
                    return;
                }

                // If any list item equals the trimmed text, the name is a duplicate: the error
                // dialog is shown and the method returns before anything is renamed. textBoxValue
                // keeps the trimmed text so the item can be reselected at the end.
                var itemCount = _SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount;
                var textBoxValue = _SelectionsPMPPage._SelectionName_PM_Textbox.Text.Trim();
                for (var i = 0; i < itemCount; i++)
                {
                    var name = _SelectionsPMPPage._SelectionsList_PM_Listbox[(short) i];
                    if (_SelectionsPMPPage._SelectionsList_PM_Listbox[(short) i] != _SelectionsPMPPage._SelectionName_PM_Textbox.Text.Trim())
                        continue;
                    OnSelectionNameErrorDialogBox(_SelectionsPMPPage._SelectionName_PM_Textbox.Text.Trim());
                    return;
                }

                // With the material option checked, material selections are generated only to
                // collect their names and are then cleared, so a name that clashes with a material
                // selection is rejected too.
                if (_SelectionsPMPPage._GenerateMaterialSelections_PM_CheckBox.Checked)
                {
                    IModelDoc2 swModelDoc = (ModelDoc2) SwApp.ActiveDoc;
                    ModelDoc2 swModel = (ModelDoc2) SwApp.ActiveDoc;
                    var swModelDocExt = ((IModelDoc2) SwApp.ActiveDoc).Extension;
                    var swSelMgr = (SelectionMgr) swModel.SelectionManager;
                    var numSelected = swSelMgr.GetSelectedObjectCount2(-1);
                    var aSelection = swSelMgr.GetSelectedObject6(numSelected, -1);
                    var swAssembly = swModelDoc as AssemblyDoc;
                    IComponent2 swRootComp = null;

                    // For an assembly, the active configuration's root component supplies the
                    // child components, and material selections are generated for each one. A
                    // part, or an assembly with no root component, gets a single call with a null
                    // component.
                    if (swAssembly != null)
                    {
                        swRootComp =
                            ((IModelDoc2) swAssembly).ConfigurationManager.ActiveConfiguration.GetRootComponent3(true);
                    }

                    if (swRootComp != null)
                    {
                        _ListOfComponents = new List<IComponent2>();
                        _ListOfComponents = SwUtils.GetChildComponents(swRootComp);
                        foreach (IComponent2 component in _ListOfComponents)
                        {
                            _SwSelectionsHandler.GenerateMaterialSelections(component, swModelDoc, null, 0);
                        }
                    }
                    else
                    {
                        _SwSelectionsHandler.GenerateMaterialSelections(null, swModelDoc, null, 0);
                    }

                    if (_SwSelectionsHandler.MaterialSelections != null)
                    {
                        foreach (var pair in _SwSelectionsHandler.MaterialSelections)
                        {
                            // The lookbehind takes the first run of non-pipe characters after a
                            // pipe, so a key such as A|Steel|B yields Steel. A key with no pipe
                            // yields an empty string.
                            var regex = new Regex(@"(?<=\|)([^\|]+)");
                            var key = regex.Match(pair.Key).ToString();
                            materialSelNames.Add(key);
                        }
                        _SwSelectionsHandler.ClearSelectionList();
                    }
                }

                var keyName = _SelectionsPMPPage._SelectionName_PM_Textbox.Text.Trim();
                _NewSelectionNameListBox = keyName;

                var selfromDict2 = new List<string>();
                // Names already stored for the active document's title; a null result leaves the
                // list empty.
                if ( _SwSelectionsHandler.GetSelectionsFromDictionary(((IModelDoc2) SwApp.ActiveDoc).GetTitle())!=null )
                    selfromDict2.AddRange((IEnumerable<string>) _SwSelectionsHandler.GetSelectionsFromDictionary(((IModelDoc2) SwApp.ActiveDoc).GetTitle()));

                // The rename goes ahead only for a non-empty name that is in neither the stored
                // selections nor the material names. The old entry is removed by its remembered
                // index, the new name is appended, and the handler renames the stored selection
                // from the removed name to the new one.
                if (!selfromDict2.Contains(keyName) && keyName != "" && (!materialSelNames.Contains(keyName)))
                {
                    string selectionName = _SelectionsPMPPage.DeleteCurrentSelection(_OldSelectionNameListBoxID);
                    _SelectionsPMPPage._SelectionsList_PM_Listbox.AddItems(keyName);
                    _SwSelectionsHandler.RenameSelection(((IModelDoc2) SwApp.ActiveDoc).GetTitle(), selectionName, keyName);
                }
                else
                {
                    // On a clash, the flag records whether a material name caused it. The dialog
                    // then shows the rejected name, and the text box is reset to the list item at
                    // the remembered index.
                    if (materialSelNames.Contains(keyName))
                    {
                        _MaterialSelNameDuplicate = true;
                    }
                    OnSelectionNameErrorDialogBox(_SelectionsPMPPage._SelectionName_PM_Textbox.Text.Trim());
                    _SelectionsPMPPage._SelectionName_PM_Textbox.Text = _SelectionsPMPPage._SelectionsList_PM_Listbox[_OldSelectionNameListBoxID];
                }

                // Select retained name in the list
                var newItemCount = _SelectionsPMPPage._SelectionsList_PM_Listbox.ItemCount;
                // Looks for the entry that matches the trimmed text, which after a successful
                // rename is the appended item. That entry is selected, the model's selection is
                // cleared, and the entity list box is refilled for that one index before
                // RemoveSelectionEntities runs.
                for (var j = 0; j < newItemCount; j++)
                {
                    if (textBoxValue != _SelectionsPMPPage._SelectionsList_PM_Listbox[(short) j])
                        continue;
                    _SelectionsPMPPage._SelectionsList_PM_Listbox.SetSelectedItem((short) j, true);
                    ((IModelDoc2) SwApp.ActiveDoc).ClearSelection2(true);
                    _SelectionsPMPPage.PopulateEntityListBox(new[] {(short) j});
                    _SelectionsPMPPage.RemoveSelectionEntities();
                    // If the list box id still points at the name text box, it is switched to the selection list.
                    if (_ListBoxId == _SelectionsPMPPage.GetNewSelectionNameTextBoxID())
                        _ListBoxId = _SelectionsPMPPage.GetSelectionListID();
                }
            }
        }

        /// <summary>
        /// Returns true without checks, so moving to the next page is never blocked.
        /// </summary>
        public bool OnNextPage()
        {
            return true;
        }

        /// <summary>
        /// Number box changes, option checks and popup menu events are ignored on this page.
        /// </summary>
        public void OnNumberboxChanged(int Id, double Value)
        {
        }

        public void OnOptionCheck(int Id)
        {
        }

        public void OnPopupMenuItem(int Id)
        {
        }

        public void OnPopupMenuItemUpdate(int Id, ref int retval)
        {
        }

        /// <summary>
        /// Like OnNextPage, the preview and previous-page callbacks return true unconditionally.
        /// </summary>
        public bool OnPreview()
        {
            return true;
        }

        public bool OnPreviousPage()
        {
            return true;
        }

        /// <summary>
        /// Redo, selection box callouts and selection box focus changes need no handling here.
        /// </summary>
        public void OnRedo()
        {
        }

        public void OnSelectionboxCalloutCreated(int Id)
        {
        }

        public void OnSelectionboxCalloutDestroyed(int Id)
        {
        }

        public void OnSelectionboxFocusChanged(int Id)
        {
        }
    }
}
