/*
 * Builds the selection page's controls in one fixed pass. The Settings group gets a sorted
 * selection list, four checkable filter buttons, Add, Delete, Clear and Merge buttons, a name
 * textbox, and an entity selection box with its own buttons; the Options group gets a checkbox and
 * a Revert to Saved button. Shared locals are reset before each AddControl call, and each new
 * control is cast to its layout interface to set position, width and resize locks. Later positions
 * are computed from earlier controls' Top and Height, so creation order matters, and the two
 * Initialize calls run only once their controls exist.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.Bidirectional.Base;
using Rennetor.ComAddIn.AddIn;
using Microsoft.CSharp;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.ComAddIn.ZalviTia.Common;

namespace Rennetor.ComAddIn.ZalviTia.SelectionTransfer
{
#region SelectionsPropertyManagerPage implementation
	public partial class SelectionsPropertyManagerPage : Form
	{
		///////////////////////////////////////////////////////////////
		// Control Creation: Group1, Controls, EventHandler Subscribe//
		///////////////////////////////////////////////////////////////
		private void AddControls()
		{
			// -1 is only a starting value; every control block below sets these before passing
			// them on.
			short controlType = -1, align = -1;
			// options holds bit flags taken from the add-control or group-box enums, ORed together
			// and cast to int, because AddControl and AddGroupBox take their flags as an int.
			int options = -1;
			// AddControl takes the visible caption as its third argument and the tooltip as its
			// last. The calls below pass tip third and caption last, so tip holds the shown text
			// and caption the tooltip.
			string caption = "", tip = "";
			// listBoxHeight and margin set the vertical layout below the list. The name label sits
			// at 100 + 100 = 200, and the entity rows are measured down from there.
			short listBoxHeight = 100;
			// margin is an int, so every sum that uses it is an int and has to be cast back to
			// short before it is assigned to a Top.
			int margin = 100;
			// bitmapFile is reused for every button and holds the file name returned by
			// CreateFileFromResourceBitmap for the current button's embedded image.
			string bitmapFile;
			// control is reused as the layout handle of whichever control was just created, and
			// each block reassigns it before setting Left, Top, Width or resize options on its own
			// control.
			PropertyManagerPageControl control;

			// Common Controls //
			options = (int)(swAddGroupBoxOptions_e.swGroupBoxOptions_Expanded | swAddGroupBoxOptions_e.swGroupBoxOptions_Visible);

			// Settings Group //
			tip = LocalizationHelper.LocalizeAndCapitalize("Settings");
			// Group 1 holds the selection list, name and entity controls; the Options group added
			// later uses 2.
			_Selections_PM_Group = _SwPropertyManangerPage.AddGroupBox(_GroupID_Selections
				, tip
				, options);

			// Label //
			controlType = (short)(swPropertyManagerPageControlType_e.swControlType_Label);
			align = (short)(swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge);
			// Enabled and Visible are combined as flags; every control added in this method uses
			// this same pair, while the two groups use Expanded and Visible.
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = "";
			// For this label the localized word is the text shown, because tip is passed in the
			// caption position; caption, which becomes the tooltip, stays empty.
			tip = LocalizationHelper.Localize("Selections");
			// The label's position and width are set after it is created, and the filter buttons
			// and list box are placed relative to its Top and Width.
			_SelectionsList_PM_Label = _Selections_PM_Group.AddControl(_LabelID_SelectionsList, controlType, tip,
				align, options, caption);
			// The layout properties are set through the control interface, which each page control
			// also implements, rather than through the label object itself.
			IPropertyManagerPageControl labelControl = (IPropertyManagerPageControl)_SelectionsList_PM_Label;
			labelControl.Left = 0;
			labelControl.Top = 20;
			// The label's Width of 10 fixes where the filter row begins: addAtLeft below is 10 +
			// 17 = 27.
			labelControl.Width = 10;

			// ListBox //
			short addAtLeft = (short)(labelControl.Width + 17);
			controlType = (short)(swPropertyManagerPageControlType_e.swControlType_Listbox);
			align = (short)(swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge);
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = "";
			tip = "";
			_SelectionsList_PM_Listbox = _Selections_PM_Group.AddControl(_SelectionTransferListID, controlType, tip,
				align, options, caption);
			// The Sorted style shows selection names alphabetically, not in the order they were
			// added.
			_SelectionsList_PM_Listbox.Style = (int)(swPropMgrPageListBoxStyle_e.swPropMgrPageListBoxStyle_Sorted);
			// Changing listBoxHeight also moves the name and entity controls, because their Tops
			// are measured from it and not from the list's real bottom at 28 + 100 = 128.
			_SelectionsList_PM_Listbox.Height = listBoxHeight;
			// This handle is kept in its own variable, not the shared control local, because the
			// Add, Delete, Clear and Merge buttons read its Top later.
			PropertyManagerPageControl listBoxControl = (PropertyManagerPageControl)_SelectionsList_PM_Listbox;
			// Locking both edges lets the list stretch with the pane, while the LockRight-only
			// buttons keep their distance from the right edge.
			listBoxControl.OptionsForResize = (int)((swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockLeft | swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight));
			listBoxControl.Left = 0;
			// The list starts 8 below the label, so the label and filter button row sits above it.
			listBoxControl.Top = (short)(labelControl.Top + 8);
			// Width 88 leaves room on the right: the list spans 0 to 88, and the button column
			// starts at 96, 8 past its edge.
			listBoxControl.Width = 88;

			// FilterObject Bitmap Button //
			controlType = (short)swPropertyManagerPageControlType_e.swControlType_CheckableBitmapButton;
			// The enum cast to int is a constant that fits in a short, so it converts to align
			// without an explicit short cast; a non-constant int would not compile here.
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			// For the filter buttons the localized name goes in the tooltip position and tip stays
			// empty, so each button shows its bitmap with the name as hover text.
			caption = LocalizationHelper.Localize("Filter Object Selections");
			tip = "";
			_FilterObject_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Filter_Object, controlType, tip,
				align, options, caption);
			// The resource name is resolved against thisAssembly, and the returned file name is
			// what SetBitmapsByName2 receives.
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.selectobjects_3d.png",
					thisAssembly);
			// The same file is passed for both bitmap arguments, so one image serves in both
			// places the call accepts.
			_FilterObject_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			// Each filter button starts unpressed.
			_FilterObject_PM_Button.Checked = false;
			control = (PropertyManagerPageControl)_FilterObject_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			// All filter buttons share the label's Top, so they line up on one row with it.
			control.Width = 16;
			// Top 20 puts the button row level with the label, above the list at 28.
			control.Top = labelControl.Top;
			// The first filter button sits at 27, so with its width of 16 it spans 27 to 43.
			control.Left = addAtLeft;

			// FilterBoundary Bitmap Button //
			addAtLeft += 17;
			controlType = (short)swPropertyManagerPageControlType_e.swControlType_CheckableBitmapButton;
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = LocalizationHelper.Localize("Filter Face Selections");
			tip = "";
			_FilterBoundary_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Filter_Boundary, controlType, tip,
				align, options, caption);
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.boundarylevel_3d.png",
					thisAssembly);
			_FilterBoundary_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			_FilterBoundary_PM_Button.Checked = false;
			control = (PropertyManagerPageControl)_FilterBoundary_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			control.Top = labelControl.Top;
			// Each step of 17 is the button width of 16 plus a gap of 1. The four filter buttons
			// land at 27, 44, 61 and 78, and the last ends at 94, just left of the button column
			// at 96.
			control.Left = addAtLeft;

			// FilterEdge Bitmap Button //
			addAtLeft += 17;
			controlType = (short)swPropertyManagerPageControlType_e.swControlType_CheckableBitmapButton;
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = LocalizationHelper.Localize("Filter Edge Selections");
			tip = "";
			_FilterEdge_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Filter_Edge, controlType, tip,
				align, options, caption);
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.edgelevel_3d.png",
					thisAssembly);
			_FilterEdge_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			_FilterEdge_PM_Button.Checked = false;
			control = (PropertyManagerPageControl)_FilterEdge_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			control.Top = labelControl.Top;
			control.Left = addAtLeft;

			// FilterVertex Bitmap Button //
			addAtLeft += 17;
			controlType = (short)swPropertyManagerPageControlType_e.swControlType_CheckableBitmapButton;
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = LocalizationHelper.Localize("Filter Vertex Selections");
			tip = "";
			_FilterVertex_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Filter_Vertex, controlType, tip,
				align, options, caption);
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.pointlevel_3d.png",
					thisAssembly);
			_FilterVertex_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			_FilterVertex_PM_Button.Checked = false;
			control = (PropertyManagerPageControl)_FilterVertex_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			control.Top = labelControl.Top;
			// At 78 this is the last filter. A fifth step of 17 would give 95, which would run
			// into the button column at 96.
			control.Left = addAtLeft;

			// Add Bitmap Button //
			controlType = (short)(swPropertyManagerPageControlType_e.swControlType_BitmapButton);
			// The action buttons are plain bitmap buttons, not checkable ones, so they have no
			// Checked state to reset.
			align = (short)(swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge);
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			// Add, Delete, Clear and Merge also carry their names only as tooltips, because tip
			// stays empty.
			caption = LocalizationHelper.Localize("Add");
			tip = "";
			_AddSelection_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Selections_Add, controlType, tip,
				align, options, caption);
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.llcad_add_selection_16.png",
					thisAssembly);
			_AddSelection_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			control = (PropertyManagerPageControl)_AddSelection_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			// The Add button is level with the top of the list at 28, and the next three step down
			// by 16, giving 44, 60 and 76.
			control.Top = listBoxControl.Top;
			// Left 96 is shared by this column of four buttons and by the two entity buttons
			// further down.
			control.Left = 96;

			// Delete Bitmap Button //
			controlType = (short)(swPropertyManagerPageControlType_e.swControlType_BitmapButton);
			align = (short)(swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge);
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = LocalizationHelper.Localize("Delete");
			tip = "";
			_DeleteSelection_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Selections_Delete, controlType, tip,
				align, options, caption);
			// This image resource is also used by the entity Delete button below.
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.delete_selected.png",
					thisAssembly);
			_DeleteSelection_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			control = (PropertyManagerPageControl)_DeleteSelection_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			// Top is 28 + 16 = 44, one button step below Add.
			control.Top = (short)(listBoxControl.Top + 16);
			control.Left = 96;

			// Clear Bitmap Button //
			controlType = (int)(swPropertyManagerPageControlType_e.swControlType_BitmapButton);
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = LocalizationHelper.Localize("Clear");
			tip = "";
			_ClearSelections_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Selections_Clear, controlType, tip,
				align, options, caption);
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.clear_selection.png",
					thisAssembly);
			_ClearSelections_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			control = (PropertyManagerPageControl)_ClearSelections_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			// Top is 28 + 16 + 16 = 60, the third slot in the column.
			control.Top = (short)(listBoxControl.Top + 16 +
															 16);
			control.Left = 96;

			// Merge Bitmap Button //
			controlType = (int)(swPropertyManagerPageControlType_e.swControlType_BitmapButton);
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = LocalizationHelper.Localize("Merge");
			tip = "";
			_MergeSelections_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Selections_Merge, controlType, tip,
				align, options, caption);
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.llcad_merge_selections_16.png",
					thisAssembly);
			_MergeSelections_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			control = (PropertyManagerPageControl)_MergeSelections_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			// Top is 28 + 48 = 76, the fourth slot, still above the list's bottom at 128.
			control.Top = (short)(listBoxControl.Top + 16 +
															 16 + 16);
			control.Left = 96;

			// Name Label //
			controlType = (short)(swPropertyManagerPageControlType_e.swControlType_Label);
			align = (short)(swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge);
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = "";
			tip = LocalizationHelper.Localize("Name");
			_Name_PM_Label = _Selections_PM_Group.AddControl(_LabelID_Name, controlType, tip,
				align, options, caption);
			((PropertyManagerPageControl)_Name_PM_Label).Top = (short)(listBoxHeight + margin);

			// Selection Name //
			controlType = (int)(swPropertyManagerPageControlType_e.swControlType_Textbox);
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = "";
			tip = "";
			_SelectionName_PM_Textbox = _Selections_PM_Group.AddControl(_TextboxID_Name, controlType, tip,
				align, options, caption);
			control = (PropertyManagerPageControl)_SelectionName_PM_Textbox;
			// The textbox sits 12 below the Name label, at 200 + 12 = 212.
			control.Top = (short)(listBoxHeight + margin + 12);
			control.Left = 0;
			control.Width = 88;
			// Locked on both sides, the name box stretches with the pane like the list above it.
			control.OptionsForResize = (int)(swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockLeft | swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight);
			// This runs only after the textbox exists, because the setup in it may rely on the
			// name control.
			InitializeSelectionBox();

			// Defined Selections //
			controlType = (short)(swPropertyManagerPageControlType_e.swControlType_Label);
			align = (short)(swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge);
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = "";
			tip = LocalizationHelper.Localize("Entities");
			// The Entities label's Top uses the textbox Height read at run time, giving 200 +
			// Height + 100, so it can only be computed after the textbox is created.
			_SelectionEntityList_PM_Label = _Selections_PM_Group.AddControl(_LabelID_SelectionEntityList, controlType, tip,
				align, options, caption);
			((PropertyManagerPageControl)_SelectionEntityList_PM_Label).Top = (short)(listBoxHeight + margin + _SelectionName_PM_Textbox.Height + margin);

			// Delete Entity //
			controlType = (int)(swPropertyManagerPageControlType_e.swControlType_BitmapButton);
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			// The caption Delete is the same as for the selection Delete button, so both show the
			// same tooltip.
			caption = LocalizationHelper.Localize("Delete");
			tip = "";
			_DeleteEntity_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Entities_Delete, controlType, tip,
				align, options, caption);
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.delete_selected.png",
					thisAssembly);
			_DeleteEntity_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			control = (PropertyManagerPageControl)_DeleteEntity_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			// This matches the selection box's Top below (the same expression + 8), so the entity
			// buttons line up with its first row.
			control.Top = (short)(listBoxHeight + margin + _SelectionName_PM_Textbox.Height + margin + 8);
			control.Left = 96;

			// Clear Entity //
			controlType = (int)(swPropertyManagerPageControlType_e.swControlType_BitmapButton);
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = LocalizationHelper.Localize("Clear");
			tip = "";
			_ClearEntities_PM_Button = _Selections_PM_Group.AddControl(_ButtonID_Entities_Clear, controlType, tip,
				align, options, caption);
			bitmapFile = iBmp.CreateFileFromResourceBitmap("zalvitia.Images.clear_selection.png",
					thisAssembly);
			_ClearEntities_PM_Button.SetBitmapsByName2(bitmapFile, bitmapFile);
			control = (PropertyManagerPageControl)_ClearEntities_PM_Button;
			control.OptionsForResize = (int)swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight;
			control.Width = 16;
			control.Top = 17;
			// The Clear button sits 16 below the Delete entity button, so the two are stacked like
			// the selection buttons above.
			control.Top = (short)(listBoxHeight + margin + _SelectionName_PM_Textbox.Height + margin + 8 +
																		16);
			
			// Left 96 puts the entity buttons in line with the selection button column above.
			control.Left = 96;

			// Selections listbox //
			controlType = (int)(swPropertyManagerPageControlType_e.swControlType_Selectionbox);
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = "";
			tip = "";
			// The Selectionbox control type holds entities picked in the model, unlike the plain
			// list box above, which holds text items.
			_SelectionEntityList_PM_Selectionbox = _Selections_PM_Group.AddControl(_SelectionEntityListID, controlType, tip,
				align, options, caption);
			// The entity box uses the same height as the selection list, so both lists look the
			// same.
			_SelectionEntityList_PM_Selectionbox.Height = listBoxHeight;
			control = (PropertyManagerPageControl)_SelectionEntityList_PM_Selectionbox;
			control.Left = 0;
			// The box sits 8 below the Entities label, in the same way the selection list sits 8
			// below its label.
			control.Top = (short)(listBoxHeight + margin + _SelectionName_PM_Textbox.Height + margin + 8);
			// Width 88 and the locks on both sides match the list box, so the entity box and its
			// buttons line up with the upper section.
			control.Width = 88;
			control.OptionsForResize = (int)(swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockLeft | swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockRight);
			// This is called after the box is created and positioned.
			InitializeSelectionEntityBox();

			// Options Group //
			options = (int)(swAddGroupBoxOptions_e.swGroupBoxOptions_Expanded | swAddGroupBoxOptions_e.swGroupBoxOptions_Visible);
			tip = LocalizationHelper.Localize("Options");
			// AddGroupBox takes ID, caption and options, so tip supplies the title of the Options
			// group, as it did for the Settings group.
			_Options_PM_Group = _SwPropertyManangerPage.AddGroupBox(_GroupID_Options
				, tip
				, options);

			// Material Selection checkbox //
			controlType = (short)swPropertyManagerPageControlType_e.swControlType_Checkbox;
			// Both Options controls use Indent alignment, unlike the LeftEdge used in the Settings
			// group, and Left is still set to 0 after creation.
			align = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_Indent;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = "";
			tip = LocalizationHelper.Localize("Auto-generate_selections_from_materials");
			_GenerateMaterialSelections_PM_CheckBox = _Options_PM_Group.AddControl(_CheckBoxID_GenerateMaterialSelections, controlType, tip,
				align, options, caption);
			control = (PropertyManagerPageControl)_GenerateMaterialSelections_PM_CheckBox;
			control.Left = 0;
			// With only the left edge locked, the checkbox keeps its size when the pane is
			// resized.
			control.OptionsForResize = (int)(swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockLeft);

			// Revert To Saved Button //
			controlType = (int)(swPropertyManagerPageControlType_e.swControlType_Button);
			// A plain Button shows text rather than a bitmap, so no image file is created for it.
			align = (int)swPropertyManagerPageControlLeftAlign_e.swControlAlign_Indent;
			options = (int)(swAddControlOptions_e.swControlOptions_Enabled | swAddControlOptions_e.swControlOptions_Visible);
			caption = "";
			// The two leading spaces are part of the text that is shown.
			tip = "  " + LocalizationHelper.LocalizeAndCapitalize("Revert to Saved");
			_RevertToSaved_PM_Button = _Options_PM_Group.AddControl(_ButtonID_RevertToSaved, controlType, tip,
				align, options, caption);
			control = (PropertyManagerPageControl)_RevertToSaved_PM_Button;
			// The button has a fixed width of 64 and is locked on the left only, so it does not
			// stretch with the pane.
			control.Width = 64;
			control.Left = 0;
			// Only the left edge is locked, as for the checkbox above, so both Options controls
			// keep their set size when the pane is resized.
			control.OptionsForResize = (int)(swPropMgrPageControlOnResizeOptions_e.swControlOptionsOnResize_LockLeft);
		}
#endregion
	}
}
