/*
 * Builds and drives a SOLIDWORKS Property Manager page on which parameters are picked from one
 * list and moved into a transfer list. The constructor creates the page through the add-in's
 * SldWorks instance, with the given handler as its callback object. AddControls then fills two
 * groups with labels, two ActiveX host controls, an Add button and a Revert button.
 * SetupDotNetControls puts a ParameterListControl into each of those hosts, so it needs the hosts
 * to exist first. Show subscribes to the shared ParameterListControl.OnMouseDown event, whose
 * clicks select a matching spline point in the model, and DisposeControls removes that
 * subscription and frees the controls.
 */
using System;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.ComAddIn.ActiveX;
using Rennetor.ComAddIn.ZalviTia.Parameters;
using zalvitia.UserControls;

namespace Rennetor.ComAddIn.ZalviTia.Parameters
{
    [ComVisible(true)]
    public class ParametersPropertyManagerPage
    {
        /// <summary>
        /// Callback object given to CreatePropertyManagerPage; ParameterRowClicked also uses it to
        /// reach the active document and its parameter handler.
        /// </summary>
        private ParametersPropertyManagerPageHandler _ParametersPropertyManagerPageHandler;
        private IPropertyManagerPage2 _SwPropertyManangerPage;
        private IPropertyManagerPageButton _AddToTransferList_PM_Button;
        private IPropertyManagerPageLabel _SelectedFeatureName_PM_Label;
        private IPropertyManagerPageLabel _TransferList_PM_Label;
        private IPropertyManagerPageLabel _Empty_PM_Label;
        private IPropertyManagerPageCheckbox _SaveParameterListCheckBox;
        private PropertyManagerPageGroup _Options_PM_Group;
        private IPropertyManagerPageButton _RevertToSaved_PM_Button;
        private PropertyManagerPageGroup _Parameters_PM_Group;
        private IPropertyManagerPageActiveX _DotNetWindowHandleSelectedFeatureList;
        private IPropertyManagerPageActiveX _DotNetWindowHandleTransferList;
        /// <summary>
        /// Class identifier given to SetClass on both ActiveX host controls, so both hosts load the
        /// same class, which is later cast to ActiveXCtrl.
        /// </summary>
        private static string _activeXCtrlName = "{0A38697B-2A5F-446B-8D3E-A782F2CDE115}";
        private zalvitia.UserControls.ParameterListControl _TransferListParameterListsControl;
        private zalvitia.UserControls.ParameterListControl _SelectedFeatureParameterListsControl;
        /// <summary>
        /// Height given to both ActiveX hosts, cast to short when it is set.
        /// </summary>
        private int _ListHeight = 150;

 
        private string _PageTitle;


        /// <summary>
        /// Reads the static SwAddin.SwApp on each access instead of keeping its own reference.
        /// </summary>
        private ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        /// <summary>
        /// The page is created during construction, so the title must be localized before
        /// CreatePropertyManagerPage reads it.
        /// </summary>
        public ParametersPropertyManagerPage(ParametersPropertyManagerPageHandler parametersPMPHandler)
        {
            _ParametersPropertyManagerPageHandler = parametersPMPHandler;
            _PageTitle = LocalizationHelper.LocalizeAndCapitalize("RENNETOR_parameter_selection");            

            CreatePropertyManagerPage();
        }

        
        /// <summary>
        /// Group and control IDs passed to AddGroupBox and AddControl, all distinct from one
        /// another; the Add button, checkbox and Revert IDs are exposed through getters so outside
        /// code can tell those controls apart.
        /// </summary>
        private const int _ControlTransferListID = 0;
        private const int _GroupID_Parameters = 1;
        private const int _GroupID_Options    = 2;
        private const int _ControlSelectedFeatureID = 3;
        private const int _SwPMPGroupID = 4;
        private const int _AddButtonID = 5;
        private const int _LabelFeatureNameID = 6;
        private const int _LabelTransferListID = 7;

        private const int _SaveParamterListCheckBoxID = 8;

