/*
 * Shows named parameters and their values in a two-column read-only grid, and moves names between
 * linked instances of the same control. One instance adds rows to a "mate" list through
 * double-click, context-menu Add/Add All or AddSelectionToMateList. Rows that have been moved this
 * way are drawn DarkGray. Clear, Delete and the Delete key in the receiving list set the matching
 * rows of a linked "selected feature" list back to Black. Mouse-up mirrors the current selection
 * into the other linked list by name, and a static event reports clicked names to any subscriber.
 * The links are plain fields set by the Set/Attach methods, so each must be set before the
 * handlers that read it can fire.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace zalvitia.UserControls
{
    /// <summary>
    /// Every lookup goes by the text in column 0 (name) and column 1 (value), so the designer
    /// column order must stay name first, value second.
    /// </summary>
    public class ParameterListControl : UserControl
    {
        /// <summary>
        /// Receiving list. Add, Add All, double-click and AddSelectionToMateList copy rows into it,
        /// and it is set either by SetMateListControl or by AttachMouseDoubleClickEventHandler.
        /// </summary>
        private ParameterListControl _MateListControl;
        /// <summary>
        /// Used both by Sort, wrapped in RowComparer, and by the SortCompare handler; when null,
        /// each falls back to its own string comparison.
        /// </summary>
        protected System.Collections.IComparer _ParameterDataComparer;
        /// <summary>
        /// List whose rows are set back to Black when their names are cleared or deleted here, and
        /// whose selection MouseUp mirrors. Bottom-menu and Delete-key actions read it, so it must
        /// be set first.
        /// </summary>
        private ParameterListControl _SelectedFeatureParameterListsControl;
        /// <summary>
        /// Only set by AttachMouseUpEventHandler(ParameterListControl). Both the upper tooltip
        /// handler and the selected-feature mouse-up iterate its rows.
        /// </summary>
        private ParameterListControl _TransferListParameterListsControl;
        /// <summary>
        /// Receives the raw object in column 0 of the row, which is the parameter name string.
        /// </summary>
        public delegate void OnMouseDownHandler(object rowCellZeroValue);
        /// <summary>
        /// Static, so one subscriber list is shared by every instance. It is raised on left
        /// mouse-down over a row and, in the selected-feature list, once per selected row on
        /// mouse-up.
        /// </summary>
        public static event OnMouseDownHandler OnMouseDown;
        public const string ProgID = "zalvitia.UserControls.ParameterActiveXControl";
        /// <summary>
        /// Maps a parameter name to true when the parameter is constrained. Entries survive
        /// clearing and deleting rows; re-adding a name through either Add overload overwrites its
        /// flag.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, bool> _SketchFeatureDictionary = new Dictionary<string, bool>();

        /// <summary>
        /// AddContextMenu chooses the bottom menu (Clear/Delete/Sort) over the top menu (Add
        /// All/Add). isSelectedFeatureParameterListControl chooses the tooltip handler that also
        /// checks the transfer list.
        /// </summary>
        public ParameterListControl(bool isSelectedFeatureParameterListControl, bool AddContextMenu = false)
        {
            InitializeComponent();
            // Fill docking makes the grid take the whole control, in place of the anchored
            // position and size set in InitializeComponent.
            parameterDataGridView.Dock = DockStyle.Fill;
            DataGridViewRow rowTemplate = parameterDataGridView.RowTemplate;
            // Only rows created after this point take the template height, and the constructor
            // runs before any rows exist.
            rowTemplate.Height = 16;
            rowTemplate.MinimumHeight = 10;
            if (AddContextMenu)
            {
                this.AddContextMenu();
            }
            else
            {
                this.AddContextMenuTop();
            }
            if (isSelectedFeatureParameterListControl)
            {
                parameterDataGridView.CellMouseEnter += parameterDataGridView_CellMouseEnter;
            }
            else
            {
                parameterDataGridView.CellMouseEnter += parameterDataGridView_CellMouseEnterLower;
            }
        }

        #region Events

        // Constrained parameter notification
        private void parameterDataGridView_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Builds the name-cell tooltip when the mouse enters it. Grayed rows get a second line
            // explaining why: the name is in the transfer list, the parameter is constrained, or
            // it is equation-driven. Ungrayed rows show only the name.
            int currentMouseOverRow = e.RowIndex;
            int currentMouseOverColumn = e.ColumnIndex;
            // RowIndex is -1 over the column header, so only real rows in the name column get a
            // tooltip.
            if (currentMouseOverRow >= 0 && currentMouseOverColumn == 0)
            {
                DataGridViewRow dataGridViewRow = parameterDataGridView.Rows[currentMouseOverRow];
                // A value cell is grayed by AddParameterDataRows for marked dimensions or sketch
                // features; a whole row is grayed once it has been moved to the mate list.
                if (dataGridViewRow.Cells[1].Style.ForeColor == Color.DarkGray || dataGridViewRow.DefaultCellStyle.ForeColor == Color.DarkGray)
                {
                    bool isInTransferList = false;
                    string paramName = (string)dataGridViewRow.Cells[0].Value;
                    // _TransferListParameterListsControl must already be linked through
                    // AttachMouseUpEventHandler(transfer) before the pointer enters a grayed name
                    // cell.
                    foreach (DataGridViewRow rowTransfer in _TransferListParameterListsControl.parameterDataGridView.Rows)
                    {
                        if ((string)rowTransfer.Cells[0].Value == paramName)
                        {
                            // For a row named "D1" the tooltip becomes "D1" followed by a newline
                            // and the localized "selected for synchronization" text. The loop
                            // stops at the first match.
                            dataGridViewRow.Cells[0].ToolTipText = (string)dataGridViewRow.Cells[0].Value + "\n" + Rennetor.ComAddIn.ZalviTia.Common.LocalizationHelper.Localize("Parameter_selected_for_synchronization");
                            isInTransferList = true;
                            break;
                        }
                    }
                    if (!isInTransferList)
                    {
                        dataGridViewRow.Cells[0].ToolTipText = (string)dataGridViewRow.Cells[0].Value + "\n" + Rennetor.ComAddIn.ZalviTia.Common.LocalizationHelper.Localize("Equation_driven_parameter");
                        // The constrained text replaces the equation-driven text set just above,
                        // so a constrained flag wins whenever the name is in the dictionary with
                        // true.
                        if (_SketchFeatureDictionary.ContainsKey((string)dataGridViewRow.Cells[0].Value) && _SketchFeatureDictionary[(string)dataGridViewRow.Cells[0].Value] == true)
                        {
                            dataGridViewRow.Cells[0].ToolTipText = (string)dataGridViewRow.Cells[0].Value + "\n" + Rennetor.ComAddIn.ZalviTia.Common.LocalizationHelper.Localize("Constrained_parameter");
                        }
                    }
                }
                else
                {
                    // Resets the tooltip to the bare name, clearing any second line left from an
                    // earlier grayed state.
                    dataGridViewRow.Cells[0].ToolTipText = (string)dataGridViewRow.Cells[0].Value;
                }
            }
        }

        // Constrained parameter notification
        private void parameterDataGridView_CellMouseEnterLower(object sender, DataGridViewCellEventArgs e)
        {
            // Same as the upper handler but without the transfer-list check, so grayed rows are
            // explained only as constrained or equation-driven.
            int currentMouseOverRow = e.RowIndex;
            int currentMouseOverColumn = e.ColumnIndex;
            if (currentMouseOverRow >= 0 && currentMouseOverColumn == 0)
            {
                DataGridViewRow dataGridViewRow = parameterDataGridView.Rows[currentMouseOverRow];
                if (dataGridViewRow.Cells[1].Style.ForeColor == Color.DarkGray || dataGridViewRow.DefaultCellStyle.ForeColor == Color.DarkGray)
                {
                    dataGridViewRow.Cells[0].ToolTipText = (string)dataGridViewRow.Cells[0].Value + "\n" + Rennetor.ComAddIn.ZalviTia.Common.LocalizationHelper.Localize("Equation_driven_parameter");
                    if (_SketchFeatureDictionary.ContainsKey((string)dataGridViewRow.Cells[0].Value) && _SketchFeatureDictionary[(string)dataGridViewRow.Cells[0].Value] == true)
                    {
                        dataGridViewRow.Cells[0].ToolTipText = (string)dataGridViewRow.Cells[0].Value + "\n" + Rennetor.ComAddIn.ZalviTia.Common.LocalizationHelper.Localize("Constrained_parameter");
                    }
                }
                else
                {
                    dataGridViewRow.Cells[0].ToolTipText = (string)dataGridViewRow.Cells[0].Value;
                }
            }
        }

        #endregion Events

        #region Public Methods

        /// <summary>
        /// Only stores the reference; no event handler is attached here.
        /// </summary>
        public void SetMateListControl(ParameterListControl mateListControl)
        {
            _MateListControl = mateListControl;
        }

        public void SetSelectedFeatureParameterListControl(ParameterListControl selectedFeatureParameterListControl)
        {
            _SelectedFeatureParameterListsControl = selectedFeatureParameterListControl;
        }

        /// <summary>
        /// Installs the bottom-list menu (Clear, Delete, Sort) and rebuilds it on each popup.
        /// </summary>
        public void AddContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            AddContextMenuItems(contextMenu, true);

            contextMenu.Popup += new EventHandler(contextMenu_BeforePopUp);
            this.ContextMenu = contextMenu;  // ContextMenu is a property inherited from Control class
        }

        /// <summary>
        /// Adds items only to an empty menu, so repeated popups do not duplicate entries. After the
        /// popup handler has cleared the menu for an empty grid, the next popup with rows fills it
        /// again.
        /// </summary>
        private void AddContextMenuItems(ContextMenu contextMenu, bool bottom)
        {
            if (contextMenu.MenuItems.Count == 0)
            {
                if (bottom == true)
                {
                    contextMenu.MenuItems.Add("Clear", new EventHandler(parameterDataGridView_ContextMenuClearItem_Click));
                    contextMenu.MenuItems.Add("Delete", new EventHandler(parameterDataGridView_ContextMenuDeleteItem_Click));
                    contextMenu.MenuItems.Add("Sort", new EventHandler(parameterDataGridView_ContextMenuSortItem_Click));
                }
                else
                {
                    contextMenu.MenuItems.Add("Add All", new EventHandler(parameterDataGridView_ContextMenuAddAllItem_Click));
                    contextMenu.MenuItems.Add("Add", new EventHandler(parameterDataGridView_ContextMenuAddItem_Click));
                }
            }
        }

        /// <summary>
        /// Installs the upper-list menu (Add All, Add), using the same empty-grid rule as the
        /// bottom menu.
        /// </summary>
        public void AddContextMenuTop()
        {
            ContextMenu contextMenu = new ContextMenu();
            AddContextMenuItems(contextMenu, false);
            contextMenu.Popup += new EventHandler(contextMenu_BeforePopUpUpperDialog);
            this.ContextMenu = contextMenu;  // ContextMenu is a property inherited from Control class
        }

        /// <summary>
        /// Returns the column-0 values of the selected rows, or an empty list when nothing is
        /// selected.
        /// </summary>
        public System.Collections.Generic.List<string> GetSelectedParameterNames()
        {
            DataGridViewSelectedRowCollection selectedRows = parameterDataGridView.SelectedRows;

            System.Collections.Generic.List<string> selectedParameterNames = new System.Collections.Generic.List<string>();

            foreach (DataGridViewRow dataGridViewRow in selectedRows)
            {
                selectedParameterNames.Add((string)dataGridViewRow.Cells[0].Value);
            }

            return selectedParameterNames;
        }

        public System.Collections.Generic.List<string> GetParameterNames()
        {
            System.Collections.Generic.List<string> parameterNames = new System.Collections.Generic.List<string>();

            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.Rows)
            {
                parameterNames.Add((string)dataGridViewRow.Cells[0].Value);
            }

            return parameterNames;
        }

        /// <summary>
        /// Selects only the first row whose name matches, without clearing rows that are already
        /// selected; the match is ordinal and case-sensitive.
        /// </summary>
        public void Select(string parameterName)
        {
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.Rows)
            {
                if ((string)dataGridViewRow.Cells[0].Value == parameterName)
                {
                    dataGridViewRow.Selected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Orders rows by the name column through RowComparer. The stored comparer is used when one
        /// was attached, otherwise a case-insensitive comparer, so "b" and "B" compare equal.
        /// </summary>
        public void Sort()
        {
            if (_ParameterDataComparer != null)
            {
                parameterDataGridView.Sort(new RowComparer(_ParameterDataComparer));
            }
            else
            {
                parameterDataGridView.Sort(new RowComparer(new System.Collections.CaseInsensitiveComparer()));
            }
        }

        /// <summary>
        /// Linear scan with string ==, so "Len" and "len" are treated as different names. Every Add
        /// path uses this to reject duplicates.
        /// </summary>
        public bool ListContainsParameterName(string parameterNameToCheck)
        {
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.Rows)
            {
                if ((string)dataGridViewRow.Cells[0].Value == parameterNameToCheck)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the rows but leaves _SketchFeatureDictionary and other lists' colors untouched.
        /// </summary>
        public void ClearDataList()
        {
            parameterDataGridView.Rows.Clear();
            parameterDataGridView.ClearSelection();
        }

        public void ClearSelections()
        {
            parameterDataGridView.ClearSelection();
        }

        /// <summary>
        /// Sets each row of the selected-feature list back to Black when its name is in this list,
        /// then empties this list. It does the same as the Clear menu item.
        /// </summary>
        public void ClearSelectionsFromParameterDataGridView()
        {
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.Rows)
            {
                foreach (DataGridViewRow selRow in _SelectedFeatureParameterListsControl.parameterDataGridView.Rows)
                {
                    if (selRow.Cells[0].Value.ToString() == dataGridViewRow.Cells[0].Value.ToString())
                    {
                        selRow.DefaultCellStyle.ForeColor = Color.Black;
                    }
                }
            }
            parameterDataGridView.Rows.Clear();
        }

        /// <summary>
        /// Copies the name, the value text and the value cell's own color from a row of another
        /// grid. The row's default style, such as the DarkGray transfer marking, is not copied.
        /// Returns false and adds nothing when the name is already present.
        /// </summary>
        public bool AddDataRow(System.Windows.Forms.DataGridViewRow dataRowToAdd)
        {
            string parameterName = (string)dataRowToAdd.Cells[0].Value;
            if (!ListContainsParameterName(parameterName))
            {
                parameterDataGridView.Rows.Add(new string[] { parameterName, (string)dataRowToAdd.Cells[1].Value });
                // Rows.Add appends, so the last row is the one just created.
                parameterDataGridView.Rows[parameterDataGridView.Rows.Count - 1].Cells[1].Style.ForeColor = dataRowToAdd.Cells[1].Style.ForeColor;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a row with no coloring and records the constrained flag that the tooltip handlers
        /// read.
        /// </summary>
        public bool AddDataRow(string parameterName, string value, bool isConstrained)
        {
            if (!ListContainsParameterName(parameterName))
            {
                parameterDataGridView.Rows.Add(new string[] { parameterName, value });
                if (!_SketchFeatureDictionary.ContainsKey(parameterName))
                {
                    _SketchFeatureDictionary.Add(parameterName, isConstrained);
                }
                else
                {
                    _SketchFeatureDictionary[parameterName] = isConstrained;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The four lists are read in parallel at index i, so each list of values and flags needs
        /// at least as many entries as there are names. Example: names ["A","B"], with A already
        /// listed and B's sketch flag true, adds only B, grays its value cell, stores B→true and
        /// returns 1.
        /// </summary>
        public int AddParameterDataRows(System.Collections.Generic.List<string> newParameterNameList, List<string> valuesWithUnitList, List<bool> dimensionsToMark, List<bool> sketchFeaturesToMark)
        {
            int numAdded = 0;
            for (int i = 0; i < newParameterNameList.Count; i++)
            {
                var parameterName = newParameterNameList[i];
                if (!ListContainsParameterName(parameterName))
                {
                    int rowIndex = parameterDataGridView.Rows.Add(new string[] { parameterName, valuesWithUnitList[i] });
                    // A dimension flag only grays the cell; only the sketch flag is stored as
                    // "constrained" in the dictionary below.
                    if (dimensionsToMark[i] || sketchFeaturesToMark[i])
                    {
                        parameterDataGridView.Rows[rowIndex].Cells[1].Style.ForeColor = Color.DarkGray;
                    }

                    if (!_SketchFeatureDictionary.ContainsKey(parameterName))
                    {
                        _SketchFeatureDictionary.Add(parameterName, sketchFeaturesToMark[i]);
                    }
                    else
                    {
                        _SketchFeatureDictionary[parameterName] = sketchFeaturesToMark[i];
                    }
                    ++numAdded;
                }
            }

            return numAdded;
        }

        /// <summary>
        /// Grays every row of this list whose name is in the given list; it never resets a row to
        /// Black.
        /// </summary>
        public void SelectParametersInSelectedFeatureParameterListsControl(ParameterListControl transferListParameterListsControl)
        {
            foreach (DataGridViewRow dataRowInTransferList in transferListParameterListsControl.parameterDataGridView.Rows)
            {
                string paramName = (string)dataRowInTransferList.Cells[0].Value;
                foreach (DataGridViewRow dataRowInSelectionList in parameterDataGridView.Rows)
                {
                    if (paramName == (string)dataRowInSelectionList.Cells[0].Value)
                    {
                        dataRowInSelectionList.DefaultCellStyle.ForeColor = System.Drawing.Color.DarkGray;
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first row with a matching name; returns false when none matches.
        /// </summary>
        public bool DeleteDataRow(string parameterName)
        {
            DataGridViewRowCollection dataRows = parameterDataGridView.Rows;
            foreach (DataGridViewRow dataGridViewRow in dataRows)
            {
                if ((string)dataGridViewRow.Cells[0].Value == parameterName)
                {
                    dataRows.Remove(dataGridViewRow);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the selected rows that are not yet marked to the mate list and grays them here.
        /// Nothing happens with an empty selection, and the mate's AddDataRow skips names it
        /// already holds.
        /// </summary>
        public void AddSelectionToMateList(bool sortByRowNum = true)
        {
            DataGridViewSelectedRowCollection selectedRows = parameterDataGridView.SelectedRows;
            if (selectedRows.Count == 0)
            {
                return;
            }

            // Without row-number order, rows reach the mate list in the order of the SelectedRows
            // collection.
            if (!sortByRowNum)
            {
                foreach (DataGridViewRow dataGridViewRow in selectedRows)
                {
                    if (dataGridViewRow.Cells[0].Style.ForeColor != Color.DarkGray)
                    {
                        _MateListControl.AddDataRow(dataGridViewRow);
                        dataGridViewRow.DefaultCellStyle.ForeColor = System.Drawing.Color.DarkGray;
                    }
                }
            }
            else
            {
                // Row indices are collected first and sorted, so the mate list receives rows in
                // their on-screen order.
                List<int> addList = new System.Collections.Generic.List<int>();
                foreach (DataGridViewRow dataGridViewRow in selectedRows)
                {
                    if (dataGridViewRow.Cells[0].Style.ForeColor != Color.DarkGray)
                    {
                        addList.Add(dataGridViewRow.Index);
                        dataGridViewRow.DefaultCellStyle.ForeColor = System.Drawing.Color.DarkGray;
                    }
                }

                // Selected rows at indices 5, 2 and 7 become [2, 5, 7], and the mate list gets
                // them in that order.
                addList.Sort();

                foreach (int i in addList)
                {
                    _MateListControl.AddDataRow(parameterDataGridView.Rows[i]);
                }
            }
        }

        public void AttachKeyPressEventHandler()
        {
            parameterDataGridView.KeyDown += new KeyEventHandler(parameterDataGridView_KeyDown);
        }

        public void AttachRightMouseKeyEventHandler()
        {
            parameterDataGridView.MouseDown += parameterDataGridView_MouseDown;
        }

        /// <summary>
        /// Double-click adds to the list passed here, replacing any mate set earlier.
        /// </summary>
        public void AttachMouseDoubleClickEventHandler(ParameterListControl listToAddDataTo)
        {
            parameterDataGridView.CellContentDoubleClick += parameterDataGridView_CellContentDoubleClick;
            _MateListControl = listToAddDataTo;
        }

        /// <summary>
        /// Records the comparer that both the SortCompare handler and Sort will use.
        /// </summary>
        public void AttachSortEventHandler(System.Collections.IComparer parameterComparer)
        {
            parameterDataGridView.SortCompare += parameterDataGridView_SortCompare;
            _ParameterDataComparer = parameterComparer;
        }

        internal void AttachMouseUpEventHandler()
        {
            parameterDataGridView.MouseUp += parameterDataGridView_MouseUp;
        }

        /// <summary>
        /// Links the transfer list that the upper tooltip handler and the selected-feature mouse-up
        /// read, and mirrors selection into it on mouse-up.
        /// </summary>
        internal void AttachMouseUpEventHandler(ParameterListControl transferListParameterListsControl)
        {
            _TransferListParameterListsControl = transferListParameterListsControl;
            parameterDataGridView.MouseUp += SelectedFeatureParameterDataGridView_MouseUp;
        }

        #endregion Public Methods

        #region Private Helper Methods

        /// <summary>
        /// With no rows, the menu is emptied so the popup shows nothing to act on; otherwise the
        /// items are restored.
        /// </summary>
        private void contextMenu_BeforePopUp(object sender, System.EventArgs args)
        {
            if (parameterDataGridView.RowCount == 0)
            {
                this.ContextMenu.MenuItems.Clear();
            }
            else
            {
                AddContextMenuItems(this.ContextMenu, true);
            }
        }

        private void contextMenu_BeforePopUpUpperDialog(object sender, System.EventArgs args)
        {
            if (parameterDataGridView.RowCount == 0)
            {
                this.ContextMenu.MenuItems.Clear();
            }
            else
            {
                AddContextMenuItems(this.ContextMenu, false);
            }
        }

        /// <summary>
        /// A right click on a row outside the current selection makes that row the only one
        /// selected, so the context menu acts on it; a right click inside a multi-row selection
        /// keeps it. A left click passes the row's name to OnMouseDown.
        /// </summary>
        private void parameterDataGridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var hit = parameterDataGridView.HitTest(e.X, e.Y);
                // HitTest gives RowIndex -1 over headers or empty grid space, and those clicks are
                // ignored.
                if (hit.RowIndex >= 0)
                {
                    DataGridViewRow clicked = parameterDataGridView.Rows[hit.RowIndex];
                    if (!parameterDataGridView.SelectedRows.Contains(clicked))
                    {
                        parameterDataGridView.ClearSelection();
                        clicked.Selected = true;
                    }
                }
            }//Right mouse buttons
            else if (e.Button == MouseButtons.Left)
            {
                var hit = parameterDataGridView.HitTest(e.X, e.Y);
                if (hit.RowIndex >= 0)
                {
                    DataGridViewRow clicked = parameterDataGridView.Rows[hit.RowIndex];
                    OnMouseDown(clicked.Cells[0].Value);
                }
            }
        }

        private void parameterDataGridView_ContextMenuSortItem_Click(object sender, System.EventArgs args)
        {
            Sort();
        }

        /// <summary>
        /// Sets matching rows in the selected-feature list back to Black before removing every row
        /// here, so those names can be moved again.
        /// </summary>
        private void parameterDataGridView_ContextMenuClearItem_Click(object sender, System.EventArgs args)
        {
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.Rows)
            {
                foreach (DataGridViewRow selRow in _SelectedFeatureParameterListsControl.parameterDataGridView.Rows)
                {
                    if (selRow.Cells[0].Value.ToString() == dataGridViewRow.Cells[0].Value.ToString())
                    {
                        selRow.DefaultCellStyle.ForeColor = Color.Black;
                    }
                }
            }
            parameterDataGridView.Rows.Clear();
        }

        /// <summary>
        /// Each removed name's counterpart in the selected-feature list is set back to Black.
        /// </summary>
        private void parameterDataGridView_ContextMenuDeleteItem_Click(object sender, System.EventArgs args)
        {
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.SelectedRows)
            {
                parameterDataGridView.Rows.Remove(dataGridViewRow);
                foreach (DataGridViewRow selRow in _SelectedFeatureParameterListsControl.parameterDataGridView.Rows)
                {
                    if (selRow.Cells[0].Value.ToString() == dataGridViewRow.Cells[0].Value.ToString())
                    {
                        selRow.DefaultCellStyle.ForeColor = Color.Black;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each selected row that is neither marked nor already in the mate list, graying it
        /// here first.
        /// </summary>
        private void parameterDataGridView_ContextMenuAddItem_Click(object sender, System.EventArgs e)
        {
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.SelectedRows)
            {
                string parameterName = (string)dataGridViewRow.Cells[0].Value;
                if (dataGridViewRow.Cells[0].Style.ForeColor != Color.DarkGray && !_MateListControl.ListContainsParameterName(parameterName))
                {
                    dataGridViewRow.DefaultCellStyle.ForeColor = System.Drawing.Color.DarkGray;
                    _MateListControl.AddDataRow(dataGridViewRow);
                }
            }
        }

        /// <summary>
        /// Same rule as Add, applied to every row in the grid.
        /// </summary>
        private void parameterDataGridView_ContextMenuAddAllItem_Click(object sender, System.EventArgs e)
        {
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.Rows)
            {
                string parameterName = (string)dataGridViewRow.Cells[0].Value;
                if (dataGridViewRow.Cells[0].Style.ForeColor != Color.DarkGray && !_MateListControl.ListContainsParameterName(parameterName))
                {
                    dataGridViewRow.DefaultCellStyle.ForeColor = System.Drawing.Color.DarkGray;
                    _MateListControl.AddDataRow(dataGridViewRow);
                }
            }
        }

        private void parameterDataGridView_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores the click when no mate list is linked or when the header was double-clicked.
            if (_MateListControl == null || e.RowIndex < 0)
            {
                return;
            }

            DataGridViewRow dataGridViewRow = parameterDataGridView.Rows[e.RowIndex];

            string parameterName = (string)dataGridViewRow.Cells[0].Value;
            if (dataGridViewRow.Cells[0].Style.ForeColor != Color.DarkGray && !_MateListControl.ListContainsParameterName(parameterName))
            {
                _MateListControl.AddDataRow(dataGridViewRow);
                dataGridViewRow.DefaultCellStyle.ForeColor = System.Drawing.Color.DarkGray;
            }
        }

        /// <summary>
        /// Delete removes the selected rows and sets their names back to Black in the
        /// selected-feature list, in the same way as the Delete menu item.
        /// </summary>
        private void parameterDataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DataGridViewSelectedRowCollection selectedRows = parameterDataGridView.SelectedRows;
                DataGridViewRowCollection dataGridViewRows = parameterDataGridView.Rows;
                if (selectedRows.Count != 0)
                {
                    // Loop throuh each selected row
                    foreach (DataGridViewRow selectedRow in selectedRows)
                    {
                        dataGridViewRows.Remove(selectedRow);
                        foreach (DataGridViewRow dataGridViewRow in _SelectedFeatureParameterListsControl.parameterDataGridView.Rows)
                        {
                            if (dataGridViewRow.Cells[0].Value.ToString() == selectedRow.Cells[0].Value.ToString())
                            {
                                dataGridViewRow.DefaultCellStyle.ForeColor = Color.Black;
                            }
                        }
                    }// Delete selected rows
                }
            }
        }

        // Sorting
        private void parameterDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            // Handles column-header sorting. Without a comparer it compares the cell texts with
            // culture-aware String.Compare and breaks ties on columns other than "Value" using the
            // cells in the "Name" column. With a comparer it compares the two cell texts.
            if (_ParameterDataComparer == null)
            {
                e.SortResult = System.String.Compare(e.CellValue1.ToString(), e.CellValue2.ToString());
                if (e.SortResult == 0 && e.Column.Name != "Value")
                {
                    e.SortResult = System.String.Compare(
                        parameterDataGridView.Rows[e.RowIndex1].Cells["Name"].Value.ToString(),
                        parameterDataGridView.Rows[e.RowIndex2].Cells["Name"].Value.ToString());
                }
                // Handled must be true, or the grid ignores SortResult and uses its own
                // comparison.
                e.Handled = true;
            }
            else
            {
                e.SortResult = _ParameterDataComparer.Compare(e.CellValue1.ToString(), e.CellValue2.ToString());
                e.Handled = true;
            }
        }

        private void parameterDataGridView_MouseUp(object sender, MouseEventArgs e)
        {
            // Collects the names selected here, clears every selection in the selected-feature
            // list, then selects the rows there that have the same names.
            List<string> prevSelectedRows = new List<string>();
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.SelectedRows)
            {
                if (dataGridViewRow.Selected)
                {
                    prevSelectedRows.Add((string)dataGridViewRow.Cells[0].Value);
                }
            }

            // _SelectedFeatureParameterListsControl must be linked before this handler runs.
            var secondListingRows = _SelectedFeatureParameterListsControl.parameterDataGridView.Rows;
            foreach (DataGridViewRow dataGridViewRow in secondListingRows)
            {
                dataGridViewRow.Selected = false;
            }

            foreach (string param in prevSelectedRows)
            {
                foreach (DataGridViewRow dataGridViewRow in secondListingRows)
                {
                    if ((string)dataGridViewRow.Cells[0].Value == param)
                    {
                        dataGridViewRow.Selected = true;
                    }
                }
            }
        }

        private void SelectedFeatureParameterDataGridView_MouseUp(object sender, MouseEventArgs e)
        {
            // Raises OnMouseDown once per selected row, then mirrors the selection by name into
            // the transfer list, clearing its earlier selection first.
            List<string> prevSelectedRows = new List<string>();
            foreach (DataGridViewRow dataGridViewRow in parameterDataGridView.SelectedRows)
            {
                if (dataGridViewRow.Selected)
                {
                    OnMouseDown(dataGridViewRow.Cells[0].Value);
                    prevSelectedRows.Add((string)dataGridViewRow.Cells[0].Value);
                }
            }

            var secondListingRows = _TransferListParameterListsControl.parameterDataGridView.Rows;
            foreach (DataGridViewRow dataGridViewRow in secondListingRows)
            {
                dataGridViewRow.Selected = false;
            }

            foreach (string param in prevSelectedRows)
            {
                foreach (DataGridViewRow dataGridViewRow in secondListingRows)
                {
                    if ((string)dataGridViewRow.Cells[0].Value == param)
                    {
                        dataGridViewRow.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Adapts a value comparer to whole grid rows by comparing their name cells; Sort always
        /// passes it a non-null comparer.
        /// </summary>
        private class RowComparer : System.Collections.IComparer
        {
            private System.Collections.IComparer _DataComparer;

            public RowComparer(System.Collections.IComparer dataComparer)
            {
                _DataComparer = dataComparer;
            }

            public int Compare(object x, object y)
            {
                DataGridViewRow rowX = (DataGridViewRow)x;
                DataGridViewRow rowY = (DataGridViewRow)y;
                if (_DataComparer != null)
                {
                    // Passes the raw cell objects (the name strings) unchanged, whereas the
                    // SortCompare handler passes their ToString results.
                    return _DataComparer.Compare(rowX.Cells[0].Value, rowY.Cells[0].Value);
                }
                else
                {
                    return System.String.Compare(rowX.Cells[0].Value.ToString(), rowY.Cells[0].Value.ToString());
                }
            }
        }
        #endregion Private Helper Methods

        #region Dispose

        /// <summary>
        /// Releases the designer container when there is one, then lets the base class dispose the
        /// control and its child grid.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer Code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Read-only, full-row selection, and no user-added or user-deleted rows. Rows change only
        /// through this class's methods and handlers.
        /// </summary>
        private System.Windows.Forms.DataGridView parameterDataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn valueDataGridViewTextBoxColumn;

        /// <summary>
        /// Builds the grid with its name and value columns. The name column's larger fill weight
        /// gives it most of the width.
        /// </summary>
        private void InitializeComponent()
        {
            this.parameterDataGridView = new System.Windows.Forms.DataGridView();
            this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.valueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.parameterDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // parameterDataGridView
            // 
            this.parameterDataGridView.AllowUserToAddRows = false;
            this.parameterDataGridView.AllowUserToDeleteRows = false;
            this.parameterDataGridView.AllowUserToResizeRows = false;
            this.parameterDataGridView.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.parameterDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.parameterDataGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.parameterDataGridView.BackgroundColor = System.Drawing.Color.White;
            this.parameterDataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.parameterDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.parameterDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameDataGridViewTextBoxColumn,
            this.valueDataGridViewTextBoxColumn});
            this.parameterDataGridView.Location = new System.Drawing.Point(16, 35);
            this.parameterDataGridView.Name = "parameterDataGridView";
            this.parameterDataGridView.ReadOnly = true;
            this.parameterDataGridView.RowHeadersVisible = false;
            this.parameterDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.parameterDataGridView.Size = new System.Drawing.Size(205, 224);
            this.parameterDataGridView.TabIndex = 3;
            // 
            // nameDataGridViewTextBoxColumn
            // 
            this.nameDataGridViewTextBoxColumn.FillWeight = 139.0863F;
            this.nameDataGridViewTextBoxColumn.HeaderText = "Name";
            this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
            this.nameDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // valueDataGridViewTextBoxColumn
            // 
            this.valueDataGridViewTextBoxColumn.FillWeight = 60.9137F;
            this.valueDataGridViewTextBoxColumn.HeaderText = "Value";
            this.valueDataGridViewTextBoxColumn.Name = "valueDataGridViewTextBoxColumn";
            this.valueDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // ParameterListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.parameterDataGridView);
            this.Name = "ParameterListControl";
            this.Size = new System.Drawing.Size(234, 502);
            ((System.ComponentModel.ISupportInitialize)(this.parameterDataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
