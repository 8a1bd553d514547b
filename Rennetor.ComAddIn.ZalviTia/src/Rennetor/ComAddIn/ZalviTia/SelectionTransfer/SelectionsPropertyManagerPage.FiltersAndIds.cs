/*
 * Sets up a SolidWorks PropertyManager page that keeps named selections: it builds the selection
 * filter sets for the entity box, styles its list boxes, and exposes the state and numeric ids of
 * its check boxes, buttons and text box. The SetUp methods fill three filter arrays, and the two
 * filter methods later hand those arrays to the entity selection box. _IsSelectionTypeSet is false
 * after the broad initial set is applied and true once a narrower set is chosen from a selection
 * type. Show resets the filters and the names list, caches the active document's extension and
 * opens the page; AddSelectionNamesToSelectionGUI later reads that cached extension. Named
 * selections are rows of the list box, and every lookup by name compares row text and stops at the
 * first match.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SolidWorks.Interop.swconst;
using swconst = SolidWorks.Interop.swconst;
using sldWorks = SolidWorks.Interop.sldworks;
namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
    /// <summary>
    /// The SelectionsPropertyManagerPage class controls a PropertyManager page
    /// for managing selections.
    /// </summary>
    public partial class SelectionsPropertyManagerPage : Form
    {
        //Sets the initial Selection filters used when a Selections Box is created
        private void SetUpInitialSelectionFilters()
        {
            // This is the broad filter set applied each time the page is shown or the filters are
            // reset. swSelHELIX appears twice in it, at indexes 10 and 13.
            _InitialFilters = new swSelectType_e[16];
            _InitialFilters[0] = swSelectType_e.swSelEDGES;
            _InitialFilters[1] = swSelectType_e.swSelREFEDGES;
            _InitialFilters[2] = swSelectType_e.swSelFACES;
            _InitialFilters[3] = swSelectType_e.swSelVERTICES;
            _InitialFilters[4] = swSelectType_e.swSelSOLIDBODIES;
            _InitialFilters[5] = swSelectType_e.swSelCOMPONENTS;
            _InitialFilters[6] = swSelectType_e.swSelSURFACEBODIES;
            _InitialFilters[7] = swSelectType_e.swSelBODYFEATURES;
            _InitialFilters[8] = swSelectType_e.swSelBODYFOLDER;
            _InitialFilters[9] = swSelectType_e.swSelEMPTYSPACE;
            _InitialFilters[10] = swSelectType_e.swSelHELIX;
            _InitialFilters[11] = swSelectType_e.swSelWIREBODIES;
            _InitialFilters[12] = swSelectType_e.swSelREFCURVES;
            _InitialFilters[13] = swSelectType_e.swSelHELIX;
            _InitialFilters[14] = swSelectType_e.swSelCOMPPATTERN;
            _InitialFilters[15] = swSelectType_e.swSelREFSURFACES;
        }

        private void SetUpSurfaceSolidSelectionFilter()
        {
            // Used for both the feature and the body command ids in
            // SetGeometricEntitiesSelectionFilters, so either one limits picking to solid or
            // surface bodies.
            _SolidSurfaceFilters = new swSelectType_e[2];
            _SolidSurfaceFilters[0] = swSelectType_e.swSelSOLIDBODIES;
            _SolidSurfaceFilters[1] = swSelectType_e.swSelSURFACEBODIES;
        }

        private void SetUpCurveSelectionFilter()
        {
            // Applied when the selection type is a helix, so that edges, reference edges, wire
            // bodies and vertices can be picked along with helixes.
            _CurveFeatureFilters = new swSelectType_e[5];
            _CurveFeatureFilters[0] = swSelectType_e.swSelEDGES;
            _CurveFeatureFilters[1] = swSelectType_e.swSelREFEDGES;
            _CurveFeatureFilters[2] = swSelectType_e.swSelHELIX;
            _CurveFeatureFilters[3] = swSelectType_e.swSelWIREBODIES;
            _CurveFeatureFilters[4] = swSelectType_e.swSelVERTICES;
        }


        private void InitializeSelectionEntityBox()
        {
            // The box takes many entities but refuses the same entity twice. The two style flags
            // are OR'd into one bitmask.
            _SelectionEntityList_PM_Selectionbox.SingleEntityOnly = false;
            _SelectionEntityList_PM_Selectionbox.AllowMultipleSelectOfSameEntity = false;
            _SelectionEntityList_PM_Selectionbox.Style = (int)swPropertyManagerPageSelectionBoxStyle_e.swSelectionBoxStyle_HScroll
                               | (int)swPropertyManagerPageSelectionBoxStyle_e.swSelectionBoxStyle_MultipleItemSelect;
            // Applies the initial filters at once, so the box starts with the broad set and
            // _IsSelectionTypeSet starts false.
            InitializeGeometricEntitiesSelectionFilters();
        }

        //Change the list box style of the Selections list box.
        private void InitializeSelectionBox()
        {
            // Multiple-item select is why the name lookups below read the first entry of
            // GetSelectedItems.
            _SelectionsList_PM_Listbox.Style = (int)swPropertyManagerPageListBoxStyle_e.swPropertyManagerPageListBoxStyle_MultipleItemSelect;
        }

        //Change the selection filter of Geometric Entities Box
        public void InitializeGeometricEntitiesSelectionFilters()
        {
            // Restores the broad set and clears the flag that SetGeometricEntitiesSelectionFilters
            // raises.
            _SelectionEntityList_PM_Selectionbox.SetSelectionFilters(_InitialFilters);
            _IsSelectionTypeSet = false;

        }

        //Set appropriate selection type filters in Geometric Entities Box after command type is found.
        public void SetGeometricEntitiesSelectionFilters(int selectionType)
        {
            // selectionType is either a command id or a swSelectType_e value. The two command ids
            // take the solid and surface body set, and any other value picks a set of entity
            // types.
            if (selectionType != (int)CommandId_e.FEATURE_SELECTION &&
                selectionType != (int)CommandId_e.BODY_SELECTION)
            {
                // For example, swSelREFEDGES widens to edges, reference edges and helixes, and a
                // type not special-cased here, such as swSelFACES, becomes a one-entry filter
                // holding only that type.
                if (selectionType == (int)swSelectType_e.swSelHELIX)
                    _SelectionEntityList_PM_Selectionbox.SetSelectionFilters(this._CurveFeatureFilters);
                else if (selectionType == (int)swSelectType_e.swSelREFEDGES)
                    _SelectionEntityList_PM_Selectionbox.SetSelectionFilters(new int[] { (int)swSelectType_e.swSelEDGES, (int)swSelectType_e.swSelREFEDGES, (int)swSelectType_e.swSelHELIX });
                else
                {
                    _SelectionEntityList_PM_Selectionbox.SetSelectionFilters(new int[] { selectionType });
                }
            }
            else if (selectionType == (int)CommandId_e.FEATURE_SELECTION ||
                     selectionType == (int)CommandId_e.BODY_SELECTION)
            {
                _SelectionEntityList_PM_Selectionbox.SetSelectionFilters(this._SolidSurfaceFilters);
            }

            // Raised whatever branch ran, so callers can tell a narrowed filter from the initial
            // one.
            _IsSelectionTypeSet = true;
        }

        private void FillInNewSelectionName()
        {
            // Copies autoGenSelectionName into the name box, then moves focus to that box by its
            // control id.
            _SelectionName_PM_Textbox.Text = autoGenSelectionName;
            _SwPropertyManangerPage.SetFocus(_TextboxID_Name);
        }

        public void Show(int options=0)
        {
            // The filters and the names list are reset before each show, so rows and narrowed
            // filters from an earlier session do not carry over.
            InitializeGeometricEntitiesSelectionFilters();
            _SelectionsList_PM_Listbox.Clear();

            // Requires an active document. The cached extension is what
            // AddSelectionNamesToSelectionGUI uses to reach the selection manager.
            _ModelDocExtension = ((sldWorks.ModelDoc2)SwApp.ActiveDoc).Extension;

            ((sldWorks.ModelDoc2)(SwApp.ActiveDoc)).SetFeatureManagerWidth(240);


            // The caller's options value is passed through unchanged to Show2 and defaults to 0.
            _SwPropertyManangerPage.Show2(options);
            
            
        }

        //Returns the state of the save selection list checkbox
        public bool GetSaveSelectionListCheckBoxValue()
        {
            return _SaveSelectionListInFile_PM_CheckBox.Checked;
        }

        //Used to set the state of the save selection list checkbox
        public void SetSaveSelectionListCheckBoxValue(bool check)
        {
            _SaveSelectionListInFile_PM_CheckBox.Checked = check;
        }

        //Used to set the state of the generate material selections checkbox
        public void SetGenerateMaterialSelectionsCheckBox(bool check)
        {
            _GenerateMaterialSelections_PM_CheckBox.Checked = check;
        }

        //Returns the state of the generate material selections checkbox
        public bool GetGenerateMaterialSelectionsCheckBoxValue()
        {
            return _GenerateMaterialSelections_PM_CheckBox.Checked;
        }

        public int GetObjectFilterButtonID()
        {
            // Returns the numeric control id of the object filter button, not its checked state.
            return _ButtonID_Filter_Object;
        }
        
        public bool GetFilterObjectButtonStatus()
        {
            return _FilterObject_PM_Button.Checked;
        }

        public void SetFilterObjectButtonStatus(bool status)
        {
            _FilterObject_PM_Button.Checked = status;
        }


        public int GetBoundaryFilterButtonID()
        {
            return _ButtonID_Filter_Boundary;
        }

        public bool GetFilterBoundaryButtonStatus()
        {
            return _FilterBoundary_PM_Button.Checked;
        }

        public void SetFilterBoundaryButtonStatus(bool status)
        {
            _FilterBoundary_PM_Button.Checked = status;
        }


        public int GetEdgeFilterButtonID()
        {
            return _ButtonID_Filter_Edge;
        }

        public bool GetFilterEdgeButtonStatus()
        {
            return _FilterEdge_PM_Button.Checked;
        }

        public void SetFilterEdgeButtonStatus(bool status)
        {
            _FilterEdge_PM_Button.Checked = status;
        }

        public int GetVertexButtonID()
        {
            return _ButtonID_Filter_Vertex;
        }

        public bool GetFilterVertexButtonStatus()
        {
            return _FilterVertex_PM_Button.Checked;
        }

        public void SetFilterVertexButtonStatus(bool status)
        {
            _FilterVertex_PM_Button.Checked = status;
        }


        /// <summary>
        /// These return fixed control ids held in fields. They do not read any control.
        /// </summary>
        public int GetAddSelectionsButtonID() { return _ButtonID_Selections_Add; }
        public int GetDeleteSelectionsButtonID() { return _ButtonID_Selections_Delete; }
        public int GetClearSelectionsButtonID() { return _ButtonID_Selections_Clear; }

        public int GetDeleteEntitiesButtonID() { return _ButtonID_Entities_Delete; }
        public int GetClearEntitiesButtonID() { return _ButtonID_Entities_Clear; }
        
        public int GetRevertToSavedButtonID() { return _ButtonID_RevertToSaved; }

        public int GetMergeSelectionsButtonID() { return _ButtonID_Selections_Merge; }

        public int GetGeometricEntitiesListID() {return _SelectionEntityListID;}

        public int GetNewSelectionNameTextBoxID() { return _TextboxID_Name; }


        public string GetSelectionName()
        {
            string selectionName = "";
            // Only the first selected row is used. A first entry of -1 means no row is selected,
            // and the method then returns an empty string.
            short[] selectedSelectionNumbers = (short[])_SelectionsList_PM_Listbox.GetSelectedItems();

            if (selectedSelectionNumbers[0] != -1)
            {
                selectionName = _SelectionsList_PM_Listbox[selectedSelectionNumbers[0]];
            }
            return selectionName;
        }

        //Gets the selection list (selectionName data is stored in).
        public List<string> GetSelectionNames()
        {
            List<string> selectionsNameList = new List<string>();
            int noOfSelections = _SelectionsList_PM_Listbox.ItemCount;
            // Rows are read in list order, with each index cast to short as the list box indexer
            // needs.
            for (int idx = 0; idx < noOfSelections; ++idx)
            {
                string selectionName = _SelectionsList_PM_Listbox[(short)idx];
                selectionsNameList.Add(selectionName);
            }
            return selectionsNameList;
        }

        //Sets selection name list item in focus
        public void SetSelectionFocus(string selectionName)
        {
            for (int idx = 0; idx < _SelectionsList_PM_Listbox.ItemCount; ++idx)
            {
                // Only the first row whose text equals the name is selected, and rows already
                // selected stay selected. If nothing matches, focus does not move.
                if (_SelectionsList_PM_Listbox[(short)idx] == selectionName)
                {
                    _SelectionsList_PM_Listbox.SetSelectedItem((short)idx, true);
                    // After a match, focus moves to the entity box, so entities picked next go to
                    // that selection.
                    _SelectionEntityList_PM_Selectionbox.SetSelectionFocus();
                    break;
                }
            }
        }

        //Reads the selected selection name list item and clears the editable textbox.
        public void EditSelectionName(string oldSelectionName)
        {
            short[] selectedSelectionNumbers = (short[])_SelectionsList_PM_Listbox.GetSelectedItems();
            short selectedSelectionNumber = selectedSelectionNumbers[0];
            // The name text box is emptied. The index read above is not used afterwards.
            _SelectionName_PM_Textbox.Text = "";
        }

        //Adds list of selection with unique names to SelectionsList_PM_ListBox.
        public void AddSelectionNamesToSelectionGUI(List<string> selectionsList)
        {
            // A null list leaves the page untouched.
            if (selectionsList != null)
            {
                // The names are snapshotted before any are added, so only names present before the
                // call are skipped; a name repeated in the input is added again.
                List<string> currentSelectionsList = new List<string>();
                for (int idx = 0; idx < _SelectionsList_PM_Listbox.ItemCount; ++idx)
                {
                    currentSelectionsList.Add(_SelectionsList_PM_Listbox[(short)idx]);
                }
                foreach (string selectionName in selectionsList)
                {
                    if (!currentSelectionsList.Contains(selectionName))
                    {
                        _SelectionsList_PM_Listbox.AddItems(selectionName);
                        // Each new row is selected and the entity box is focused as it is added.
                        // The rows are deselected again in the pass below.
                        _SelectionsList_PM_Listbox.SetSelectedItem((short)(_SelectionsList_PM_Listbox.ItemCount - 1), true);
                        _SelectionEntityList_PM_Selectionbox.SetSelectionFocus();
                        ((sldWorks.SelectionMgr)_ModelDocExtension.Document.SelectionManager).CreateSelectData();
                    }
                }

                // Every row is deselected first, so the rows ticked while adding (row 0 selected above,
                // or the single match) end up as the only selection.
                int noOfSelections = _SelectionsList_PM_Listbox.ItemCount;
                // noOfSelections is read after the adds, so this pass covers the new rows too.
                for (int idx = 0; idx < noOfSelections; ++idx)
                {
                    _SelectionsList_PM_Listbox.SetSelectedItem((short)idx, false);
                }

                // With one input name its row is selected, whether it was just added or already
                // there. For example, with rows A and B and input [B], nothing is added and row 1
                // (B) ends selected.
                if (selectionsList.Count == 1)
                {
                    for (int idx = 0; idx < noOfSelections; ++idx)
                    {
                        if (_SelectionsList_PM_Listbox[(short)idx] == selectionsList[0])
                        {
                            _SelectionsList_PM_Listbox.SetSelectedItem((short)idx, true);
                            break;
                        }
                    }
                }
                else
                {
                    // Any other count, including an empty input, selects row 0. For example, with
                    // rows A and B and input [B, C], C is added and row 0 (A) ends selected.
                    _SelectionsList_PM_Listbox.SetSelectedItem(0, true);
                }
            }
        }
    }
}
