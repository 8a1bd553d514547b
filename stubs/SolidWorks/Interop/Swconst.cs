// Stand-in for the SolidWorks interop assembly SolidWorks.Interop.swconst: the host's enums, only the values the
// add-in uses. Values that the add-in's code fixes (selection and body type codes) are kept; the rest are just distinct.
namespace SolidWorks.Interop.swconst
{
	public enum swAddControlOptions_e { swControlOptions_Visible = 1, swControlOptions_Enabled = 2, swControlOptions_SmallGapAbove = 4 }
	public enum swAddGroupBoxOptions_e { swGroupBoxOptions_Checkbox = 1, swGroupBoxOptions_Checked = 2, swGroupBoxOptions_Visible = 4, swGroupBoxOptions_Expanded = 8 }
	public enum swBodyType_e { swAllBodies = -1, swSolidBody = 0, swSheetBody = 1, swWireBody = 2 }
	public enum swCommandItemType_e { swMenuItem = 1, swToolbarItem = 2 }
	public enum swCommandTabButtonTextDisplay_e { swCommandTabButton_NoText = 0, swCommandTabButton_TextHorizontal = 1, swCommandTabButton_TextBelow = 2 }
	public enum swComponentVisibilityState_e { swComponentHidden = 0, swComponentVisible = 1 }
	public enum swConstrainedStatus_e { swUnknownConstraint = 1, swUnderConstrained = 2, swFullyConstrained = 3, swOverConstrained = 4 }
	public enum swDestroyNotifyType_e { swDestroyNotifyDestroy = 0, swDestroyNotifyHidden = 1 }
	public enum swDimensionDrivenState_e { swDimensionDrivenUnknown = 0, swDimensionDriven = 1, swDimensionDriving = 2 }
	/// <summary>
	/// The host's own enum has further document kinds after drawing, such as imported parts and
	/// assemblies, which have no member here; a cast of such a code still gives a swDocumentTypes_e
	/// value, but ToString shows only the number.
	/// </summary>
	public enum swDocumentTypes_e { swDocNONE = 0, swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
	public enum swEditStatus_e { swNotEditing = 0, swIs3DSketch = 1 }
	public enum swFeatureSuppressionAction_e { swSuppressFeature = 0, swUnSuppressFeature = 1 }
	public enum swFileSaveAsVersion_e { swSaveAsCurrentVersion = 0 }
	public enum swInsertOptions_e { swInsertWithoutOptions = 0 }
	public enum swLengthUnit_e { swMM = 0, swCM = 1, swMETER = 2, swINCHES = 3, swFEET = 4, swFEETINCHES = 5, swANGSTROM = 6, swNANOMETER = 7, swMICRON = 8, swMIL = 9, swUIN = 10 }
	public enum swMenuItemEnabled_e { swMenuItemDisabled = 0, swMenuItemEnabled = 1, swMenuItemGrayCheck = 2, swMenuItemChecked = 3, swMenuItemHidden = 4 }
	public enum swPaintPasses_e { swPaintPassDynamicPush = 0 }
	public enum swPropMgrPageControlOnResizeOptions_e { swControlOptionsOnResize_LockLeft = 1, swControlOptionsOnResize_LockRight = 2 }
	public enum swPropMgrPageListBoxStyle_e { swPropMgrPageListBoxStyle_Sorted = 1, swPropMgrPageListBoxStyle_MultipleItemSelect = 2 }
	public enum swPropertyManagerPageCloseReasons_e { swPropertyManagerPageClose_Okay = 1, swPropertyManagerPageClose_Cancel = 2 }
	public enum swPropertyManagerPageControlLeftAlign_e { swControlAlign_LeftEdge = 1, swControlAlign_Indent = 2 }
	public enum swPropertyManagerPageControlType_e { swControlType_Label = 1, swControlType_Checkbox = 2, swControlType_Button = 3, swControlType_Textbox = 5, swControlType_Listbox = 6, swControlType_Selectionbox = 8, swControlType_ActiveX = 10, swControlType_BitmapButton = 11, swControlType_CheckableBitmapButton = 12 }
	public enum swPropertyManagerPageListBoxStyle_e { swPropertyManagerPageListBoxStyle_Sorted = 1, swPropertyManagerPageListBoxStyle_MultipleItemSelect = 2 }
	public enum swPropertyManagerPageOptions_e { swPropertyManagerOptions_OkayButton = 1, swPropertyManagerOptions_CancelButton = 2, swPropertyManagerOptions_LockedPage = 4, swPropertyManagerOptions_CanEscapeCancel = 8, swPropertyManagerOptions_HandleKeystrokes = 16 }
	public enum swPropertyManagerPageSelectionBoxStyle_e { swSelectionBoxStyle_HScroll = 1, swSelectionBoxStyle_MultipleItemSelect = 2 }
	public enum swPropertyManagerPageStatus_e { swPropertyManagerPage_Okay = 0, swPropertyManagerPage_CreationFailure = 1 }
	public enum swRebuildOnActivation_e { swUserDecision = 0, swDontRebuildActiveDoc = 1, swRebuildActiveDoc = 2 }
	public enum swSaveAsOptions_e { swSaveAsOptions_Silent = 1 }
	public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1 }
	/// <summary>
	/// The host's enum has many more selection types than these, so a type code the add-in receives
	/// that is not listed here casts without error but has no name.
	/// </summary>
	public enum swSelectType_e
	{
		swSelEVERYTHING = -3, swSelNOTHING = 0, swSelEDGES = 1, swSelFACES = 2, swSelVERTICES = 3, swSelSKETCHSEGS = 9,
		swSelSKETCHPOINTS = 11, swSelDIMENSIONS = 14, swSelCOMPONENTS = 20, swSelBODYFEATURES = 22, swSelREFCURVES = 23,
		swSelREFEDGES = 51, swSelHELIX = 26, swSelREFSURFACES = 27, swSelEXTSKETCHSEGS = 44, swSelEXTSKETCHPOINTS = 45,
		swSelEMPTYSPACE = 72, swSelSURFACEBODIES = 75, swSelSOLIDBODIES = 76, swSelCOMPPATTERN = 77, swSelWIREBODIES = 78,
		swSelEQNFOLDER = 79, swSelMATEGROUPS = 80, swSelBODYFOLDER = 118
	}
	public enum swSetValueInConfiguration_e { swSetValue_InThisConfiguration = 1, swSetValue_InAllConfigurations = 2 }
	public enum swSetValueReturnStatus_e { swSetValue_Successful = 0, swSetValue_Failure = 1 }
	public enum swSketchSegments_e { swSketchLINE = 0, swSketchARC = 1, swSketchELLIPSE = 2, swSketchSPLINE = 3 }
	public enum swUnitSystem_e { swUnitSystem_CGS = 1, swUnitSystem_MKS = 2, swUnitSystem_IPS = 3, swUnitSystem_Custom = 4, swUnitSystem_MMGS = 5 }
	public enum swUpdateProgressError_e { swUpdateProgressError_Success = 0, swUpdateProgressError_UserCancel = 1, swUpdateProgressError_NotInitialized = 2, swUpdateProgressError_OutOfBounds = 3, swUpdateProgressError_UnknownError = 4 }
	public enum swUserMessageLanguage_e { swUserMessageLanguage_English = 0 }
	public enum swUserPreferenceIntegerValue_e { swUnitsLinear = 1, swUnitsAngular = 2, swUnitSystem = 3, swDetailingLinearDimPrecision = 4, swDetailingAngularDimPrecision = 5 }
	public enum swUserPreferenceOption_e { swDetailingNoOptionSpecified = 0, swDetailingLinearDimension = 1, swDetailingAngleDimension = 2 }
	public enum swUserPreferenceOptionValue_e { swDetailingNoOptionSpecified = 0 }
	public enum swUserPreferenceStringValue_e { swFileLocationsDocumentTemplates = 0 }
	public enum swViewDisplayMode_e { swViewDisplayMode_Wireframe = 1, swViewDisplayMode_HiddenLinesRemoved = 2, swViewDisplayMode_HiddenLinesGrayed = 3, swViewDisplayMode_Shaded = 4, swViewDisplayMode_ShadedWithEdges = 5 }
	public enum swVisibilityState_e { swVisibilityStateHide = 0, swVisibilityStateShown = 1 }
	public enum swWindowState_e { swWindowNormal = 0, swWindowMinimized = 1, swWindowMaximized = 2 }
}