        private const int _ButtonID_Revert = 9;
        
        /// <summary>
        /// Width applied to the Add button right after AddControl creates it.
        /// </summary>
        private const int addToTransferListButton_Width = 27;


        /// <summary>
        /// Gives callers the same ID that AddControl received for the Add button, so they can match
        /// it.
        /// </summary>
        public int GetAddButtonID()
        {
            return _AddButtonID;
        }

        public int GetRevertButtonID()
        {
            return _ButtonID_Revert;
        }  
        
        public ParameterListControl TransferListParameterListsControl
        {
            get { return _TransferListParameterListsControl; }
        }

        public ParameterListControl SelectedFeatureParameterListsControl
        {
            get { return _SelectedFeatureParameterListsControl; }
        }

        
        /// <summary>
        /// Builds the option mask, asks SOLIDWORKS to create the page, and adds controls only when
        /// a page object came back and the status written through errors equals
        /// swPropertyManagerPage_Okay.
        /// </summary>
        private void CreatePropertyManagerPage()
        {  
            int errors = -1;

            // The mask is built by addition rather than bitwise or, so each flag must be added
            // exactly once; adding one twice would carry into a different bit.
            int propertyManagerOptions = (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_OkayButton;

    	    propertyManagerOptions += (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_CancelButton;

            propertyManagerOptions += 4096;

            propertyManagerOptions += (int)swPropertyManagerPageOptions_e.swPropertyManagerOptions_LockedPage;            

    	    // The handler is passed as the page's callback object, so page events go to it rather
    	    // than to this class.
    	    _SwPropertyManangerPage = (IPropertyManagerPage2)SwApp.CreatePropertyManagerPage(_PageTitle, propertyManagerOptions, _ParametersPropertyManagerPageHandler, ref errors);

            if (_SwPropertyManangerPage != null && errors == (int)swPropertyManagerPageStatus_e.swPropertyManagerPage_Okay)
            {                
                // Any exception from AddControls is logged at critical level and swallowed, so
                // construction still completes even if only some controls were added.
                try
                {                    
                    AddControls();
                    
                }
                catch (Exception e)
                {
                    DebugMsgOutputer.writeToFile("Error creating the parameter Property Manager page.", LogLevel.LOG_ERROR_CRITICAL);
                    DebugMsgOutputer.writeExceptionToFile2(e, LogLevel.LOG_ERROR_CRITICAL);
                }
            }	            
        }

        /// <summary>
        /// Adds, in this order, the Settings group with its feature label, the selected-feature
        /// list host, the Add button, the transfer-list label and host, and a spacer label, then
        /// the Options group with its Revert button.
        /// </summary>
        private void AddControls()
        {
            // Tab properties
            short controlType     = -1;
            short align           = -1;
            int options           = -1;
            string controlCaption = "";


            //Add the group box
            options = (int)(swAddGroupBoxOptions_e.swGroupBoxOptions_Expanded | swAddGroupBoxOptions_e.swGroupBoxOptions_Visible);
            controlCaption = LocalizationHelper.LocalizeAndCapitalize("Settings");
            // Each control below is added through this group object, which places it inside the
            // Settings box rather than directly on the page.
            _Parameters_PM_Group = (PropertyManagerPageGroup)_SwPropertyManangerPage.AddGroupBox(_GroupID_Parameters, controlCaption, options);
            

            
            // Label to show the name of the feature whose parameters are to be added to RENNETOR PMP
            controlType = (short)swPropertyManagerPageControlType_e.swControlType_Label;
            align = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
            options = (int)(
                            swAddControlOptions_e.swControlOptions_Visible | 
                            swAddControlOptions_e.swControlOptions_Enabled |
                            swAddControlOptions_e.swControlOptions_SmallGapAbove
                           );
            controlCaption = LocalizationHelper.LocalizeAndCapitalize("Available_dimensions_and_equations");            
            // The trailing empty string is the tooltip argument of AddControl, so this label has
            // no tooltip.
            _SelectedFeatureName_PM_Label = (IPropertyManagerPageLabel)_Parameters_PM_Group.AddControl(_LabelFeatureNameID, controlType, controlCaption, align, options, "");
            ((IPropertyManagerPageControl)_SelectedFeatureName_PM_Label).OptionsForResize -= 3;

            //Embed the first DotNet control window handle
            controlType = (short)swPropertyManagerPageControlType_e.swControlType_ActiveX;
            align = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
            options = (int)(
                            swAddControlOptions_e.swControlOptions_Visible |
                            swAddControlOptions_e.swControlOptions_Enabled
                           );

            // Host for the selected-feature list; SetClass names the ActiveX class it loads, and
            // SetupDotNetControls later adds a ParameterListControl to it.
            _DotNetWindowHandleSelectedFeatureList = (IPropertyManagerPageActiveX)_Parameters_PM_Group.AddControl(_ControlSelectedFeatureID, controlType,"PMPDotNetHandleSelectedFeatureList", align, options, "");
            _DotNetWindowHandleSelectedFeatureList.Height = (short)_ListHeight;
            _DotNetWindowHandleSelectedFeatureList.SetClass(_activeXCtrlName, "");

            controlType = (short)swPropertyManagerPageControlType_e.swControlType_Button;
            align = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
            options = (int)(
                            swAddControlOptions_e.swControlOptions_Visible |
                            swAddControlOptions_e.swControlOptions_Enabled
                           );

            // Leading spaces pad the localized caption inside the narrow button.
            controlCaption = "  " + LocalizationHelper.LocalizeAndCapitalize("Add");
            _AddToTransferList_PM_Button = (IPropertyManagerPageButton)_Parameters_PM_Group.AddControl(_AddButtonID, controlType, controlCaption, align, options, "");
            ((PropertyManagerPageControl)_AddToTransferList_PM_Button).Width = addToTransferListButton_Width; 
 
            // Label to show the label of the parameter transfer list
            controlType = (short)swPropertyManagerPageControlType_e.swControlType_Label;
            align = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
            options = (int)(
                            swAddControlOptions_e.swControlOptions_Visible |
                            swAddControlOptions_e.swControlOptions_Enabled
                           );
            // Uses Localize rather than LocalizeAndCapitalize, so this caption keeps the case it
            // has after localization.
            controlCaption = LocalizationHelper.Localize("Parameters_to_add_to_RENNETOR_model");
            _TransferList_PM_Label = (IPropertyManagerPageLabel)_Parameters_PM_Group.AddControl(_LabelTransferListID, controlType, controlCaption, align, options, "");
            ((IPropertyManagerPageControl)_TransferList_PM_Label).OptionsForResize -= 3;
            

            //Embed the second DotNet control window handle
            controlType = (short)swPropertyManagerPageControlType_e.swControlType_ActiveX;
            align = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
            options = (int)(
                            swAddControlOptions_e.swControlOptions_Visible |
                            swAddControlOptions_e.swControlOptions_Enabled
                           );
            // The transfer-list host uses ID 0 and the same class and height as the
            // selected-feature host.
            _DotNetWindowHandleTransferList = (IPropertyManagerPageActiveX)_Parameters_PM_Group.AddControl(_ControlTransferListID, controlType, "PMPDotNetHandleTransferList", align, options, "");
            _DotNetWindowHandleTransferList.Height = (short)_ListHeight;
            _DotNetWindowHandleTransferList.SetClass(_activeXCtrlName, "");

            //This is an empty label simply added towork around a bug in SOLIDWORKS
            controlType = (short)swPropertyManagerPageControlType_e.swControlType_Label;
            align = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
            options = (int)(
                            swAddControlOptions_e.swControlOptions_Visible
                           );
            controlCaption = "";
            // ID -1 lies outside the 0 to 9 range used by the other controls, so no getter here
            // exposes this label.
            _Empty_PM_Label = (IPropertyManagerPageLabel)_Parameters_PM_Group.AddControl(-1, controlType, controlCaption, align, options, "");
            _Empty_PM_Label.Height = 10;

            // Option Group properties
            options = (int)(swAddGroupBoxOptions_e.swGroupBoxOptions_Expanded | swAddGroupBoxOptions_e.swGroupBoxOptions_Visible);
            controlCaption = LocalizationHelper.Localize("Options");
            // Second group, created after every Settings control so that it appears below them.
            _Options_PM_Group = (PropertyManagerPageGroup)_SwPropertyManangerPage.AddGroupBox(_GroupID_Options, controlCaption, options);

            // Button to revert the list to saved RENNETOR Model
            controlType = (short)swPropertyManagerPageControlType_e.swControlType_Button;
            align = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;
            options = (int)(
                            swAddControlOptions_e.swControlOptions_Visible |
                            swAddControlOptions_e.swControlOptions_Enabled
                           );

            controlCaption = "  " + LocalizationHelper.LocalizeAndCapitalize("Revert to Saved");
            _RevertToSaved_PM_Button = (IPropertyManagerPageButton)_Options_PM_Group.AddControl(_ButtonID_Revert, controlType, controlCaption, align, options, "");
            ((PropertyManagerPageControl)_RevertToSaved_PM_Button).Width = 64;
            
        }

        /// <summary>
        /// Unsubscribes first so the static event no longer references this page, then disposes the
        /// two lists before their ActiveX hosts. The empty catch swallows any exception, so a
        /// failure silently skips the disposals that follow it.
        /// </summary>
        public void DisposeControls()
        {            
            ParameterListControl.OnMouseDown -= ParameterRowClicked;
            try
            {
                //Dispose of the two dotNet window controls
                if (_SelectedFeatureParameterListsControl != null) _SelectedFeatureParameterListsControl.Dispose();
                if (_TransferListParameterListsControl != null) _TransferListParameterListsControl.Dispose();
                //Activex Control objects to dispose
                var dotnetObjDrawingCtrl = _DotNetWindowHandleSelectedFeatureList.GetControl() as ActiveXCtrl;
                if (dotnetObjDrawingCtrl != null) dotnetObjDrawingCtrl.Dispose();

                var dotNetCtrl = _DotNetWindowHandleTransferList.GetControl() as ActiveXCtrl;
                if (dotNetCtrl != null)  dotNetCtrl.Dispose();
            }catch
            {

            }
        }

        /// <summary>
        /// Creates each list only while its field is null, so repeated calls reuse the same
        /// instances; adding the lists to the two ActiveX hosts at the end happens on every call.
        /// </summary>
        public void SetupDotNetControls()
        {
            if (_SelectedFeatureParameterListsControl == null   || _TransferListParameterListsControl == null)
            {
                #region Transfer list control - Setup
                // Built before the selected-feature list, because that list takes it as its mate
                // and as the target of its double-click and mouse-up handlers.
                if (_TransferListParameterListsControl == null)
                {
                    _TransferListParameterListsControl = new zalvitia.UserControls.ParameterListControl(false, false);
                    // Both lists sort with ParameterNameObjectComparer, so they order parameters
                    // the same way.
                    _TransferListParameterListsControl.AttachSortEventHandler(new SwParameterHandler.ParameterNameObjectComparer());
                    // Fill docking sizes the list to whichever ActiveX host it is added to.
                    _TransferListParameterListsControl.Dock = System.Windows.Forms.DockStyle.Fill;
                    _TransferListParameterListsControl.AttachKeyPressEventHandler();
                    _TransferListParameterListsControl.AttachRightMouseKeyEventHandler();
                    _TransferListParameterListsControl.AttachMouseUpEventHandler();
                    _TransferListParameterListsControl.AddContextMenu();
                }
                #endregion

                #region Selected feature control - Setup
                if (_SelectedFeatureParameterListsControl == null)
                {
                    _SelectedFeatureParameterListsControl = new zalvitia.UserControls.ParameterListControl(true, false);
                    _SelectedFeatureParameterListsControl.AttachSortEventHandler(new SwParameterHandler.ParameterNameObjectComparer());
                    _SelectedFeatureParameterListsControl.Dock = System.Windows.Forms.DockStyle.Fill;
                    _SelectedFeatureParameterListsControl.SetMateListControl(_TransferListParameterListsControl);
                    _SelectedFeatureParameterListsControl.AttachMouseDoubleClickEventHandler(_TransferListParameterListsControl);    
                    _SelectedFeatureParameterListsControl.AttachMouseUpEventHandler(_TransferListParameterListsControl);

                }
                #endregion

                // Completes the two-way link: the transfer list gets a reference back to the
                // selected-feature list once both exist.
                _TransferListParameterListsControl.SetSelectedFeatureParameterListControl(_SelectedFeatureParameterListsControl);
            }
            

            (_DotNetWindowHandleSelectedFeatureList.GetControl() as ActiveXCtrl).Controls.Add(_SelectedFeatureParameterListsControl);
            (_DotNetWindowHandleTransferList.GetControl() as ActiveXCtrl).Controls.Add(_TransferListParameterListsControl);
        }

        /// <summary>
        /// Splits the clicked row's first-cell text on '@'. For example,
        /// "P2_X@Spline5@Sketch1@Extrude1" gives segment "Spline5", sketch sub-feature "Sketch1",
        /// top-level feature "Extrude1", and handle number 2 taken from "P2" without its first
        /// character. The method then finds that spline handle and selects the sketch point at the
        /// handle's coordinates.
        /// </summary>
        private void ParameterRowClicked(object rowCellZeroValue)
        {
            var val = rowCellZeroValue as string;
            string[] components = val.Split('@');
            string splineSegmentName = string.Empty;
            string splineFeatureName = string.Empty;
            string sketchName = string.Empty;


            // Only values with at least three parts are handled; with exactly three, sketchName
            // stays empty and is compared against feature names as an empty string.
            if (components.Length > 2)
            {
                if(components.Length > 1) splineSegmentName = components[1];
                if(components.Length > 2) splineFeatureName = components[2];
                if(components.Length > 3) sketchName = components[3];

                IComponent2 component = null;
                string unit = string.Empty;
                string compnentName = string.Empty;
                // In an assembly the handler resolves which component owns the parameter; in a
                // part, component stays null and the active document is searched instead.
                if (_ParametersPropertyManagerPageHandler.SwApp.ActiveDoc as AssemblyDoc != null) _ParametersPropertyManagerPageHandler._SwParameterHandler.GetComponentUnitFromParameter(val, out component, out unit, out compnentName);

                // The selection data comes from the active document's selection manager even when
                // the point belongs to a component.
                SelectData selectionData = ((ISelectionMgr)((ModelDoc2)_ParametersPropertyManagerPageHandler.SwApp.ActiveDoc).SelectionManager).CreateSelectData();

                object[] features;
                if (component != null)
                {
                    // Reads the features of the component's own model, since the sketch lives in
                    // that document.
                    features = (object[])((IModelDoc2)component.GetModelDoc2()).FeatureManager.GetFeatures(false);
                }
                else
                {
                    features = (object[])((ModelDoc2)_ParametersPropertyManagerPageHandler.SwApp.ActiveDoc).FeatureManager.GetFeatures(false);
                }
                
                
                // Once a handle is matched, this flag lets each enclosing loop stop in turn.
                bool found = false;
                for (int i = 0; i < features.Length; i++)
                {
                    Feature feature = features[i] as Feature;
                    // The top-level feature is matched by the fourth name part, then its
                    // sub-features by the third part.
                    if (feature.Name == sketchName)
                    {
                        Feature sf = (Feature)feature.GetFirstSubFeature();
                        while (sf != null)
                        {
                            if (sf.Name == splineFeatureName)
                            {
                                // The matched sub-feature is treated as a sketch, and its segments
                                // are searched for the named spline.
                                ISketch sketch = sf.GetSpecificFeature2() as ISketch;
                                
                                foreach (object seg in (object[])sketch.GetSketchSegments())
                                {
                                    SketchSegment seg1 = seg as SketchSegment;

                                    SketchSpline spline = seg1 as SketchSpline;

                                    if (spline != null)
                                    {
                                        if (seg1.GetName() == splineSegmentName)
                                        {
                                            // Besides passing the SketchSpline cast, the segment's
                                            // type must be spline or line.
                                            if ((((ISketchSegment)seg1).GetType() == (int)swSketchSegments_e.swSketchSPLINE) || (((ISketchSegment)seg1).GetType() == (int)swSketchSegments_e.swSketchLINE))
                                            {
                                                foreach (object handle in (object[])spline.GetSplineHandles())
                                                {
                                                    ISplineHandle handle1 = handle as ISplineHandle;

                                                    // The first '_' part, minus its first character,
                                                    // must parse as an integer giving the spline point
                                                    // number; "P2_X" gives 2.
                                                    string[] componentsSplinePoint = components[0].Split('_');
                                                    if (handle1.SplinePointNumber == int.Parse(componentsSplinePoint[0].Remove(0, 1)))
                                                    {
                                                        object[] points = (object[])sketch.GetSketchPoints2();

                                                        // Deselects every point in the sketch first, so that
                                                        // within this sketch only the matched point ends up
                                                        // selected.
                                                        for (int p = 0; p < points.Length; p++)
                                                        {
                                                            (points[p] as SketchPoint).DeSelect();
                                                        }

                                                        for (int p = 0; p < points.Length; p++)
                                                        {
                                                            SketchPoint point = points[p] as SketchPoint;
                                                            // Points are matched by exact equality of X, Y and Z
                                                            // with the handle, so every point at those
                                                            // coordinates is selected.
                                                            if (point.X == handle1.X && point.Y == handle1.Y && point.Z == handle1.Z)
                                                            {
                                                                // In an assembly the part-space point is mapped to
                                                                // its assembly counterpart with GetCorresponding
                                                                // before selecting; a null result is skipped.
                                                                SketchPoint selPoint = component != null ? component.GetCorresponding(point) as SketchPoint : point;
                                                                if (selPoint != null) selPoint.Select4(false, selectionData);
                                                            }
                                                        }
                                                        // Set after the point loop even when no coordinates
                                                        // matched, so the search still ends at this handle.
                                                        found = true;
                                                        break;
                                                    }
                                                }
                                            }


                                        }

                                        if (found) break;

                                    }
                                }
                                

                            }

                            if (found) break;

                            sf = (Feature)sf.GetNextSubFeature();
                        }
                    }
                    if (found) break;
                }

            } 
        }
        /// <summary>
        /// Removing before adding keeps a single subscription of this page's handler on the static
        /// event, however many times Show runs; options go unchanged to Show2.
        /// </summary>
        public void Show(int options = 0)
        {
            ParameterListControl.OnMouseDown -= ParameterRowClicked;
            ParameterListControl.OnMouseDown += ParameterRowClicked;
            _SwPropertyManangerPage.Show2(options);
        }

        /// <summary>
        /// Returns the checkbox ID constant, 8.
        /// </summary>
        public int GetSaveParameterListCheckBoxID()
        {
            return _SaveParamterListCheckBoxID;
        }

        public string GetPageTitle()
        {
            return _PageTitle;
        }

        /// <summary>
        /// Does nothing while no checkbox object is held.
        /// </summary>
        public void SetSaveParameterListCheckBox(bool check)
        {
            if (_SaveParameterListCheckBox != null) _SaveParameterListCheckBox.Checked = check;
        }

        public bool GetSaveParameterListCheckBoxValue()
        {
            // Returns false whenever the checkbox field is null, and the checkbox state otherwise.
            return _SaveParameterListCheckBox != null && _SaveParameterListCheckBox.Checked;
        }
     
    }
}
