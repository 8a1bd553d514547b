using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using ComTypes = System.Runtime.InteropServices.ComTypes;

using Rennetor.LiveLink.Core;
using Rennetor.ComAddIn.ZalviTia.SelectionTransfer;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia.Common;
using cswaddin;
using STGM = Rennetor.ComAddIn.ZalviTia.STGMConstants;
using STGC = Rennetor.ComAddIn.ZalviTia.tagSTGC;


using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
namespace Rennetor.ComAddIn.ZalviTia.Parameters
{
    public partial class SwParameterHandler : CADParameterHandler, IParameterVersionHandler
    {
        /// <summary>
        /// Only used in Initialize, where getGeomUnit(1) supplies the length unit and
        /// getGeomUnit(2) the angular unit that CreateValueWithUnitString falls back to.
        /// </summary>
        private BidirectionalHandler _BidirectionalHandler = null;
        /// <summary>
        /// The document that selection extraction, name resolution and FormatDimensionName work on.
        /// Initialize sets it, and IsSelectedDimensionsValid and
        /// ParameterListContainsSelectedDimensions overwrite it with the active document; most
        /// methods use it directly, so one of these has to run before them.
        /// </summary>
        private IModelDoc2 _solidWorksDoc = null;
        /// <summary>
        /// Selection-transfer handler that the save, load, save-as and close notifications use for
        /// selection lists, material status and the title-keyed transfer dictionaries.
        /// </summary>
        SwSelectionTransferHandler _SwSelectionsHandler = null;
        /// <summary>
        /// These three MethodInfo fields are looked up by name in SetActiveParameterListHandler and
        /// are only invoked when _ActiveSwParameterListHandler is non-null.
        /// </summary>
        MethodInfo _RetrieveParameterListMethod;
        MethodInfo _AddToParameterListMethod;
        MethodInfo _RemoveFromParameterListMethod;

        /// <summary>
        /// When set, the two RetrieveParameterInfoListForCurrentDoc overloads read, extend and
        /// prune the name list through reflection on this object instead of the local lists. The
        /// storage save and load methods keep using the local lists either way.
        /// </summary>
        object _ActiveSwParameterListHandler = null;
        /// <summary>
        /// Only stores the two collaborators; units and the working document are set later by
        /// Initialize.
        /// </summary>
        public SwParameterHandler(BidirectionalHandler bidirectionalHandler, SwSelectionTransferHandler swselectiontransferhandler)
        {
            //bidirectional handler used to get units.
            _BidirectionalHandler = bidirectionalHandler;
            _SwSelectionsHandler = swselectiontransferhandler;
        }

        /// <summary>
        /// A plain flag, false at start, switched by SetInSetEquation and SetNotInSetEquation and
        /// reported by GetInSetEquationStatus; nothing else in this class reads it.
        /// </summary>
        bool _InSetEquation = false;

        public void SetInSetEquation()
        {
            _InSetEquation = true;
        }

        public void SetNotInSetEquation()
        {
            _InSetEquation = false;
        }

        public bool GetInSetEquationStatus()
        {
            return _InSetEquation;
        }

        /// <summary>
        /// This static flag is shared by all instances. It is set when storage could not be opened
        /// on save and is cleared after every save notification.
        /// </summary>
        static bool _IstorageSaveProblem = false;
        /// <summary>
        /// Because the backing field is static, a storage failure on one document stays flagged for
        /// every instance until FileSavePostNotify resets it at the end of the next save
        /// notification.
        /// </summary>
        public static bool IstorageSaveProblem
        {
            get 
            {
                return _IstorageSaveProblem;
            }
            set 
            {
                _IstorageSaveProblem = value; 
            }
        }

        /// <summary>
        /// Read from SwAddin on every access, so each ActiveDoc lookup below sees the document
        /// active at that moment, which need not be _solidWorksDoc.
        /// </summary>
        ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        /// <summary>
        /// Another list handler is used only if it exposes all three methods by name. Otherwise
        /// this handler keeps its own lists.
        /// </summary>
        public void SetActiveParameterListHandler(object activeSwParameterListHandler)
        {
            // A null argument returns early and leaves any handler set by an earlier call in
            // place.
            if (activeSwParameterListHandler == null)
                return;

            _ActiveSwParameterListHandler = activeSwParameterListHandler;
            // Type.GetMethod by name finds public methods only and throws AmbiguousMatchException
            // when a name is overloaded.
            Type handlerType = activeSwParameterListHandler.GetType();
            _RetrieveParameterListMethod = handlerType.GetMethod("RetrieveParameterList");
            _AddToParameterListMethod = handlerType.GetMethod("AddToParameterList");
            _RemoveFromParameterListMethod = handlerType.GetMethod("RemoveFromParameterList");
            // On a failed lookup only the handler field is reset; the MethodInfo fields keep
            // whatever was found, and every caller tests the handler field before using them.
            if (_RetrieveParameterListMethod == null || _AddToParameterListMethod == null || _RemoveFromParameterListMethod == null)
                _ActiveSwParameterListHandler = null;
        }

        /// <summary>
        /// Returns this instance, which itself provides RetrieveParameterList, AddToParameterList
        /// and the other list methods called below.
        /// </summary>
        public object GetParameterListHandler()
        {
            return this;
        }

        /// <summary>
        /// The document units read here are the fallback units in CreateValueWithUnitString.
        /// </summary>
        public void Initialize(IModelDoc2 solidWorksDoc)
        {
            // Units are read before the document is stored; both come from the bidirectional
            // handler, not from the document passed in.
            _LengthUnit = _BidirectionalHandler.getGeomUnit(1);
            _AngularUnit = _BidirectionalHandler.getGeomUnit(2);
            _solidWorksDoc = solidWorksDoc;
        }

        /// <summary>
        /// All value strings are written with the invariant format, so the decimal separator is a
        /// dot whatever the user's culture; EquationRightSideContainsAValue and
        /// CreateValueWithUnitString parse with the same invariant rules.
        /// </summary>
        readonly NumberFormatInfo _numberFormat = CultureInfo.InvariantCulture.NumberFormat;
        /// <summary>
        /// Set by FileSaveAsNotify and read by FileSavePostNotify. A plain save also passes this
        /// field to ClearLoadedParameterList, so there it holds the path from the last save-as, or
        /// an empty string if none has happened.
        /// </summary>
        string _oldActiveDocPathFileName = "";
        string _OldActiveDocTitle = "";

        /// <summary>
        /// Empty until Initialize runs; CreateValueWithUnitString appends it to length values that
        /// carry no unit of their own.
        /// </summary>
        string _LengthUnit = "";
        public string LengthUnit
        {
            get { return _LengthUnit; }
        }
        string _AngularUnit = "";
        public string AngularUnit
        {
            get { return _AngularUnit; }
        }

        /// <summary>
        /// Lowercase extensions used when building '@' addresses. Name lookups in the lists use
        /// exact string comparison in several places, so addresses built elsewhere must use these
        /// same forms.
        /// </summary>
        const string _partFileExt = "sldprt";
        const string _assyFileExt = "sldasm";

        /// <summary>
        /// Needs to be in sync with the one in user.cs in the Parameter add in !!!!
        /// </summary>
        const string _solidWorksDocStorageName = "SolidWorksDocParameterList";
        /// <summary>
        /// Needs to be in sync with the one in user.cs in the Parameter add in !!!!
        /// </summary>
        const string _solidWorksDocStreamName = "OriginalSolidWorksFileStream";

        /// <summary>
        /// Reads the active document rather than _solidWorksDoc, so it can be called before
        /// Initialize. Its cases match those handled in GenerateParameterInfoListFromSWSelections.
        /// </summary>
        public bool IsSelectedObjectTypeSupported()
        {
            // This returns true at the first supported selection, including any selected object
            // that is a Feature.
            ISelectionMgr selectionMgr = (ISelectionMgr)((IModelDoc2)SwApp.ActiveDoc).SelectionManager;

            // With nothing selected the count is 0, the loop does not run and the method returns
            // false.
            int numSelect = selectionMgr.GetSelectedObjectCount2(-1);
            for (int idx = 1; idx <= numSelect; idx++)
            {
                int objectType = selectionMgr.GetSelectedObjectType3(idx, -1);
                switch (objectType)
                {
			        // The equation folder case is kept apart from the others but gives the same
			        // result.
			        case (int)swSelectType_e.swSelEQNFOLDER:
				        return true;
                    case (int)swSelectType_e.swSelMATEGROUPS:         
                    case (int)swSelectType_e.swSelSOLIDBODIES:
                    case (int)swSelectType_e.swSelSURFACEBODIES:
                    case (int)swSelectType_e.swSelBODYFOLDER:
                    case (int)swSelectType_e.swSelDIMENSIONS:
                    case (int)swSelectType_e.swSelFACES:
                    case (int)swSelectType_e.swSelCOMPONENTS:
                    case (int)swSelectType_e.swSelSKETCHSEGS:
                        return true;
			        default:
                        // Any other selection type counts only if the selected object is a
                        // Feature; otherwise the loop moves on to the next selection.
                        if (selectionMgr.GetSelectedObject6(idx, -1) is Feature)
                            return true;
                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Both ref lists are cleared or created on every call. Selected dimensions go to
        /// selectedDimensionList, while their owner features' dimensions go to the returned list.
        /// An empty selection returns an empty list.
        /// </summary>
        public List<ParameterData> GenerateParameterInfoListFromSWSelections(ref List<IFeature> featureNameList, ref List<ParameterData> selectedDimensionList, bool sort)
        {            
            // The name is taken from the active document, and each extraction call passes it on so
            // FormatDimensionName can look for it followed by a dot inside dimension names. The
            // extension output is not used here.
            string extension;
            string cadFileName = GetActiveCADFileName(out extension);

            // Selections are read from _solidWorksDoc, while the file name above comes from the
            // active document.
            ISelectionMgr selectionMgr = (ISelectionMgr)_solidWorksDoc.SelectionManager;

            int numSelect = selectionMgr.GetSelectedObjectCount2(-1);

            if (featureNameList == null)
                featureNameList = new List<IFeature>();
            else
                featureNameList.Clear();

            if (selectedDimensionList == null)
                selectedDimensionList = new List<ParameterData>();
            else
                selectedDimensionList.Clear();

            if (numSelect == 0)
                return new List<ParameterData>();
            
            List<ParameterData> parameterList = new List<ParameterData>();
            // Selection indices start at 1, and -1 means any selection mark.
            for (int idx = 1; idx <= numSelect; idx++)
            {
                // Type and object are read with the same index and the -1 mark, so they describe
                // the same selection.
                int selObjectType = selectionMgr.GetSelectedObjectType3(idx, -1);
                object selObject = selectionMgr.GetSelectedObject6(idx, -1);
                switch (selObjectType)
                {
			        case (int)swSelectType_e.swSelEQNFOLDER:
				        // The folder is read as an entity to reach its component. When
				        // GetComponent gives null, ExtractParametersFromEquations falls back to
				        // the equations of _solidWorksDoc with no address added.
				        IEntity ent = (IEntity)selObject;
                        if (ent == null)
                            continue;
                        IComponent2 comp = (IComponent2)ent.GetComponent();

                        ExtractParametersFromEquations(comp, ref parameterList);
				        break;
			        case (int)swSelectType_e.swSelMATEGROUPS:
                        // A null component means the dimension's unit stays empty and its value is
                        // read in _solidWorksDoc's units; CreateValueWithUnitString later shows
                        // such values with the Initialize units.
                        ExtractMateParameterInfo((IFeature)selObject, ref parameterList, cadFileName, null);
				        featureNameList.Add((IFeature)selObject);
				        break;
			        case (int)swSelectType_e.swSelSOLIDBODIES:
                        // Each feature that built the body adds its display dimensions; a feature
                        // that throws is skipped inside ExtractParameterInfo(IBody2).
                        ExtractParameterInfo((Body2)selObject, ref parameterList, cadFileName, null);
				        break;
			        case (int)swSelectType_e.swSelSURFACEBODIES:
				        ExtractParameterInfo((Body2)selObject, ref parameterList, cadFileName, null);
				        break;
			        case (int)swSelectType_e.swSelBODYFOLDER:
				        // The selection is the folder feature; its specific feature gives the body
				        // folder interface.
				        IBodyFolder bodyFolder = (IBodyFolder)((IFeature)selObject).GetSpecificFeature2();
				        // Empty body folders are skipped and not added to featureNameList.
				        if (bodyFolder.GetBodyCount() == 0)
					        continue;
				        // GetBodies returns an object array of Body2, each sent through the body
				        // overload like a single selected body.
				        object[] bodies = (object[])bodyFolder.GetBodies();
				        if ((bodies != null))
				        {
					        foreach (Body2 bd in bodies)
					        {
						        ExtractParameterInfo(bd, ref parameterList, cadFileName, null);
					        }
				        }
				        featureNameList.Add((IFeature)selObject);
				        break;
			        case (int)swSelectType_e.swSelDIMENSIONS:
                        // The selected dimension alone goes to selectedDimensionList. Index 0 of
                        // GetDimension2 is used here and inside the extraction.
                        ExtractParameterInfo((IDisplayDimension)selObject, ref selectedDimensionList, cadFileName, null);
				        // Dimensions without an owner feature add only themselves.
				        IFeature ownerFeat = ((IDisplayDimension)selObject).GetDimension2(0).GetFeatureOwner();
				        if (ownerFeat == null)
					        continue;
				        // The owner feature adds all its display dimensions, the selected one
				        // included, to parameterList.
				        ExtractParameterInfo(ownerFeat, ref parameterList, cadFileName, null);
				        // An owner feature is listed once even when several of its dimensions are
				        // selected.
				        if (!featureNameList.Contains(ownerFeat))
					        featureNameList.Add(ownerFeat);
				        break;
			        case (int)swSelectType_e.swSelFACES:
                        // A selected face contributes every dimension of the feature that created
                        // it. Unlike the dimension case, the feature is added to featureNameList
                        // without a Contains check, so two faces of one feature list it twice.
                        IFace2 face = (IFace2)selObject;
				        IFeature feat = (IFeature)face.GetFeature();
                        ExtractParameterInfo(feat, ref parameterList, cadFileName, null);
				        featureNameList.Add(feat);
				        break;
			        case (int)swSelectType_e.swSelCOMPONENTS:
                        IComponent2 comp2 = (IComponent2)selObject;
                        // A component adds its equations, features, mates and all child components
                        // recursively, and adds nothing to featureNameList.
                        ExtractParameterInfo(comp2, ref parameterList, cadFileName);
				        break;
			        case (int)swSelectType_e.swSelSKETCHSEGS:
                        SketchSegment sketchSegment = (SketchSegment)selObject;
                        // Only spline segments add handle parameters;
                        // ExtractParameterInfo(SketchSegment) also rebuilds the active document.
                        ExtractParameterInfo(sketchSegment, ref parameterList, cadFileName);
				        break;
			        default:
                        // Any selection type not listed above is accepted only when the object is
                        // a Feature.
                        Feature selectedFeature = selObject as Feature;
                        if (selectedFeature != null)
                        {
                            //not on the list but maybe it is a feature
                            ExtractParameterInfo(selectedFeature, ref parameterList, cadFileName, null);
                            featureNameList.Add(selectedFeature);
                        }

                        //parameters that are hidden inside feature
                        //Sketch Spline Control Points
                        if (selectedFeature != null && selectedFeature.GetSpecificFeature2() is ISketch)
                        {
                            ISketch sketch = selectedFeature.GetSpecificFeature2() as ISketch;
                            foreach (object objparent in selectedFeature.GetParents())
                            {
                                if (objparent is IFeature)
                                {
                                    IFeature parentFeature = objparent as IFeature;
                                    IFeature sf = parentFeature.GetSpecificFeature2() as IFeature;
                                    if (sf != null)
                                        sf.GetTypeName2();
                                }
                            }

                            // Every segment of a selected sketch is tried; non-spline segments
                            // return without adding anything.
                            foreach (SketchSegment segment in sketch.GetSketchSegments())
                            {
                                ExtractParameterInfo(segment, ref parameterList, cadFileName);
                            }
                        }

				        break;
                }
            }
            // ParameterInfoComparer orders names by their count of '@' addresses first, then by
            // last address; ParameterNameComparer has a traced example.
            if (sort)
                parameterList.Sort(new ParameterInfoComparer());
            return parameterList;
        }

        /// <summary>
        /// The list is keyed by the active document's full path. With no active document nothing is
        /// saved; OnDocClose_DestroyNotify calls this with an empty list to drop a closing
        /// document's names.
        /// </summary>
        public void SaveParameterNameListForActiveDoc(List<string> newParameterInfoList)
        {
            IModelDoc2 modelDoc = (IModelDoc2)SwApp.ActiveDoc;
            if (modelDoc != null)
                this.SaveParameterNameList(newParameterInfoList, modelDoc.GetPathName());
        }

        /// <summary>
        /// Resolves one name against _solidWorksDoc in three steps, returning at the first hit: a
        /// dimension of that name, an equation whose left side matches, or a spline handle address.
        /// A name none of these recognize yields null, which callers use to try component equations
        /// or to drop the name.
        /// </summary>
        private ParameterData RetrieveParameterInfo(string parameterName, IEquationMgr equationMgr, string cadFileName)
        {
            // Parameter looks the name up as a dimension of _solidWorksDoc; a null result sends
            // the name to the equation search below.
            IDimension dimension = (IDimension)_solidWorksDoc.Parameter(parameterName);
            IComponent2 component = null;
            // Unit strings stay empty for part documents; only the assembly branch fills them from
            // the owning component.
            string swDocLengthUnit = "";
            string swDocAngularlUnit = "";
            string valueStr = "";
            if (dimension != null)
            {
                valueStr = "";
                string dimName = dimension.FullName;
                // In an assembly, the value is read in the units of the component that owns the
                // dimension, when that component can be found from the name's last address.
                if (_solidWorksDoc is AssemblyDoc)
                {
                    GetComponentUnitFromDimension(dimension, out component, out swDocLengthUnit, out swDocAngularlUnit);
                    if (component != null)
                    {
                        valueStr = (dimension.GetUserValueIn(((IModelDoc2)component.GetModelDoc2())) ).ToString(_numberFormat);
                    }
                    else
                    {
                        // No component matched the last address, so the value is read in the
                        // assembly's own units while the unit strings stay empty.
                        valueStr = (dimension.GetUserValueIn(_solidWorksDoc)).ToString(_numberFormat);
                    }
                }
                else
                {
                    valueStr = (dimension.GetUserValueIn(_solidWorksDoc)).ToString(_numberFormat);
                }
                // The name is normalized the same way as names produced by the selection
                // extraction, so stored and resolved names compare equal.
                FormatDimensionName(ref dimName, cadFileName);
                var parameterInfo = new ParameterData();
                // Each dimension type supplies its own unit: the angular or length unit of the
                // owning component, or none. A dimension of any other type, or one SetParameter
                // rejects, yields null. Anything not in the driven state is listed as a driver.
                if (((dimension.GetType() == ParameterData.ANGULARUNIT) && parameterInfo.SetParameter(dimName, valueStr, swDocAngularlUnit, dimension.GetType(), (dimension.DrivenState != (int)swDimensionDrivenState_e.swDimensionDriven ? (int)ParameterData.ParameterTypeDriver.DRIVER : (int)ParameterData.ParameterTypeDriver.DRIVEN), false)) ||
                    ((dimension.GetType() == ParameterData.LENGTHUNIT) && parameterInfo.SetParameter(dimName, valueStr, swDocLengthUnit, dimension.GetType(), (dimension.DrivenState != (int)swDimensionDrivenState_e.swDimensionDriven ? (int)ParameterData.ParameterTypeDriver.DRIVER : (int)ParameterData.ParameterTypeDriver.DRIVEN), false)) ||
                    ((dimension.GetType() == ParameterData.DIMENSIONLESS) && parameterInfo.SetParameter(dimName, valueStr, "", dimension.GetType(), (dimension.DrivenState != (int)swDimensionDrivenState_e.swDimensionDriven ? (int)ParameterData.ParameterTypeDriver.DRIVER : (int)ParameterData.ParameterTypeDriver.DRIVEN), false)))
                {
                    return parameterInfo;
                }
                return null;
            }
            else 
            {
                if (dimension == null)
                {
                    UnitResolver unitResolver = new UnitResolver();
                    // Equations are scanned in order from index 0; the count is read again on each
                    // pass.
                    for (int equationIndex = 0; equationIndex < equationMgr.GetCount(); equationIndex++)
                    {
                        string equation;
                        string leftSide;
                        string rightSide;
                        string unit = "";
                        // RemoveCommentsFromEquation is not applied here. When a value parses, the
                        // right-side regex already stops at the first apostrophe; when none does,
                        // the right side returned is the whole equation text.
                        equation = equationMgr.get_Equation(equationIndex);
                        bool valueStrIsValid = EquationRightSideContainsAValue(equation, equationMgr, equationIndex, out leftSide, out rightSide);
                        // This is true whenever the right side is non-empty, so equations that
                        // only reference other values are also turned into parameters, marked
                        // DRIVEN.
                        if (valueStrIsValid || (!valueStrIsValid && !(string.IsNullOrEmpty(rightSide))))
                        {
                            // Equation names are compared case-insensitively against the requested
                            // name. The first match wins.
                            if (string.Compare(leftSide, parameterName, true) == 0)
                            {
                                ParameterData parameterInfo = new ParameterData();
                                // The unit type below is decided from this unit string, whereas
                                // ExtractParametersFromEquations tests the whole right side.
                                unit = unitResolver.GetUnit(rightSide);
                                // The unit text is removed from the value string before storing;
                                // the unit goes in its own field.
                                if (unit != "")
                                    rightSide = rightSide.Replace(unit, "");

                                int unitType = -1;
                                // The unit type is 1 for angular, 0 for length, or 2 for
                                // dimensionless. It is only angular or length when the right side
                                // contains a digit.
                                if (Regex.IsMatch(rightSide, @"\d") && unitResolver.EndsWithUnitType(UnitResolver.ANGULAR, unit))
                                    unitType = ParameterData.ANGULARUNIT;
                                else if (Regex.IsMatch(rightSide, @"\d") && unitResolver.EndsWithUnitType(UnitResolver.LENGTH, unit))
                                    unitType = ParameterData.LENGTHUNIT;
                                else
                                    unitType = ParameterData.DIMENSIONLESS;

                                // If SetParameter rejects the match, the loop keeps going, so a
                                // later equation with the same name can still be returned.
                                if (parameterInfo.SetParameter(leftSide, rightSide, unit, unitType, (valueStrIsValid ? (int)ParameterData.ParameterTypeDriver.DRIVER : (int)ParameterData.ParameterTypeDriver.DRIVEN), false))
                                    return parameterInfo;
                            }
                        }
                    }
                    

                    //it is not a dimension!!!

                    //we need to check if the expression is part of the sketch spline handle!!!!!
                    char[] delimiter = {'@'};
                    // For a handle name such as "P2_Y@Spline1@Sketch2@Extrude1", the parts are the
                    // point and field, the segment name, the sketch name and the owner feature
                    // name; a fifth part, the component title added by
                    // ExtractParameterInfo(SketchSegment), is not read here.
                    string[] textSplit = parameterName.Split(delimiter);
                    string splineHandleName = String.Empty;
                    string feat1 = String.Empty;
                    string feat2 = String.Empty;

                    // A spline handle name has at least three '@'-separated parts: the point and
                    // field, the segment, and the sketch, with the owner feature as an optional
                    // fourth. Names with fewer parts cannot be handles and fall through to return
                    // null.
                    if (textSplit.Length > 2)
                    {
                        // For the example name these assignments give splineHandleName "Spline1",
                        // feat1 "Sketch2" and feat2 "Extrude1"; with only three parts feat2 stays
                        // empty.
                        if (textSplit.Length > 1)
                            splineHandleName = textSplit[1];
                        if (textSplit.Length > 2)
                            feat1 = textSplit[2];
                        if (textSplit.Length > 3)
                            feat2 = textSplit[3];



                        // Handle coordinates are divided by the document's linear scale factor,
                        // the same way ExtractParameterInfo(SketchSegment) wrote them. This keeps
                        // a value read back in the same units it was listed in.
                        double scale = 1;
                        
                        // GetComponentUnitFromParameter matches the text after the last '@'
                        // against component file names; when nothing matches, component stays null
                        // and the assembly's own features and scale are used.
                        if (_solidWorksDoc is AssemblyDoc)
                        {
                            GetComponentUnitFromParameter(parameterName, out component, out swDocLengthUnit, out swDocAngularlUnit);
                        }

                        ParameterData parameterInfo = new ParameterData();
                        object[] features;
                        if (component != null)
                        {
                            // Features are listed from the component's model document, not from
                            // the assembly, and its scale divides the handle values.
                            features = (object[])((IModelDoc2)component.GetModelDoc2()).FeatureManager.GetFeatures(false);
                            scale = GetSolidWorksDocScale(((IModelDoc2)component.GetModelDoc2()));
                        }
                        else
                        {
                            features = (object[])_solidWorksDoc.FeatureManager.GetFeatures(false);
                            scale = GetSolidWorksDocScale(_solidWorksDoc);
                        }

                        // Only top-level features are compared with feat2; the sketch is then
                        // searched among that feature's sub-features.
                        for (int idx = 0; idx < features.Length; idx++)
                        {
                            Feature feature = (Feature)features[idx];
                            // feat2 is the owner feature (the last part) and feat1 is the sketch
                            // (the third part). The sketch is found by walking the owner's
                            // sub-features, matching names exactly and case-sensitively.
                            if (feature.Name == feat2)
                            {
                                Feature subFeature = (Feature)feature.GetFirstSubFeature();

                                while (subFeature != null)
                                {
                                    if (subFeature.Name == feat1)
                                    {
                                        // inExp becomes the last SetParameter argument, true only
                                        // for a fully constrained sketch, matching the flag
                                        // ExtractParameterInfo(SketchSegment) sets when it lists
                                        // the handles.
                                        bool inExp = false;
                                        if ((subFeature.GetSpecificFeature2() is ISketch))
                                        {
                                            if (((ISketch)subFeature.GetSpecificFeature2()).GetConstrainedStatus() == (int)swConstrainedStatus_e.swFullyConstrained)
                                                inExp = true;
                                        }                             

                                        foreach (SketchSegment segment in ((Sketch)subFeature.GetSpecificFeature2()).GetSketchSegments())
                                        {
                                            // Segment names must match exactly, including case.
                                            if (segment.GetName() == splineHandleName)
                                            {
                                                ISketchSpline spline = segment as ISketchSpline;
                                                if (spline != null)
                                                {
                                                    string desc = ((swSketchSegments_e)((ISketchSegment)segment).GetType()).ToString();
                                                    if (((ISketchSegment)segment).GetType() == (int)swSketchSegments_e.swSketchSPLINE || ((ISketchSegment)segment).GetType() == (int)swSketchSegments_e.swSketchLINE)
                                                    {
                                                        // Every handle of the spline is checked; the one
                                                        // whose SplinePointNumber matches the name's point
                                                        // number returns.
                                                        foreach (SplineHandle handle in spline.GetSplineHandles())
                                                        {
                                                            bool tangentControl = handle.TangentDriving;
                                                            // For "P3_Tangent Magnitude direction 1@...",
                                                            // textSplit[0] is "P3_Tangent Magnitude direction
                                                            // 1". Splitting it on '_' gives "P3" and the field
                                                            // name, and the field names contain no underscore.
                                                            // Removing the first character of "P3" leaves 3,
                                                            // which is matched against SplinePointNumber.
                                                            // int.Parse throws if the part after the leading
                                                            // letter is not all digits.
                                                            string[] split = textSplit[0].Split('_');
                                                            if (handle.SplinePointNumber == int.Parse(split[0].Remove(0, 1)))
                                                            {
                                                                switch (split[1])
                                                                {
                                                                    case "X":
                                                                        // X, Y and Z are returned as dimensionless DRIVER
                                                                        // values whether or not the handle is
                                                                        // tangent-driving.
                                                                        parameterInfo.SetParameter(parameterName, (handle.X / scale).ToString(_numberFormat), "", ParameterData.DIMENSIONLESS, (int)ParameterData.ParameterTypeDriver.DRIVER, inExp);
                                                                        return parameterInfo;
                                                                    case "Y":
                                                                        parameterInfo.SetParameter(parameterName, (handle.Y / scale).ToString(_numberFormat), "", ParameterData.DIMENSIONLESS, (int)ParameterData.ParameterTypeDriver.DRIVER, inExp);
                                                                        return parameterInfo;
                                                                    case "Z":
                                                                        parameterInfo.SetParameter(parameterName, (handle.Z / scale).ToString(_numberFormat), "", ParameterData.DIMENSIONLESS, (int)ParameterData.ParameterTypeDriver.DRIVER, inExp);
                                                                        return parameterInfo;
                                                                    case "Tangent Magnitude direction 1":
                                                                        // Tangent values are only filled while the handle
                                                                        // drives its tangent. Otherwise the returned
                                                                        // ParameterData is the unset instance.
                                                                        if (tangentControl)
                                                                            parameterInfo.SetParameter(parameterName, (handle[1] / scale).ToString(_numberFormat), "", ParameterData.DIMENSIONLESS, (int)ParameterData.ParameterTypeDriver.DRIVER, inExp);
                                                                        return parameterInfo;
                                                                    case "Tangent Magnitude direction 2":
                                                                        if (tangentControl)
                                                                            parameterInfo.SetParameter(parameterName, (handle[2] / scale).ToString(_numberFormat), "", ParameterData.DIMENSIONLESS, (int)ParameterData.ParameterTypeDriver.DRIVER, inExp);
                                                                        return parameterInfo;
                                                                    case "Radial Direction":
                                                                        if (tangentControl)
                                                                        {
                                                                            // The handle stores the radial direction in radians;
                                                                            // the parameter is in degrees. For example, π/2
                                                                            // gives 90 "deg".
                                                                            double angle = (double)(handle.TangentRadialDirection * 180 / Math.PI);
                                                                            // The radial direction is the only handle value
                                                                            // returned with a unit and the ANGULARUNIT type.
                                                                            parameterInfo.SetParameter(parameterName, angle.ToString(_numberFormat), "deg", ParameterData.ANGULARUNIT, (int)ParameterData.ParameterTypeDriver.DRIVER, inExp);
                                                                        }
                                                                        return parameterInfo;

                                                                }
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }

                                    // Moves to the next sub-feature of the owner until the list
                                    // ends.
                                    subFeature = (Feature)subFeature.GetNextSubFeature();
                                }
                            }                           
                        }
                    }
                }
            }
            // Reached when no dimension, equation or spline handle matched the name.
            return null;
        }

        public void GetComponentUnitFromParameter(string parameterName, out IComponent2 component, out string lengthUnit, out string angularUnit)
        {
            // With no '@' the index is -1 and the whole name is treated as the file name.
            int lastAdd = parameterName.LastIndexOf("@");
            string path = parameterName.Substring(lastAdd+1);

            if (path.Substring(path.LastIndexOf(".") + 1 ) == "Part" ||
                path.Substring(path.LastIndexOf(".") + 1) == _partFileExt)
            {
                path = path.Substring(0, path.LastIndexOf(".")) + ".SLDPRT";
                if (path.StartsWith("^"))
                {
                    path = path.Substring(1);
                }
            }
            else
            {
                //it is assembly
                if (path.ToUpper().Contains(".SLDASM"))
                {
                    path = path.Substring(0, path.LastIndexOf(".")) + ".SLDASM";
                    if (path.StartsWith("^"))
                    {
                        path = path.Substring(1);
                    }
                }
            }

            // false asks for components at every level, so nested parts are found too.
            object[] comps = (object[])((AssemblyDoc)_solidWorksDoc).GetComponents(false);// Recursive!!!!!
            component = null;
            if (comps == null)
            {
                lengthUnit = "";
                angularUnit = "";
                return;
            }

            foreach (IComponent2 comp in comps)
            {
                if (comp.GetModelDoc2() != null)
                {
                    // The file name is cut from the full path after the last backslash and
                    // compared with an exact, case-sensitive match; the first match ends the
                    // search.
                    string compDocPath = ((IModelDoc2)comp.GetModelDoc2()).GetPathName();
                    int index = compDocPath.LastIndexOf("\\");
                    string fileName = compDocPath.Substring(index + 1);
                    if (path == fileName)
                    {
                        component = comp;
                        break;
                    }
                }
            }
            // Units stay empty when no component file name matches. Callers then pass an empty
            // unit.
            if (component != null)
            {
                GetComponentUnitOfMeasure(component, out lengthUnit, out angularUnit);
            }
            else
            {
                lengthUnit = "";
                angularUnit = "";
            }
        }


        public void GetComponentUnitFromDimension(IDimension dimension, out IComponent2 component, out string lengthUnit, out string angularUnit)
        {

            string name = dimension.FullName;
            int lastAdd = name.LastIndexOf("@");
            string path = name.Substring(lastAdd + 1);
            // Here anything whose last extension is not "Part" is treated as an assembly file.
            if (path.Substring(path.LastIndexOf(".") + 1) == "Part")
            {
                path = path.Substring(0, path.LastIndexOf(".")) + ".SLDPRT";
                if (path.StartsWith("^"))
                {
                    path = path.Substring(1);
                }
            }
            else
            {
                //it is assembly
                path = path.Substring(0, path.LastIndexOf(".")) + ".SLDASM";
                if (path.StartsWith("^"))
                {
                    path = path.Substring(1);
                }
            }

            object[] comps = (object[])((AssemblyDoc)_solidWorksDoc).GetComponents(false);// Recursive!!!!!
            component = null;
            if (comps == null)
            {
                lengthUnit = "";
                angularUnit = "";
                return; 
            }

            foreach (IComponent2 comp in comps)
            {
                if (comp.GetModelDoc2() != null)
                {
                    string compDocPath = ((IModelDoc2)comp.GetModelDoc2()).GetPathName();
                    int index = compDocPath.LastIndexOf("\\");
                    string fileName = compDocPath.Substring(index + 1);
                    if (path == fileName)
                    {
                        component = comp;
                        break;
                    }
                }
            }
            if (component != null)
            {
                GetComponentUnitOfMeasure(component, out lengthUnit, out angularUnit);
            }
            else
            {
                lengthUnit = "";
                angularUnit = "";
            }
        }

        /// <summary>
        /// Resolves the given names against _solidWorksDoc, falling back to component equations in
        /// an assembly, and returns the hits in input order. With addToCurrentTransferList set,
        /// each resolved name not yet in the document's list is added to it, through the external
        /// handler when one is set. Names that resolve to nothing are skipped without notice.
        /// </summary>
        public List<ParameterData> RetrieveParameterInfoListForCurrentDoc(string[] inNames, bool addToCurrentTransferList = true)
        {
            var parameterList = new List<ParameterData>(inNames.Length);
            List<string> newParameterNames = null;
            object[] components = null;
            // The full path is the key of the document's name list, while cadname below is the
            // file name used to format dimension names.
            string cadFileName = this._solidWorksDoc.GetPathName();
            string extension;
            string cadname = this.GetCADFileName(_solidWorksDoc, out extension);

            // Components are only gathered for assemblies, so in a part a name that fails
            // RetrieveParameterInfo is not searched any further.
            if (_solidWorksDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                components = (object[])((IAssemblyDoc)_solidWorksDoc).GetComponents(false);
            }

            // The top document's equation manager is shared by every lookup in the loop.
            var equationMgr = _solidWorksDoc.GetEquationMgr();
            if (addToCurrentTransferList)
            {
                // The current list is fetched once; every later duplicate check compares against
                // this same list.
                if (_ActiveSwParameterListHandler == null)
                    newParameterNames = RetrieveParameterList(cadFileName);
                else
                    newParameterNames = (List<string>)_RetrieveParameterListMethod.Invoke(
                            _ActiveSwParameterListHandler, new object[] { cadFileName });
            }

            if (inNames != null)
            {
                string noQuoteInName;
                ParameterData parameterInfo;

                foreach (string parName in inNames)
                {
                    // Equation names arrive quoted; quotes are removed before lookup.
                    noQuoteInName = parName.Replace("\"", "");
                    parameterInfo = this.RetrieveParameterInfo(noQuoteInName, equationMgr, cadname);
                    if (parameterInfo != null)
                    {
                        parameterList.Add(parameterInfo);
                        // A name is added to the transfer list only once.
                        if (addToCurrentTransferList && !newParameterNames.Contains(parameterInfo.Name))
                        {
                            if (_ActiveSwParameterListHandler == null)
                            {
                                newParameterNames.Add(parameterInfo.Name);                                
                            }
                            else
                            {
                                _AddToParameterListMethod.Invoke(
                                    _ActiveSwParameterListHandler, new object[] { cadFileName, parameterInfo.Name });
                            }
                        }
                    }


                    else if (components != null)
                    {
                        //we will iterate through components in assembly
                        parameterInfo = RetrieveParameterInfoFromEqsInComps(noQuoteInName, components);
                        // Component equations are tried only after the top document gave nothing;
                        // a hit is added to the result and to the transfer list the same way.
                        if (parameterInfo != null)
                        {
                            parameterList.Add(parameterInfo);
                            if (addToCurrentTransferList && !newParameterNames.Contains(parameterInfo.Name))
                            {
                                if (_ActiveSwParameterListHandler == null)
                                {
                                    newParameterNames.Add(parameterInfo.Name);
                                }
                                else
                                {
                                    _AddToParameterListMethod.Invoke(
                                        _ActiveSwParameterListHandler, new object[] { cadFileName, parameterInfo.Name });
                                }
                            }
                        }
                    }


                }
            }

            return parameterList;
        }

        public ParameterData RetrieveParameterInfoFromEqsInComps(string parameterName, object [] components)
        {
            if (components == null)
                return null;

            string swDocPathName;
            string name;
            string nameExt = "";
            string cadFileNameWithAddress = "";
            IEquationMgr equationMgr;
            string address;
            ParameterData parameterInfo = null;

            GetLastAddressOfParameter(parameterName, out name, out nameExt);//lastparName is without address
            // LastIndexOf on "@" plus the file name finds where the address starts; everything
            // before it is the name looked up in the component's equations.
            int indexAddress = parameterName.LastIndexOf("@" + name);
            if (indexAddress != -1)
                cadFileNameWithAddress = parameterName.Substring(0,indexAddress);
            
            address = name + "." + nameExt;

            //if component construction equation is used in main document!!!!
            foreach (IComponent2 comp in components)
            {
                IModelDoc2 doc = (IModelDoc2)comp.GetModelDoc2();
                if (doc != null)
                {
                    swDocPathName = doc.GetPathName();

                    // This is a case-insensitive substring match on the full path. The first
                    // component whose path contains the address ends the search, whether or not an
                    // equation was found in it.
                    if ( swDocPathName.IndexOf(address, StringComparison.OrdinalIgnoreCase) >= 0 )
                    {
                        equationMgr = doc.GetEquationMgr();
                        // RetrieveParameterInfo first asks _solidWorksDoc for a dimension with
                        // this short name before it searches this component's equations.
                        parameterInfo = RetrieveParameterInfo(cadFileNameWithAddress, equationMgr, "");
                        if (parameterInfo != null)
                        {
                            string extension2;
                            string cadFileName2 = this.GetCADFileName(swDocPathName, out extension2);

                            // Part documents get ".sldprt" and every other document type
                            // ".sldasm".
                            if (doc.GetType() == (int)swDocumentTypes_e.swDocPART)
                                cadFileName2 = cadFileName2 + "." + _partFileExt;
                            else
                                cadFileName2 = cadFileName2 + ".sldasm";

                            // The name is re-addressed with a lowercase extension, so it matches
                            // names built elsewhere from _partFileExt.
                            parameterInfo.SetParameterName(parameterInfo.Name + "@" + cadFileName2);

                            string lengthUnit="";
                            string angularUnit="";
                            if (comp != null)
                            {
                                // The component's document settings supply both unit strings;
                                // dimensionless parameters keep the unit their equation gave.
                                GetComponentUnitOfMeasure(comp, out lengthUnit, out angularUnit);
                                // Length and angular parameters take the component's unit
                                // settings, overriding the unit written in the equation.
                                if (parameterInfo.Type == ParameterData.LENGTHUNIT)
                                {
                                    parameterInfo.SetParameterUnit(lengthUnit);
                                }
                                else if (parameterInfo.Type == ParameterData.ANGULARUNIT)
                                {
                                    parameterInfo.SetParameterUnit(angularUnit);
                                }
                            }
                        }
                        return parameterInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the component document's linear and angular unit settings and lets UnitResolver
        /// turn each into the unit text used in parameter values.
        /// </summary>
        private static void GetComponentUnitOfMeasure(IComponent2 component, out string lengthUnit, out string anglularUnit)
        {
            UnitResolver unitResolver = new UnitResolver();
            // Units come from the component document's own linear and angular settings, not from
            // the active document.
            lengthUnit = unitResolver.ConvertToRennetorUnit(UnitResolver.LENGTH, 
                ((IModelDoc2)component.GetModelDoc2()).GetUserPreferenceIntegerValue(
                (int)swUserPreferenceIntegerValue_e.swUnitsLinear), 
                1);
            anglularUnit = unitResolver.ConvertToRennetorUnit(UnitResolver.ANGULAR, 
                ((IModelDoc2)component.GetModelDoc2()).GetUserPreferenceIntegerValue(
                (int)swUserPreferenceIntegerValue_e.swUnitsAngular), 
                1);
        }

        /// <summary>
        /// Only dimension selections are examined; a selection without any returns false, as does
        /// one where every selected dimension is driven.
        /// </summary>
        public bool IsSelectedDimensionsValid()
        {
            // This also makes the active document the handled document for later calls.
            _solidWorksDoc = (IModelDoc2)SwApp.ActiveDoc;
            ISelectionMgr selectionMgr = (ISelectionMgr)_solidWorksDoc.SelectionManager;

            int numSelect = selectionMgr.GetSelectedObjectCount2(-1);
            for (int idx = 1; idx <= numSelect; idx++)
            {
                int objectType = selectionMgr.GetSelectedObjectType3(idx, -1);
                if (objectType == (int)swSelectType_e.swSelDIMENSIONS)
                {
                    IDisplayDimension refDisplayDim = (IDisplayDimension)selectionMgr.GetSelectedObject6(idx, -1);
                    // This is true as soon as any selected dimension is not driven.
                    if (refDisplayDim != null && refDisplayDim.GetDimension2(0).DrivenState != (int)swDimensionDrivenState_e.swDimensionDriven)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the local _ParameterListDictionary directly, keyed by the full path, without
        /// consulting an external list handler. A document with no entry returns false even when no
        /// dimensions are selected.
        /// </summary>
        public bool ParameterListContainsSelectedDimensions()
        {
            _solidWorksDoc = (IModelDoc2)SwApp.ActiveDoc;
            string currentDocPath = _solidWorksDoc.GetPathName();
            ISelectionMgr selectionMgr = (ISelectionMgr)_solidWorksDoc.SelectionManager;

            int numSelect = selectionMgr.GetSelectedObjectCount2(-1);

            //follow active list
            if (!this._ParameterListDictionary.ContainsKey(currentDocPath))
                return false;
            List<string> parameterNameList = this._ParameterListDictionary[currentDocPath];
            for (int idx = 1; idx <= numSelect; idx++)
            {
                int objectType = selectionMgr.GetSelectedObjectType3(idx, -1);
                if (objectType == (int)swSelectType_e.swSelDIMENSIONS)
                {
                    IDisplayDimension refDisplayDim = (IDisplayDimension)selectionMgr.GetSelectedObject6(idx, -1);
                    string name = refDisplayDim.GetDimension2(0).FullName;
                    string extension;                    
                    // Names are formatted with the active file name, the same way
                    // GenerateParameterInfoListFromSWSelections formats them, so the Contains test
                    // compares like with like.
                    FormatDimensionName(ref name, GetActiveCADFileName(out extension));
                    // This is false as soon as one selected dimension is missing. A selection
                    // without dimensions returns true.
                    if (!parameterNameList.Contains(name))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves the whole stored list of the current document. Without an external handler,
        /// lists of visible, unsuppressed components are merged in with their file name as last
        /// address, and names that resolve to nothing are then removed. With an external handler,
        /// only its list for this document is used.
        /// </summary>
        public List<ParameterData> RetrieveParameterInfoListForCurrentDoc()
        {
            ParameterData parameterInfo;
            List<string> allSelectedParameterNames;
            string extension;
            // File name used to format dimension names during resolution; the extension output is
            // not used.
            string cadFileName = GetCADFileName(_solidWorksDoc, out extension);

            object[] components = null;
            if (_solidWorksDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                components = (object[])((IAssemblyDoc)_solidWorksDoc).GetComponents(false);
            }

            if (this._ActiveSwParameterListHandler == null)
            {
                // The top document's own list, keyed by its full path.
                allSelectedParameterNames = RetrieveParameterList(_solidWorksDoc.GetPathName());
                if (components != null)
                {
                    foreach (IComponent2 comp in components)
                    {
                        // Only components that are unsuppressed and visible add their lists.
                        if (!comp.IsSuppressed() && comp.Visible != (int)swComponentVisibilityState_e.swComponentHidden &&
                            !comp.IsHidden(true))
                        {
                            // The component's file path is its list key, and its last backslash
                            // part becomes the address added to bare names.
                            string path = ((IModelDoc2)comp.GetModelDoc2()).GetPathName();
                            string[] split = path.Split(new char[] { '\\' });
                            List<string> add = RetrieveParameterList(path);
                            if (add.Count == 0)
                            {
                                // When the component has no list in memory and its document is not
                                // visible, the list is read from its file storage.
                                if (!((IModelDoc2)comp.GetModelDoc2()).Visible)
                                {
                                    add = GetParameterListFromStorageStore((IModelDoc2)comp.GetModelDoc2());
                                }
                            }
                            List<string> parameters = new List<string>();
                            foreach (string str in add)
                            {
                                if (!(str.Contains(".SLDPRT") || str.Contains(".sldprt") || str.Contains(".SLDASM") || str.Contains(".sldasm")))
                                {
                                    string addressedName = str + "@" + split[split.Length - 1];
                                    if (allSelectedParameterNames != null)
                                    {
                                        bool anyContains = false;
                                        foreach (string selectedName in allSelectedParameterNames)
                                        {
                                            // Duplicates are checked case-insensitively.
                                            if (selectedName.ToUpper() == addressedName.ToUpper())
                                            {
                                                anyContains = true;
                                                break;
                                            }
                                        }
                                        if (!anyContains)
                                        {
                                            parameters.Add(addressedName);
                                        }
                                    }
                                }
                                else
                                {
                                    if (allSelectedParameterNames != null)
                                    {
                                        // Already addressed names use an exact, case-sensitive
                                        // Contains, unlike the case-insensitive check for newly
                                        // addressed ones.
                                        if (!allSelectedParameterNames.Contains(str))
                                        {
                                            parameters.Add(str);
                                        }
                                    }
                                }
                            }
                            if (allSelectedParameterNames == null)
                            {
                                allSelectedParameterNames = new List<string>();
                                allSelectedParameterNames.AddRange(parameters);
                            }
                            else
                            {
                                if (parameters.Count != 0)
                                    allSelectedParameterNames.AddRange(parameters);
                            }
                        }
                    }
                }
            }
            else
            {
                allSelectedParameterNames = (List<string>)_RetrieveParameterListMethod.Invoke(
                    _ActiveSwParameterListHandler, new object[] { _solidWorksDoc.GetPathName() });
            }

            // Capacity only; the result keeps the order of the name list and holds only names that
            // resolved.
            var parameterList = new List<ParameterData>(allSelectedParameterNames.Count);
            List<string> removeList = new List<string>();
            // One equation manager of the top document serves all names.
            IEquationMgr equationMgr = _solidWorksDoc.GetEquationMgr();
            foreach (string inName in allSelectedParameterNames)
            {
                string noQuoteInName = inName.Replace("\"", "");
                parameterInfo = RetrieveParameterInfo(noQuoteInName, equationMgr, cadFileName);
                if (parameterInfo != null)
                {
                    parameterList.Add(parameterInfo);
                }
                else
                {
                    if (components != null)
                    {
                        //we will iterate through components in assembly
                        parameterInfo = RetrieveParameterInfoFromEqsInComps(noQuoteInName, components);
                        if (parameterInfo != null)
                        {
                            parameterList.Add(parameterInfo);
                        }
                    }

                    if (parameterInfo == null)
                    {
                        // Names that no longer resolve are collected and removed after the loop,
                        // so the list being iterated is not changed.
                        removeList.Add(noQuoteInName);
                    }
                }
            }

            //need to remove bad equations!!!
            if (removeList.Count > 0)
            {
                // Without an external handler the name is removed from the list gathered above;
                // otherwise the handler's remove method is invoked with the document path.
                foreach (string noQuoteInName in removeList)
                {
                    if (this._ActiveSwParameterListHandler == null)
                    {
                        allSelectedParameterNames.Remove(noQuoteInName);
                    }
                    else
                    {
                        this._RemoveFromParameterListMethod.Invoke(
                                this._ActiveSwParameterListHandler, new object[] { _solidWorksDoc.GetPathName(), noQuoteInName });
                    }
                }
            }

            return parameterList;
        }

        /// <summary>
        /// Delegates to the string overload with the document's full path.
        /// </summary>
        public string GetCADFileName(IModelDoc2 swDoc, out string ext)
        {
            return this.GetCADFileName(swDoc.GetPathName(), out ext);
        }

        /// <summary>
        /// Same, for the document that is active when called.
        /// </summary>
        public string GetActiveCADFileName(out string ext)
        {
            return this.GetCADFileName((IModelDoc2)this.SwApp.ActiveDoc, out ext);
        }

        public static string GetLastAddressOfParameter(string parameter)
        {
            string name;
            string ext;
            GetLastAddressOfParameter(parameter, out name, out ext);
            return name + ext;
        }

        public static void GetLastAddressOfParameter(string parameter, out string name, out string ext)
        {
            name = "";
            ext = "";
            int indexLastAdd = parameter.LastIndexOf("@");
            if (indexLastAdd != -1)
            {
                string partName = parameter.Substring(indexLastAdd+1);
                int indexCad = partName.LastIndexOf(".");
                if (indexCad != -1)
                {
                    name = partName.Substring(0, indexCad);
                    ext = partName.Substring(indexCad+1);
                }
                else
                {
                    name = partName;
                }
            }
        }


        /// <summary>
        /// Lists the handle values of a spline segment as DRIVER parameters named
        /// "P&lt;point&gt;_&lt;field&gt;@&lt;segment&gt;@&lt;sketch&gt;@&lt;owner feature&gt;", for
        /// example "P2_X@Spline1@Sketch1@Extrude1", with "@&lt;component title&gt;" added when the
        /// sketch is in a component. RetrieveParameterInfo parses the same form when the value is
        /// read back.
        /// </summary>
        private void ExtractParameterInfo(SketchSegment sketchSegment, ref List<ParameterData> parameterList, string cadFileName)
        {
            ISketch sketch = sketchSegment.GetSketch();

            // The sketch is cast to IFeature and then IEntity only to ask which component holds
            // it; when GetComponent gives null the title stays empty.
            IEntity ent = (IEntity)(IFeature)sketch;
            IComponent2 comp = ent.GetComponent();
            string cadName=string.Empty;
            if(comp != null)
                cadName = ((IModelDoc2)comp.GetModelDoc2()).GetTitle();
            // Handle coordinates are divided by the scale of the document that holds the sketch,
            // as RetrieveParameterInfo and SetEquationResolver do.
            double scale = GetSolidWorksDocScale(comp != null ? (IModelDoc2)comp.GetModelDoc2() : _solidWorksDoc);

            // The sketch object is also used as a Feature: its own name and its owner feature's
            // name become the last two addresses of each handle parameter.
            Feature feature = (Feature)sketch;
            bool constrainedStatus = false;
            // Fully constrained sketches mark each handle parameter with the last SetParameter
            // flag.
            if (sketch.GetConstrainedStatus() == (int)swConstrainedStatus_e.swFullyConstrained)
                constrainedStatus = true;
            // The sketch's own name and its owner feature's name fill the third and fourth '@'
            // parts, which RetrieveParameterInfo compares with feat1 and feat2.
            string fatherFeatureName = feature.Name;
            string fatherName = feature.GetOwnerFeature().Name;

            ParameterData parameterInfo;
            string[] parameters=null;
            object[] handleParameters=null;
            double[] parameterValues=null;
            int[] typesValues=null;
            string[] typesUnit = null;
            string spline_name = sketchSegment.GetName();
            ISketchSpline spline = sketchSegment as ISketchSpline;
            // Only spline segments yield parameters; any other segment type returns without adding
            // anything.
            if (spline == null)
                return;
            int type = ((ISketchSegment)sketchSegment).GetType();
            if (type == (int)swSketchSegments_e.swSketchLINE ||
            type == (int)swSketchSegments_e.swSketchSPLINE)
            {
                int status = 0;
                // A sketch reporting no splines is skipped before handles are requested.
                if (sketch.GetSplineCount(ref status) == 0)
                    return;
                // The handle array length fixes the size of the four parallel arrays below, which
                // share one index per slot.
                handleParameters = (object[])spline.GetSplineHandles();
                // Six slots are reserved per handle: X, Y, then Z only for 3D sketches, then two
                // tangent magnitudes and the radial direction only for tangent-driving handles.
                // actualHandlerIndex advances once per filled slot, so the slots run on from one
                // handle into the next.
                parameters = new string[handleParameters.Length * 6] ;
                parameterValues = new double[handleParameters.Length * 6];
                typesValues = new int[handleParameters.Length * 6];
                typesUnit = new string[handleParameters.Length * 6];
                // Trace for two 2D handles that are not tangent-driving: the first gets X at 0 and
                // Y at 1, the index then moves to 2, and the next handle starts at 3, so slot 2
                // and slots from 5 on stay empty. A 2D tangent-driving handle fills 0 to 4 and the
                // next starts at 5; a 3D tangent-driving one fills 0 to 5.
                int actualHandlerIndex = -1;
                for (int idx = 0; idx < handleParameters.Length; idx++)
                {
                    actualHandlerIndex++;
                    // Each entry of GetSplineHandles is used as a SplineHandle.
                    var handle = handleParameters[idx] as SplineHandle;
                    // The handle's tangent-driving state is captured before it is forced on below.
                    // Tangent values are only emitted when the handle was already tangent-driving.
                    bool tangentControl = handle.TangentDriving;
                    // The handle is made editable and tangent-driving before its values are read,
                    // and its tangent-driving state is restored after them. These are changes to
                    // the model, which is why the document is rebuilt at the end.
                    if (!handle.Editable) 
                        handle.Editable = true;
                    if (!tangentControl) 
                        handle.TangentDriving = true;
                    // Value, name, unit and type of one slot are written at the same index in all
                    // four arrays.
                    parameterValues[actualHandlerIndex] = (double)(handle.X / scale);
                    //x
                    parameters[actualHandlerIndex] = "P" + handle.SplinePointNumber + "_X@" + spline_name +
                        "@" + fatherFeatureName + "@" + fatherName;
                    typesUnit[actualHandlerIndex] = "";
                    typesValues[actualHandlerIndex] = ParameterData.DIMENSIONLESS;

                    actualHandlerIndex++;
                    parameterValues[actualHandlerIndex] = (double)(handle.Y / scale);
                    //y
                    parameters[actualHandlerIndex] = "P" + handle.SplinePointNumber + "_Y@" + spline_name +
                        "@" + fatherFeatureName + "@" + fatherName;
                    typesUnit[actualHandlerIndex] = "";
                    typesValues[actualHandlerIndex] = ParameterData.DIMENSIONLESS;

                    actualHandlerIndex++;
                    if (sketch.Is3D())
                    {
                        parameterValues[actualHandlerIndex] = (double)(handle.Z / scale);
                        //z
                        parameters[actualHandlerIndex] = "P" + handle.SplinePointNumber + "_Z@" + spline_name +
                            "@" + fatherFeatureName + "@" + fatherName;
                        typesUnit[actualHandlerIndex] = "";
                        typesValues[actualHandlerIndex] = ParameterData.DIMENSIONLESS;

                        actualHandlerIndex++;
                    }
                    if (tangentControl)
                    {
                        parameterValues[actualHandlerIndex] =  (double)(handle[1] / scale);
                        //tanmag1
                        parameters[actualHandlerIndex] = "P" + handle.SplinePointNumber + "_Tangent Magnitude direction 1@" + spline_name +
                            "@" + fatherFeatureName + "@" + fatherName;
                        typesUnit[actualHandlerIndex] = "";
                        typesValues[actualHandlerIndex] = ParameterData.DIMENSIONLESS;

                        actualHandlerIndex++;
                        parameterValues[actualHandlerIndex] = (double)(handle[2] / scale);
                        //tanmag2
                        parameters[actualHandlerIndex] = "P" + handle.SplinePointNumber + "_Tangent Magnitude direction 2@" + spline_name +
                            "@" + fatherFeatureName + "@" + fatherName;
                        typesUnit[actualHandlerIndex] = "";
                        typesValues[actualHandlerIndex] = ParameterData.DIMENSIONLESS;
 
                        actualHandlerIndex++;
                        // Radians to degrees; for example, 0.5236 rad gives about 30 deg. This is
                        // the only handle value that carries a unit.
                        double angle = (double)(handle.TangentRadialDirection * 180 / Math.PI);
                        parameterValues[actualHandlerIndex] = angle;
                        //radial direction
                        parameters[actualHandlerIndex] = "P" + handle.SplinePointNumber + "_Radial Direction@" + spline_name +
                            "@" + fatherFeatureName + "@" + fatherName;
                        typesUnit[actualHandlerIndex] = "deg";
                        typesValues[actualHandlerIndex] = ParameterData.ANGULARUNIT;
                    }
                    // The original tangent-driving state is put back once this handle's values are
                    // read; the Editable change is not reverted.
                    handle.TangentDriving = tangentControl; 
                }
            }
            if (parameters==null)
                return;
            // Every slot is visited, including the empty ones, which carry a null name into
            // SetParameter.
            for (int idx = 0; idx < parameters.Length; idx++)
            {
                parameterInfo = new ParameterData();
                // When the sketch sits in a component, the component title is appended as one more
                // '@' address. This makes names from different parts distinct. Slots left unfilled
                // keep no name and are skipped, as they are without a component.
                if (cadName != string.Empty)
                {
                    // The null check keeps an empty slot's name null rather than turning it into
                    // "@" plus the title.
                    if (parameterInfo.SetParameter(parameters[idx] == null ? null : parameters[idx] + "@" + cadName, parameterValues[idx].ToString(_numberFormat), 
                            typesUnit[idx], typesValues[idx], (int)ParameterData.ParameterTypeDriver.DRIVER, constrainedStatus))
                    {
                        // Duplicates are detected by exact name, so selecting the same spline
                        // twice adds its handles only once.
                        bool contains = false;
                        foreach (ParameterData pDt in parameterList)
                        {
                            if (pDt.Name == parameterInfo.Name)
                            {
                                contains = true;
                                break;
                            }
                        }
                        if (!contains)
                            parameterList.Add(parameterInfo);
                    }
                }
                else if (parameterInfo.SetParameter(parameters[idx], parameterValues[idx].ToString(_numberFormat),
                                        typesUnit[idx], typesValues[idx], (int)ParameterData.ParameterTypeDriver.DRIVER, constrainedStatus))
                {
                    // Without a component the raw slot names are used, with the same exact-name
                    // duplicate check.
                    bool contains = false;
                    foreach (ParameterData pDt in parameterList)
                    {
                        if (pDt.Name == parameterInfo.Name)
                        {
                            contains = true;
                            break;
                        }
                    }
                    if (!contains)
                        parameterList.Add(parameterInfo);
                }
            }

            // The handle edits above change the model, so a rebuild is forced on the active
            // document. The false argument rebuilds only what needs it.
            ModelDoc2 md = SwApp.ActiveDoc as ModelDoc2;
            md.ForceRebuild3(false);
        }


        /// <summary>
        /// Collects a component's parameters in a fixed order: its equations, the display
        /// dimensions of each of its features, the dimensions of its mates, then the same for each
        /// child component. Because ExtractParameterInfo(IDisplayDimension) updates an existing
        /// DIMENSIONLESS entry of the same name, a dimension reached later can set the type and
        /// value of a DIMENSIONLESS equation entry added first.
        /// </summary>
        private void ExtractParameterInfo(IComponent2 component, ref List<ParameterData> parameterList, string cadFileName)
        {
            // Suppressed components contribute nothing, including their children.
            if (component == null || component.IsSuppressed())
                return;

            //first extract equations from components
            ExtractParametersFromEquations(component, ref parameterList);

            IFeature compFeat = null;
            // For the root component the features are taken from the document itself,
            // otherwise from the component.
            if (component.IsRoot())
            {
                compFeat = (IFeature)_solidWorksDoc.FirstFeature();
            }
            else
            { 
                compFeat = (IFeature)component.FirstFeature();
            }
            while (compFeat != null)
            {
                // An exception in one feature is swallowed so the remaining features are still
                // visited.
                try
                {
                    // The component is passed on so each dimension's value and unit come from the
                    // component's document settings.
                    ExtractParameterInfo(compFeat, ref parameterList, cadFileName, component);
                }
                catch (Exception)
                {
                }

                // GetNextFeature is called outside the try, so the walk still advances after a
                // feature failed.
                compFeat = (IFeature)compFeat.GetNextFeature();
            }



            IDisplayDimension refDisplayDim ;
            // Only Mate2 entries of the returned array are used.
            object[] compMates = (object[])component.GetMates();
            if (compMates != null)
            {
                foreach (object mate in compMates)
                {
                    if (mate is Mate2)
                    {
                        Mate2 compMate = (Mate2)mate;
                        // Index 0 gives the mate's first display dimension; mates without one
                        // return null and are skipped.
                        refDisplayDim = (IDisplayDimension)compMate[0];  
                        if (refDisplayDim != null)
                        {
                            ExtractParameterInfo(refDisplayDim, ref parameterList, cadFileName, component);

                        }
                        
                    }
                }
            }            

            // Process child components obtained from GetChildren instead of GetFirstFeature:
            object[] compChildren = (object[])component.GetChildren();
            if ((compChildren != null))
            {
                // Children are recursed, so every nested component adds its equations, features
                // and mates.
                foreach (IComponent2 child in compChildren)
                {
                    ExtractParameterInfo(child, ref parameterList, cadFileName);
                }
            }

        }


        /// <summary>
        /// Sends each display dimension of the feature, in the feature's own order, to the display
        /// dimension overload; mate groups are diverted first.
        /// </summary>
        private void ExtractParameterInfo(IFeature feature, ref List<ParameterData> parameterList, string cadFileName, 
            IComponent2 component)
        {
            // Mate groups hold their dimensions in sub-features, so they are handled separately.
            if (feature.GetTypeName2() == "MateGroup")
            {
                ExtractMateParameterInfo(feature, ref parameterList, cadFileName, component);
                return;
            }

            IDisplayDimension refDisplayDim = (IDisplayDimension)feature.GetFirstDisplayDimension();
            while (refDisplayDim != null)
            {
                ExtractParameterInfo(refDisplayDim, ref parameterList, cadFileName, component);
                // The next dimension is requested relative to the current one until null ends the
                // walk.
                refDisplayDim = (IDisplayDimension)feature.GetNextDisplayDimension(refDisplayDim);
            }
        }

        /// <summary>
        /// Visits every feature that the body reports; one failing feature does not stop the
        /// others.
        /// </summary>
        private void ExtractParameterInfo(IBody2 body, ref List<ParameterData> parameterList, string cadFileName, 
            IComponent2 component)
        {

            object[] features = (object[])body.GetFeatures();
            if (features != null)
            {
                foreach (Feature feature in features)
                {
                    try
                    {
                        ExtractParameterInfo(feature, ref parameterList, cadFileName, component);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Walks the sub-features of a mate group and lists the first display dimension of each
        /// mate.
        /// </summary>
        private void ExtractMateParameterInfo(IFeature feature, ref List<ParameterData> parameterList, string cadFileName,
            IComponent2 component)
        {
            if (feature == null)
                return;
                

            IFeature subFeat = (IFeature)feature.GetFirstSubFeature();
            while (subFeat != null)
            {
                // Sub-features that are not mates throw or return null, and are skipped without
                // stopping the walk.
                try
                {
                    IDisplayDimension refDisplayDim = null;
                    IMate2 swMate = (IMate2)subFeat.GetSpecificFeature2();
                    if (swMate !=  null)
                    {
                        // Index 0 is the mate's first display dimension, as in the component
                        // overload.
                        refDisplayDim = (IDisplayDimension)swMate[0];
                    }

                    if (refDisplayDim != null)
                        ExtractParameterInfo(refDisplayDim, ref parameterList, cadFileName, component);
                }
                catch (Exception)
                {
                }

                // Advancing sits outside the try, so a failing sub-feature does not stall the
                // walk.
                subFeat = (IFeature)subFeat.GetNextSubFeature();
            }
        }

        /// <summary>
        /// Turns one display dimension into a ParameterData and merges it into the list: new names
        /// are added, an existing DIMENSIONLESS entry takes the new type and value, and any other
        /// existing entry is left unchanged. The value is read in the component's document units
        /// when a component is given, otherwise in _solidWorksDoc's, and the unit string is empty
        /// without a component.
        /// </summary>
        private void ExtractParameterInfo(IDisplayDimension displayDimension, ref List<ParameterData> parameterList, string cadFileName,
            IComponent2 component)
        {
            IDimension dimension = (IDimension)displayDimension.GetDimension2(0);
            // The owner feature is only used to detect the chamfer case below.
            IFeature feature = (IFeature)dimension.GetFeatureOwner();
            string swDocLengthUnit = "";
            string swDocAngularlUnit = "";
            if (component != null)
                GetComponentUnitOfMeasure(component,out swDocLengthUnit, out swDocAngularlUnit);
            double dimensionValue = 0;

            // Values are read in the same document whose units were chosen above, so number and
            // unit agree.
            if (component != null)
                dimensionValue = dimension.GetUserValueIn(((IModelDoc2)component.GetModelDoc2()));
            else
                dimensionValue = dimension.GetUserValueIn(_solidWorksDoc);

            //get name and add file extension
            var newParameterInfo = new ParameterData();

            string name = dimension.FullName;
            // The name is normalized before the chamfer check, which may replace both name and
            // dimension.
            FormatDimensionName(ref name, cadFileName);
            // For this chamfer type the second dimension is used, and its value is always read in
            // the main document's units. Any component is not considered here.
            if (feature.GetTypeName2() == "Chamfer" && feature.GetTypeName() == "Chamfer")
            {
                dimension = (IDimension)displayDimension.GetDimension2(1);
                name = dimension.FullName;
                FormatDimensionName(ref name, cadFileName);
                dimensionValue = dimension.GetUserValueIn(_solidWorksDoc);
            }

            // Dimension types other than angular and length get no unit.
            string unit="";
            if (dimension.GetType() == ParameterData.ANGULARUNIT)
                unit = swDocAngularlUnit;
            else if (dimension.GetType() == ParameterData.LENGTHUNIT)
                unit = swDocLengthUnit;

            // DrivenState is passed through unchanged here, while RetrieveParameterInfo maps it to
            // DRIVER or DRIVEN.
            if (newParameterInfo.SetParameter(name, dimensionValue.ToString(_numberFormat),
                    unit, dimension.GetType(), dimension.DrivenState, false))
            {
                // Entries are matched by exact name, so the same dimension reached through a
                // feature and through a mate is listed once.
                ParameterData parameterExisting = parameterList.Find(pw => newParameterInfo.Name == pw.Name);
                // An entry that already has a length or angular type is kept, so the first typed
                // reading of a name wins.
                if (parameterExisting == null)
                {
                    parameterList.Add(newParameterInfo);
                    return;
                }
                else if (parameterExisting.Type == ParameterData.DIMENSIONLESS)
                {
                    // Only type and value are replaced; the existing entry keeps its unit and
                    // driver state.
                    parameterExisting.SetParameterType(newParameterInfo.Type);
                    parameterExisting.SetParameterValue(newParameterInfo.Value);
                    return;
                }
            }
        }

        /// <summary>
        /// Lists the dimensions of the feature that made the face, with no component, so values are
        /// read in _solidWorksDoc's units and units stay empty.
        /// </summary>
        private void ExtractParameterInfo(IFace2 face, ref List<ParameterData> parameterList, string cadFileName)
        {
            if (face != null)
            {
                IFeature feature = face.GetFeature();
                ExtractParameterInfo(feature, ref parameterList, cadFileName, null);
            }
        }

        private string RemoveLastAddress(string parameter)
        {
            int indexLastAdd = parameter.LastIndexOf("@");
            if (indexLastAdd != -1)
            {
                return parameter.Substring(0, indexLastAdd);
            }
            return parameter;
        }

        private void FormatDimensionName(ref string dimensionName, string cadFileName)
        {
            if (dimensionName.Contains(cadFileName + ".") && !dimensionName.Contains("^" + cadFileName + "."))
            {
                if (_solidWorksDoc.GetType() == (int)swDocumentTypes_e.swDocPART || (_solidWorksDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && !dimensionName.EndsWith(".Part")))
                {
                    int index = dimensionName.LastIndexOf("@");
                    if (index != -1)
                    {
                        dimensionName = dimensionName.Substring(0, index);
                    }
                }
                else
                {
                    // The length minus 4 drops "Part" but keeps the dot, giving ".sldprt".
                    dimensionName = dimensionName.Substring(0, dimensionName.Length - 4) + _partFileExt;
                }
            }
            else
            {
                if (dimensionName.EndsWith(".Part"))
                    dimensionName = dimensionName.Substring(0, dimensionName.Length - 4) + _partFileExt;
            }
        }

        /// <summary>
        /// Without an apostrophe the equation is returned untouched and not trimmed. For "A" = 5
        /// 'note the result is "A" = 5.
        /// </summary>
        public static void RemoveCommentsFromEquation(ref string equation)
        {
            // Everything from the last apostrophe on is treated as a comment and dropped, then the
            // rest is trimmed.
            int index = equation.LastIndexOf("'");
            if (index != -1)
            {
                equation = equation.Substring(0, index);
                equation = equation.Trim();
            }
        }

        /// <summary>
        /// Formats a value for display with its unit. For valueStr "12.5", a length type and an
        /// empty unit, the value goes to CreateValueString with the active document's linear
        /// dimension precision and the Initialize length unit is appended after a space. A
        /// comma-separated value such as "1,2" is kept as is and still gets the unit. double.Parse
        /// with the invariant format throws on text that is not a number.
        /// </summary>
        public string CreateValueWithUnitString(string valueStr, int dimType, string unit, int precision = 2)
        {
            // A value containing a comma is taken as already formatted and kept as is. Only single
            // values are parsed and rounded.
            string[] splitVal = valueStr.Split(new char[] { ',' });

            string result = "";

            if (splitVal.Length == 1)
            {
                double val = double.Parse(valueStr, _numberFormat);
                // Precision comes from the active document, not from _solidWorksDoc.
                ModelDocExtension ext = ((IModelDoc2)SwApp.ActiveDoc).Extension;
                // dimType 0 uses the document's linear detailing precision and 1 its angular one.
                // Other types keep the precision argument, which defaults to 2.
                if (dimType == ParameterData.LENGTHUNIT)
                    precision = ext.GetUserPreferenceInteger((int)swUserPreferenceIntegerValue_e.swDetailingLinearDimPrecision,
                                                             (int)swUserPreferenceOption_e.swDetailingLinearDimension);
                else if (dimType == ParameterData.ANGULARUNIT)
                    precision = ext.GetUserPreferenceInteger((int)swUserPreferenceIntegerValue_e.swDetailingAngularDimPrecision,
                                                             (int)swUserPreferenceOption_e.swDetailingAngleDimension);
                result = CreateValueString(val, precision);
            }
            else
            {
                result = valueStr;
            }
            // Without an explicit unit, the document units read in Initialize are appended.
            // Dimensionless values get no unit.
            if (dimType == ParameterData.LENGTHUNIT)
            {
                if (unit != "")
                {
                    result += " " + unit;
                }
                else
                {
                    result += " " + _LengthUnit;
                }
            }
            else if (dimType == ParameterData.ANGULARUNIT)
            {
                if (unit != "")
                {
                    result += " " + unit;
                }
                else
                {
                    result += " " + _AngularUnit;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds one ParameterData per equation of the component's document, or of _solidWorksDoc
        /// when the component is null or the root. Equations whose right side is a plain value
        /// become DRIVER entries; those with any other non-empty right side become DRIVEN entries.
        /// Names from non-root components get "@" plus the document's file name and a lowercase
        /// extension.
        /// </summary>
        private void ExtractParametersFromEquations(IComponent2 component, ref List<ParameterData> parameterList)
        {
            IEquationMgr equationManger;
            string swDocFileName = "";

            string swDocLengthUnit = "";
            string swDocAngularlUnit = "";
            if (component != null)
                GetComponentUnitOfMeasure(component,out swDocLengthUnit, out swDocAngularlUnit);

            string equation;
            string leftSide;
            string rightSide;
            string unit;
            bool valueStrIsValid;
            if (component == null)
            {
                equationManger = _solidWorksDoc.GetEquationMgr();
            }
            else
            {
                // The root component's equations are the document's own. Other components use
                // their model document, and their parameter names get the document's file name as
                // address.
                if (component.IsRoot())
                    equationManger = _solidWorksDoc.GetEquationMgr();
                else
                {
                    IModelDoc2 modelDoc = (IModelDoc2)component.GetModelDoc2();
                    if (modelDoc == null)
                        return;
                    // The return value overwrites swDocFileName, so only the base name is kept
                    // before the extension is appended.
                    swDocFileName = GetCADFileName(modelDoc, out swDocFileName);
                    if (modelDoc.GetType() == (int)swDocumentTypes_e.swDocPART)
                        swDocFileName = swDocFileName + "." + _partFileExt;
                    else
                        swDocFileName = swDocFileName + ".sldasm";
                    equationManger = modelDoc.GetEquationMgr();
                }
            }

            UnitResolver unitResolver = new UnitResolver();
            // Each equation is processed on its own; ones the regex cannot read give an empty
            // right side and are skipped.
            for (int equationIndex = 0; equationIndex < equationManger.GetCount(); equationIndex++)
            {
                var parameterInfo = new ParameterData();
                equation = equationManger.get_Equation(equationIndex);
                // Comments are stripped before parsing here, unlike the equation search in
                // RetrieveParameterInfo.
                RemoveCommentsFromEquation(ref equation);
                valueStrIsValid = EquationRightSideContainsAValue(equation, equationManger, equationIndex, out leftSide, out rightSide);

                if (valueStrIsValid || (!valueStrIsValid && !(string.IsNullOrEmpty(rightSide))))
                {
                    unit = unitResolver.GetUnit(rightSide);
                    if (swDocFileName != "")
                        leftSide = leftSide + "@" + swDocFileName;
                    int unitType = -1;
                    // The unit type is tested on the whole right side, before the unit text is
                    // removed below; RetrieveParameterInfo tests the unit string instead.
                    if (Regex.IsMatch(rightSide, @"\d") && unitResolver.EndsWithUnitType(UnitResolver.ANGULAR, rightSide))
                        unitType = ParameterData.ANGULARUNIT;
                    else if (Regex.IsMatch(rightSide, @"\d") && unitResolver.EndsWithUnitType(UnitResolver.LENGTH, rightSide))
                        unitType = ParameterData.LENGTHUNIT;
                    else
                        unitType = ParameterData.DIMENSIONLESS;

                    if (unit != "")
                        rightSide = rightSide.Replace(unit, "");

                    if (parameterInfo.SetParameter(leftSide, rightSide, unit, unitType,
                        (valueStrIsValid ? (int)ParameterData.ParameterTypeDriver.DRIVER : (int)ParameterData.ParameterTypeDriver.DRIVEN), false))
                    {
                        // List.Contains uses ParameterData's Equals, so what counts as a duplicate
                        // follows that type.
                        if (!parameterList.Contains(parameterInfo))
                            parameterList.Add(parameterInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Parses one equation line: leftSide is the quoted name and valueStr a normalized number,
        /// with its unit when one is found. For "N" = 4 the result is true with "4". For "N" = "M"
        /// there is no digit, so the result is false and valueStr becomes the whole equation text
        /// when equationMgr is given, or the right side as matched when it is null.
        /// </summary>
        private bool EquationRightSideContainsAValue(string equationStr, IEquationMgr equationMgr, int eqIdx, 
            out string leftSide, out string valueStr)
        {
            bool containValue = false;
            leftSide = "";
            valueStr = "";
            // This rewrites scientific notation into a form double parsing accepts. For example,
            // "2.55 * 10 ^ + 02" becomes "2.55e+02", which parses as 255.
            Regex base10ExpRegex = new Regex(@"\s*\*\s*10\s*\^\s*");
            // This matches a quoted left side, then '=' and everything up to a comment apostrophe.
            // For example, "\"D1@Sketch1\" = 25mm 'width" gives group 1 "D1@Sketch1" and group 2
            // "25mm ". Lines without a quoted name make the method return false with empty
            // outputs.
            var equReg = new Regex(@"""([^=]+)""\s*=\s*([^']*)");
            Match m = equReg.Match(equationStr);
            if (!m.Success)
                return false;

            UnitResolver unitResolver = new UnitResolver();

            double val = -1;

            // The replacement works on the raw right side; trailing spaces before a comment stay,
            // and NumberStyles.Float accepts them when parsing.
            valueStr = base10ExpRegex.Replace(m.Groups[2].Value, "e");//could be in format 2.55 * 10 ^  + 02

            // Only right sides containing a digit are parsed. A right side that is a pure
            // reference to another name never counts as a value.
            if (Regex.IsMatch(m.Groups[2].Value, @"\d"))
            {
                if (unitResolver.EndsWithUnitType(UnitResolver.ANGULAR_OR_LENGTH, m.Groups[2].Value) ||
                    unitResolver.ContainsUnitType(UnitResolver.ANGULAR_OR_LENGTH, m.Groups[2].Value))
                {
                    // The detected unit is removed before parsing, then appended again to the
                    // invariant-culture number. For example, "25.0mm" becomes "25mm".
                    string unit = unitResolver.GetUnit(m.Groups[2].Value); //unit if not empty always ends with valueStr

                    if (unit != "")
                    {
                        valueStr = valueStr.Replace(unit, "");

                        // Parsing is culture-invariant, so a decimal comma in the equation makes
                        // the value invalid rather than misread.
                        containValue = Double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out val);
                        // A failed parse empties valueStr here; the fallback below then replaces
                        // it with the whole equation text.
                        valueStr = (containValue ? (val.ToString(_numberFormat)) + unit : "");
                    }
                    else
                    {
                        // A unit type was detected but GetUnit found no unit text, so the right
                        // side is not treated as a value.
                        valueStr = "";
                    }
                }
                else
                {
                    // When no unit type is detected, the whole right side must parse as one
                    // number; a digit-bearing expression such as 2 * 3 does not, so the result is
                    // false.
                    containValue = Double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out val);
                    valueStr = (containValue ? (val.ToString(_numberFormat)) : "");
                }
            }
            leftSide = m.Groups[1].Value;

            // When no plain value was found, valueStr is replaced by the whole equation text.
            // Callers therefore see a non-empty right side and still list the equation, marked
            // DRIVEN.
            if (!containValue && equationMgr != null)
            {
                valueStr = equationMgr.get_Equation(eqIdx).ToString();
            }
            return containValue;
        }

        /// <summary>
        /// Writes an empty stream into the active document's parameter storage, replacing any
        /// stored list. Failures are swallowed and the store is released in the finally block.
        /// </summary>
        public void ClearStorage()
        {
            IStorage parameterStorage = null;
            IModelDocExtension swExt = null;

            try
            {
                swExt = ((IModelDoc2)SwApp.ActiveDoc).Extension;
                // true creates the storage if missing. If that fails, the store is released and
                // requested once more.
                parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                if (parameterStorage == null)
                {
                    swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
                    parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                }

                if (parameterStorage == null)
                    return;
								
				//Set Parameter List to empty
				string parameterString1 = "";
                byte[] bytearray = System.Text.Encoding.UTF8.GetBytes(parameterString1);
                IntPtr uptr = IntPtr.Zero;

                ComTypes.IStream parameterStream = null;
                // STGM_CREATE replaces any existing stream, so writing an empty string clears the
                // stored list.
                parameterStorage.CreateStream(_solidWorksDocStreamName,
                    (uint)(STGM.STGM_CREATE | STGM.STGM_WRITE | STGM.STGM_SHARE_EXCLUSIVE),
                    0, 0, out parameterStream);
                // Writes zero bytes; the stream exists afterwards but holds no names, which the
                // readers turn into an empty list.
                parameterStream.Write(bytearray, bytearray.Length, uptr);
                parameterStream.Commit((int)STGC.STGC_OVERWRITE);

                
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // The store is released even when writing fails.
                swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
        }

        /// <summary>
        /// Save notification entry point. With parameter saving off and neither selection nor
        /// material saving wanted, nothing is written; otherwise an empty list clears the stream
        /// and SaveParametersToStorage writes names, selections and material status. Both paths
        /// return 0, since SaveParametersToStorage returns 0 at each exit.
        /// </summary>
        int SaveToStorageStoreNotify()
        {
            //return 0 - no parameters have been saved
            if (Settings55.SettingsRW.SaveParameterListInSWFile == false)
            {
                if (!_SwSelectionsHandler.GetSaveSelectionsStatus((IModelDoc2)this.SwApp.ActiveDoc) && Settings55.SettingsRW.SaveMaterialStatusInSWFile == false)
                    return 0;
            }

            IModelDoc2 imodelDoc = (IModelDoc2)this.SwApp.ActiveDoc;
            // The local list for the active document's path.
            List<string> parameters = this.RetrieveParameterList(imodelDoc.GetPathName());
            // An empty list clears the storage first, so no stale names remain in the file.
            if (parameters.Count == 0)
            {
                ClearStorage();
            }
            return SaveParametersToStorage();
        }

        /// <summary>
        /// Writes the active document's names to its storage when parameter saving is on, then in
        /// the finally block saves material status and top-level selections, so those are written
        /// even if the storage step fails. For an assembly it then gives each component document
        /// the names addressed to its file and its migrated selections, and marks it modified.
        /// </summary>
        private int SaveParametersToStorage()
        {
            IStorage parameterStorage = null;
            IModelDocExtension swExt = null;            
            // The document is captured once for the storage steps; the finally block still reads
            // ActiveDoc again for material status and selection checks.
            IModelDoc2 swDoc = (IModelDoc2)this.SwApp.ActiveDoc;
            try
            {
                if(Settings55.SettingsRW.SaveParameterListInSWFile == true)
                {
                    swExt = swDoc.Extension;
                    // true creates the storage if missing; a null result is retried once after
                    // releasing the store.
                    parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                    if (parameterStorage == null)
                    {
                        swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
                        parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                    }

                    if (parameterStorage == null)
                    {
                        // The failure is flagged so that FileSavePostNotify saves once more after
                        // a save-as.
                        IstorageSaveProblem = true;
                        // Returning here still runs the finally block below, so material status
                        // and selections are saved, but the component pass after it is skipped.
                        return 0;
                    }
                    ComTypes.IStream parameterStream = null;
                    parameterStorage.CreateStream(_solidWorksDocStreamName,
                        (uint)(STGM.STGM_CREATE | STGM.STGM_WRITE | STGM.STGM_SHARE_EXCLUSIVE),
                        0, 0, out parameterStream);
                    List<string> parameterNames = this.RetrieveParameterList(swDoc.GetPathName());
                    // Names are joined with commas, and loading splits on commas again.
                    string parameterString1 = string.Join(",", parameterNames.ToArray());
                    // No escaping is applied, so a name that contains a comma comes back as two
                    // names.
                    byte[] bytearray = System.Text.Encoding.UTF8.GetBytes(parameterString1);
                    IntPtr uptr = IntPtr.Zero;
                    parameterStream.Write(bytearray, bytearray.Length, uptr);
                    parameterStream.Commit((int)STGC.STGC_OVERWRITE);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Material status is saved whenever that setting is on, independent of the
                // parameter setting above.
                if (Settings55.SettingsRW.SaveMaterialStatusInSWFile)
                {
                    SaveMaterialStatusToStorageStore.SaveMaterialStatus(((IModelDoc2)this.SwApp.ActiveDoc), Settings55.SettingsRW.GenerateMaterialSelections);

                    Dictionary<IModelDoc2, bool> dic_loadedMaterialStatus = _SwSelectionsHandler.LoadedMaterialStatus;
                    IModelDoc2 modelDocLoadedUpdataDic = (IModelDoc2)SwApp.ActiveDoc;
                    Dictionary<IModelDoc2, bool> dic_currentMaterialStatus = _SwSelectionsHandler.CurrentMaterialStatus;
                    IModelDoc2 keyModelDoc = (IModelDoc2)SwApp.ActiveDoc;
                    // After saving, the current material status becomes the loaded one for this
                    // document.
                    dic_loadedMaterialStatus[modelDocLoadedUpdataDic] = dic_currentMaterialStatus[keyModelDoc];//current active material status saved
                }

                if(_SwSelectionsHandler.GetSaveSelectionsStatus((IModelDoc2)this.SwApp.ActiveDoc) == true)
                {
                    // The transfer list is keyed first by document title and then by parent
                    // selection name.
                    Dictionary<string, Dictionary<string, List<SelectionEntity>>> activeTransferList = _SwSelectionsHandler.GetActiveTransferList;
                    Dictionary<string, List<SelectionEntity>> selectionNamesSelectionEntity = new Dictionary<string, List<SelectionEntity>>();
                    if ((activeTransferList != null) && (activeTransferList.Keys.Count != 0) && activeTransferList.ContainsKey(swDoc.GetTitle()))
                    {
                        foreach (string parentname in activeTransferList[swDoc.GetTitle()].Keys)
                        {
                            foreach (SelectionEntity se in activeTransferList[swDoc.GetTitle()][parentname])
                            {
                                // Only selections that are not migrated or merged are saved in the
                                // top document. Migrated ones go to component files below.
                                if (se.IsMigratedOrMerged == false)
                                {
                                    if (!selectionNamesSelectionEntity.ContainsKey(se.ParentSelectionName))
                                    {
                                        selectionNamesSelectionEntity.Add(se.ParentSelectionName, new List<SelectionEntity> { se });
                                    }
                                    else
                                    {
                                        selectionNamesSelectionEntity[se.ParentSelectionName].Add(se);
                                    }
                                }
                            }
                        }
                    }
                    // Unlike the component overload, no loaded selections are passed here.
                    SaveSelectionsToStorageStore.SaveSelectionsToFile(swDoc, this._SwSelectionsHandler, selectionNamesSelectionEntity, null, false);
                }

                // swExt is only set when parameter saving was on, so the release only happens
                // then.
                if (swExt != null)
                    swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }

            //save to the component documents as well
            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                // GetComponents(false) gives components at every level, so nested component
                // documents get their names too.
                var components =
                    (object[])((IAssemblyDoc)swDoc).GetComponents(false);
                if ((components != null)&&(components.Length!=0))
                {
                    // Tracks component documents already handled so selections are gathered once
                    // per document even with several instances.
                    List<IModelDoc2> modelDocList = new List<IModelDoc2>();
                    List<string> parameterNames = this.RetrieveParameterList(swDoc.GetPathName());
                    foreach (IComponent2 component in components)
                    {
                        IModelDoc2 modelDocChild = null;
                        // Stays null when selection saving is off, so a component is then written
                        // only if it has parameters.
                        Dictionary<string, List<SelectionEntity>> selectionNamesSelectionEntity = null;

                        if (_SwSelectionsHandler.GetSaveSelectionsStatus((IModelDoc2)this.SwApp.ActiveDoc) == true)
                        {
                            //saving selections
                            Dictionary<string, Dictionary<string, List<SelectionEntity>>> activeTransferList = _SwSelectionsHandler.GetActiveTransferList;
                            selectionNamesSelectionEntity = new Dictionary<string, List<SelectionEntity>>();
                            // The child document is read here for selection gathering and read
                            // again below for the parameter subset.
                            modelDocChild = (IModelDoc2)component.GetModelDoc2();
                            // Each component document is handled once, even when it appears as
                            // several instances.
                            if ((modelDocChild != null) && (activeTransferList != null) && activeTransferList.ContainsKey(swDoc.GetTitle()) && activeTransferList[swDoc.GetTitle()].ContainsKey(component.Name2) && (!modelDocList.Contains(modelDocChild)))
                            {
                                modelDocList.Add(modelDocChild);

                                foreach (SelectionEntity se in activeTransferList[swDoc.GetTitle()][component.Name2])
                                {
                                    //in case of imported/merged similarity we need to add linked selections
                                    //and save them to storage store
                                    if (se.GetLinkedSelections != null && se.GetLinkedSelections.Count != 0)
                                    {
                                        // Linked selections are filed under the parent selection
                                        // name of the selection that links them, not their own.
                                        foreach (SelectionEntity linkedse in se.GetLinkedSelections)
                                        {
                                            if (!selectionNamesSelectionEntity.ContainsKey(se.ParentSelectionName))
                                            {
                                                selectionNamesSelectionEntity.Add(se.ParentSelectionName, new List<SelectionEntity> { linkedse });
                                            }
                                            else
                                            {
                                                selectionNamesSelectionEntity[se.ParentSelectionName].Add(linkedse);
                                            }
                                        }
                                    }

                                    if (se.IsMigratedOrMerged == true)
                                    {
                                        if (!selectionNamesSelectionEntity.ContainsKey(se.ParentSelectionName))
                                        {
                                            selectionNamesSelectionEntity.Add(se.ParentSelectionName, new List<SelectionEntity> { se });
                                        }
                                        else
                                        {
                                            selectionNamesSelectionEntity[se.ParentSelectionName].Add(se);
                                        }
                                    }
                                    
                                }
                            }
                        }

                        List<string> parameters = new List<string>();
                        modelDocChild = (IModelDoc2)component.GetModelDoc2();
                        if (modelDocChild != null)
                        {
                            // The component file name with a lowercase extension must match the
                            // addresses in the list. The last address is cut off before storing,
                            // and loading adds it back.
                            string componentFileName = modelDocChild.GetPathName().Substring(modelDocChild.GetPathName().LastIndexOf("\\") + 1);
                            componentFileName = componentFileName.Replace("SLDPRT", _partFileExt);
                            componentFileName = componentFileName.Replace("SLDASM", _assyFileExt);
                            foreach (string par in parameterNames)
                            {
                                if (par.Contains(componentFileName))
                                    parameters.Add(par.Substring(0, par.LastIndexOf("@")));
                            }
                            if (parameters.Count != 0 || selectionNamesSelectionEntity != null)
                            {
                                // The parameter subset is written for every instance of a
                                // component, since modelDocList only limits the selection
                                // gathering.
                                SaveParametersToStorage(modelDocChild, parameters, selectionNamesSelectionEntity);
                                // The component is marked modified so that its storage is written
                                // when it is saved.
                                modelDocChild.SetSaveFlag();
                            }
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Save parameter for partdoc or assemblydoc. For assemblydoc only using when save for component
        /// </summary>
        /// <param name="modelDoc"></param>
        /// <param name="parameterNameList"></param>
        /// <param name="selectionNamesSelectionEntity"></param>
        /// <returns></returns>
        private int SaveParametersToStorage(IModelDoc2 modelDoc, List<string> parameterNameList, 
                        Dictionary<string, List<SelectionEntity>> selectionNamesSelectionEntity)
        {
            // Writes the given names to modelDoc's own storage when parameter saving is on, then
            // in finally writes the passed selections together with those still in the loaded
            // selections list for that document.
            IModelDocExtension swExt= modelDoc.Extension; 
            try
            {
                if (Settings55.SettingsRW.SaveParameterListInSWFile == true)
                {
                    IStorage parameterStorage = null;
                    swExt = modelDoc.Extension;
                    // true creates the storage when missing; after a null result the store is
                    // released and requested once more.
                    parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                    if (parameterStorage == null)
                    {
                        swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
                        parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, true);
                    }

                    ComTypes.IStream parameterStream;
                    parameterStorage.CreateStream(_solidWorksDocStreamName,
                        (uint)(STGM.STGM_CREATE | STGM.STGM_WRITE | STGM.STGM_SHARE_EXCLUSIVE),
                        0, 0, out parameterStream);
                    string parameterString1 = string.Join(",", parameterNameList.ToArray());
                    var bytearray = System.Text.Encoding.UTF8.GetBytes(parameterString1);
                    IntPtr uptr = IntPtr.Zero;
                    parameterStream.Write(bytearray, bytearray.Length, uptr);
                    parameterStream.Commit((int)STGC.STGC_OVERWRITE);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                ///write selections, and also selections that are in transferlist but not in loadedselectionslist
                SaveSelectionsToStorageStore.SaveSelectionsToFile(modelDoc, _SwSelectionsHandler, selectionNamesSelectionEntity, this._SwSelectionsHandler.GetSelectionEntitiesFromLoadedSelectionEntities(modelDoc), true);

                if (swExt != null)
                    swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
            return 0;
        }

        /// <summary>
        /// Reads the active document's stored names without creating the storage; a missing storage
        /// or any failure gives an empty list.
        /// </summary>
        public List<string> GetParameterListFromStorageStore()
        {
            IStorage parameterStorage = null;
            IModelDocExtension swExt = null;
            var parameters = new List<string>();
            try
            {
                swExt = ((IModelDoc2)this.SwApp.ActiveDoc).Extension;
                // false opens an existing storage only, so nothing is created in a file that never
                // stored names.
                parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, false);

                if (parameterStorage == null)
                    return parameters;
                ComTypes.IStream parameterStream;
                // Opened for reading with exclusive sharing; an error here is caught and gives an
                // empty list.
                parameterStorage.OpenStream(_solidWorksDocStreamName, IntPtr.Zero, (uint)(STGM.STGM_READ | STGM.STGM_SHARE_EXCLUSIVE), 0, out parameterStream);
                ComTypes.STATSTG stats;
                parameterStream.Stat(out stats, 0);
                // The whole stream is read at its reported size.
                byte[] pParameters = new byte[stats.cbSize];
                parameterStream.Read(pParameters, pParameters.Length, IntPtr.Zero);

                // An empty stream gives an empty list; otherwise names are split at every comma,
                // so "A@x,B@y" yields two names.
                string parameterString = System.Text.Encoding.UTF8.GetString(pParameters);
                if (parameterString != "")
                {
                    parameters = new List<string>(parameterString.Split(new char[] { ',' }));
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }
            finally
            {
                if (parameterStorage != null)
                    swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
            return parameters;
        }

        /// <summary>
        /// Same as the parameterless overload for a given document;
        /// RetrieveParameterInfoListForCurrentDoc uses it for component documents that are not
        /// visible.
        /// </summary>
        public List<string> GetParameterListFromStorageStore(IModelDoc2 modelDoc)
        {
            IStorage parameterStorage = null;
            IModelDocExtension swExt = null;
            var parameters = new List<string>();
            try
            {
                swExt = modelDoc.Extension;
                parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, false);
                // A missing storage returns an empty list rather than an exception.
                if (parameterStorage == null)
                {
                    //It can happen that sometimes a parameter list is retrieved although no
                    //such list exists. We then get an exc. here when we try to open a non
                    //existing stream.
                    return parameters;
                }
                ComTypes.IStream parameterStream;                               
                // Read the same way as the active-document overload.
                parameterStorage.OpenStream(_solidWorksDocStreamName, IntPtr.Zero, (uint)(STGM.STGM_READ | STGM.STGM_SHARE_EXCLUSIVE), 0, out parameterStream);
                ComTypes.STATSTG stats;
                parameterStream.Stat(out stats, 0);
                byte[] pParameters = new byte[stats.cbSize];
                parameterStream.Read(pParameters, pParameters.Length, IntPtr.Zero);

                string parameterString = System.Text.Encoding.UTF8.GetString(pParameters);
                if (parameterString != "")
                {
                    parameters = new List<string>(parameterString.Split(new char[] { ',' }));
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }
            finally
            {
                if (parameterStorage!=null)
                    swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
            return parameters;
        }

        /// <summary>
        /// Load notification for the active document: its stored names become both the current and
        /// the loaded list for its path, and parameter saving is switched on when any were stored.
        /// Material status and selections are then loaded in the finally block, whether or not the
        /// parameter storage was found.
        /// </summary>
        public void LoadParameterListFromStorageStore(SelectionTransfer.LoadSelectionsFromCAD loadSelectionsFromCad, LoadMaterialStatusFromStorageStore loadMaterialStatus,
            Rennetor.ComAddIn.ZalviTia.SelectionTransfer.ComponentBodyHandler componentBodyHandler)
        {
            IStorage parameterStorage = null;
            IModelDocExtension swExt = null;
            try
            {
                swExt = ((IModelDoc2)SwApp.ActiveDoc).Extension;
                parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, false);
                if (parameterStorage == null)
                    return;
                ComTypes.IStream parameterStream;
                parameterStorage.OpenStream(_solidWorksDocStreamName, IntPtr.Zero, (uint)(STGM.STGM_READ | STGM.STGM_SHARE_EXCLUSIVE), 0, out parameterStream);
                ComTypes.STATSTG stats;
                parameterStream.Stat(out stats, 0);
                byte[] pParameters = new byte[stats.cbSize];
                parameterStream.Read(pParameters, pParameters.Length, IntPtr.Zero);

                string parameterString = System.Text.Encoding.UTF8.GetString(pParameters);
                if (parameterString != "")
                {
                    // Two separate lists are built from the same text, so the current and loaded
                    // lists start equal but are distinct instances.
                    var parameterNames = new List<string>(parameterString.Split(new char[] { ',' }));
                    // Keyed by the active document's full path, the key RetrieveParameterList uses
                    // elsewhere.
                    SaveParameterNameList(parameterNames, ((IModelDoc2)SwApp.ActiveDoc).GetPathName());
                    var parameterNamesLoaded = new List<string>(parameterString.Split(new char[] { ',' }));
                    SaveLoadedParameterNameList(parameterNamesLoaded, ((IModelDoc2)SwApp.ActiveDoc).GetPathName());
                    // A document with stored parameters switches parameter saving on.
                    if (parameterNames.Count != 0)
                        Settings55.SettingsRW.SaveParameterListInSWFile = true;
                }

                return;
            }
            catch (Exception)
            {
                return;
            }
            finally 
            {
                loadMaterialStatus.LoadMaterialStatus(SwApp.ActiveDoc as IModelDoc2);
                loadSelectionsFromCad.LoadSelectionsFromDocument(
                    SwApp.ActiveDoc as IModelDoc2, new object[] { }, SwApp.ActiveDoc as IModelDoc2, componentBodyHandler);
                // Material status and selections are loaded even when no parameter storage exists.
                swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }

        }

        public void LoadParameterListFromStorageStore(IModelDoc2 modelDoc, object[] components, 
            SelectionTransfer.LoadSelectionsFromCAD loadSelectionsFromCad, Rennetor.ComAddIn.ZalviTia.SelectionTransfer.ComponentBodyHandler componentBodyHandler)
        {
            IModelDocExtension swExt = null;
            try
            {
                swExt = modelDoc.Extension;
                List<string> loadPars = new List<string>();
                List<string> loadParsLoaded = new List<string>();
                IStorage parameterStorage = swExt.IGet3rdPartyStorageStore(_solidWorksDocStorageName, false);
                if (parameterStorage == null)
                    return;
                ComTypes.IStream parameterStream;
                parameterStorage.OpenStream(_solidWorksDocStreamName, IntPtr.Zero, (uint)(STGM.STGM_READ | STGM.STGM_SHARE_EXCLUSIVE), 0, out parameterStream);
                ComTypes.STATSTG stats;
                parameterStream.Stat(out stats, 0);
                byte[] pParameters = new byte[stats.cbSize];
                parameterStream.Read(pParameters, pParameters.Length, IntPtr.Zero);

                string parameterString1 = System.Text.Encoding.UTF8.GetString(pParameters);
                if (parameterString1 != "")
                {
                    var splitString = new List<string>(parameterString1.Split(new char[] { ',' }));
                    foreach (string split in splitString)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(split);
                        sb.Append("@");
                        // The component's file name, with a lowercase extension, is re-appended to
                        // each name read from its storage.
                        string testadd = modelDoc.GetPathName().Substring(modelDoc.GetPathName().LastIndexOf("\\") + 1);
                        testadd = testadd.Replace("SLDPRT", _partFileExt);
                        testadd = testadd.Replace("SLDASM", _assyFileExt);
                        sb.Append(testadd);
                        // Duplicates in the stored text are dropped.
                        if (!loadPars.Contains(sb.ToString()))
                        {
                            loadPars.Add(sb.ToString());
                        }
                        if (!loadParsLoaded.Contains(sb.ToString()))
                        {
                            loadParsLoaded.Add(sb.ToString());
                        }
                    }

                    // The active document's current list; names are compared with exact case.
                    List<string> parameters = RetrieveParameterList(((IModelDoc2)SwApp.ActiveDoc).GetPathName());
                    // The component's names become the active document's list if it has none.
                    // Otherwise only missing names are added.
                    if (parameters == null || parameters.Count == 0)
                    {
                        // A document with no current names takes the component's names as both
                        // current and loaded lists.
                        SaveParameterNameList(loadPars, ((IModelDoc2)SwApp.ActiveDoc).GetPathName());
                        SaveLoadedParameterNameList(loadParsLoaded, ((IModelDoc2)SwApp.ActiveDoc).GetPathName());
                    }
                    else
                    {
                        foreach (string loadPar in loadPars)
                        {
                            // Each missing name is added to both the current and the loaded list.
                            if (!parameters.Contains(loadPar))
                            {
                                AddToParameterList(((IModelDoc2)SwApp.ActiveDoc).GetPathName(), loadPar);
                                AddToLoadedParameterList(((IModelDoc2)SwApp.ActiveDoc).GetPathName(), loadPar);
                            }
                        }
                    }

                    // Any loaded component names switch parameter saving on, as for the top
                    // document.
                    if (loadPars.Count != 0)
                        Settings55.SettingsRW.SaveParameterListInSWFile = true;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                loadSelectionsFromCad.LoadSelectionsFromComponents(modelDoc, components,
                        SwApp.ActiveDoc as IModelDoc2, componentBodyHandler); //read geomrelselections
                swExt.IRelease3rdPartyStorageStore(_solidWorksDocStorageName);
            }
        }

        /// <summary>
        /// Only the destroy notification type does any work; others return 0 at once. Lists are
        /// keyed by the document that is active when the notification arrives.
        /// </summary>
        private int OnDocClose_DestroyNotify(int destroyType)
        {
            if (destroyType == (int)swDestroyNotifyType_e.swDestroyNotifyDestroy)
            {
                // When a document is destroyed, its lists are emptied: parameters, selections (active and
                // loaded) and the component documents loaded for it.
                SaveParameterNameListForActiveDoc(new List<string>());
                // The title keys the selection dictionaries, while the name list above is keyed by
                // path.
                string title = ((IModelDoc2)SwApp.ActiveDoc).GetTitle();
                _SwSelectionsHandler.DeleteSelectionsFromActiveTransferList(title);
                _SwSelectionsHandler.DeleteModelDocSelectionsFromLoadedSelectionsList(title);
                _SwSelectionsHandler.DeleteAssemblyNameFromLoadedModelDocList(title);
                // The close event handlers of that document are detached last.
                DetachCloseEvents((IModelDoc2)SwApp.ActiveDoc);
            }
            return 0;
        }
        /// <summary>
        /// Returns 0 and only records state.
        /// </summary>
        public int FileSaveAsNotify(string fileName)
        {
            // The old path and title are recorded before save-as; FileSavePostNotify uses them.
            _oldActiveDocPathFileName = ((IModelDoc)this.SwApp.ActiveDoc).GetPathName();
            // The title keys the selection transfer lists, which FileSavePostNotify moves from the
            // old to the new title.
            _OldActiveDocTitle = ((IModelDoc)this.SwApp.ActiveDoc).GetTitle();
            _SwSelectionsHandler.OldActiveDocumentName =
                    ((IModelDoc)this.SwApp.ActiveDoc).GetTitle();
            return 0;
        }

        /// <summary>
        /// After a save-as to a new path, moves the name list from the old path to the new one,
        /// takes a fresh loaded snapshot, and re-keys selections from the old title to the new one;
        /// a save-as to the same path moves nothing. After a plain save it only retakes the loaded
        /// snapshot. Exceptions are logged and swallowed, and the method returns 0 in every case.
        /// </summary>
        public int FileSavePostNotify(int saveType, string pathFileName)
        {
            try
            {
                // saveType 2 is handled as save-as and 1 as plain save.
                if (saveType == 2)
                {
                    //save as
                    if (pathFileName != _oldActiveDocPathFileName)
                    {
                        // The list is copied to the new path before the old path's lists are
                        // cleared.
                        CopyParameterList(_oldActiveDocPathFileName, pathFileName);
                        
                        // Both the current and loaded lists for the old path are cleared once
                        // their contents sit under the new path.
                        this.ClearParameterList(_oldActiveDocPathFileName);
                        ClearLoadedParameterList(_oldActiveDocPathFileName);              
                        // The loaded snapshot is a new list copied from the current one for the
                        // new path.
                        SaveLoadedParameterNameList(new List<string>(RetrieveParameterList(pathFileName)), pathFileName);
                        SwSelectionTransferHandler.NewActiveDocumentName =
                            ((IModelDoc)this.SwApp.ActiveDoc).GetTitle();

                        _SwSelectionsHandler.ChangeCachedSelectionDictionaryDocumentKey();

                        Dictionary<string, Dictionary<string, List<SelectionEntity>>> activeMapping = _SwSelectionsHandler.GetActiveTransferList;
                        // Only done when selections were held under the old title.
                        if ((activeMapping != null) && (activeMapping.ContainsKey(_OldActiveDocTitle)))
                        {
                            foreach (string componentName in activeMapping[_OldActiveDocTitle].Keys)
                            {
                                // Each component's selections are copied before the old title's
                                // entries are deleted below.
                                List<SelectionEntity> selections = new List<SelectionEntity>(activeMapping[_OldActiveDocTitle][componentName]);
                                Dictionary<string, List<SelectionEntity>> newSaveList = new Dictionary<string, List<SelectionEntity>>();
                                // For a part, selections are keyed by the new title; in an
                                // assembly they stay keyed by component name.
                                if (((IModelDoc)this.SwApp.ActiveDoc).GetType() == (int)swDocumentTypes_e.swDocPART)
                                {
                                    newSaveList.Add(((IModelDoc)this.SwApp.ActiveDoc).GetTitle(), selections);
                                }
                                else
                                {
                                    newSaveList.Add(componentName, selections);
                                }
                                
                                // Each component's selections go into both the loaded and the
                                // active transfer lists under the new title.
                                _SwSelectionsHandler.AddIModelDocSelectionsToLoadedSelectionsList(((IModelDoc)this.SwApp.ActiveDoc).GetTitle(), newSaveList, true);
                                _SwSelectionsHandler.AddIModelDocSelectionsToTransferList(((IModelDoc)this.SwApp.ActiveDoc).GetTitle(), newSaveList, true);
                            }
                            _SwSelectionsHandler.DeleteModelDocSelectionsFromLoadedSelectionsList(_OldActiveDocTitle);
                            _SwSelectionsHandler.DeleteSelectionsFromActiveTransferList(_OldActiveDocTitle);
                        }

                        if (IstorageSaveProblem == true)
                        {
                            // The flag is reset before saving again, so the nested save does not
                            // repeat this step.
                            IstorageSaveProblem = false;
                            //store again to storage store, because now we have new path
                            ((IModelDoc)this.SwApp.ActiveDoc).Save2(true);
                        }
                    }
                }
                else if (saveType == 1)
                {
                    //save
                    ClearLoadedParameterList(_oldActiveDocPathFileName);
                    // The loaded snapshot for the saved path is rebuilt as a copy of its current
                    // list.
                    SaveLoadedParameterNameList(new List<string>(RetrieveParameterList(pathFileName)), pathFileName);
                }
            }
            catch (Exception exc)
            {
                // Logged at debugging level; the flag below is still reset.
                DebugMsgOutputer.writeExceptionToFile2(exc, LogLevel.DEBUGGING);
            }
            // Reset on every path through the method, including after an exception.
            IstorageSaveProblem = false;
            return 0;
        }

        public bool GetParameterGUIShown
        {
            get { return ParametersPropertyManagerPageHandler.PMPageIsOpen(); }
        }

        /// <summary>
        /// Divisor for spline handle values, derived by UnitResolver from the document's linear
        /// unit setting. RetrieveParameterInfo and ExtractParameterInfo(SketchSegment) both use it,
        /// so written and read values agree.
        /// </summary>
        public double GetSolidWorksDocScale(IModelDoc2 solidWorksDoc)
        {
            UnitResolver unitResolver = new UnitResolver();
            // The scale factor comes from the document's linear unit setting.
            int solidWorksDocScale = solidWorksDoc.GetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swUnitsLinear);
            return unitResolver.GetScaleFactor(solidWorksDocScale);
        }

        /// <summary>
        /// Non-generic wrapper around one shared ParameterNameComparer, for APIs that take an
        /// IComparer.
        /// </summary>
        public class ParameterNameObjectComparer : IComparer
        {
            private static ParameterNameComparer parameterNameComparer = new ParameterNameComparer();
            public int Compare(object obj1, object obj2)
            {
                // Anything that is not a string compares as equal.
                if (!(obj1 is string))
                    return 0;
                if (!(obj2 is string))
                    return 0;
                return parameterNameComparer.Compare((string)obj1, (string)obj2);
            }
        }

        public class ParameterNameComparer : IComparer<string>
        {
            private static CaseInsensitiveComparer _caseInsensitiveComparer = new CaseInsensitiveComparer();
            /// <summary>
            /// Counts occurrences of a character; used to compare how many '@' addresses two names
            /// have.
            /// </summary>
            private static int CountChar(char charToMatch, string str)
            {
                int sum = 0;
                string strr = str;
                for (int i = 0; i < strr.Length; i++)
                {
                    if (strr[i] == charToMatch)
                        sum++;
                }
                return sum;
            }

            public int Compare(string fullParamName1, string fullParamName2)
            {
                int numberOfAts1 = ParameterNameComparer.CountChar('@', fullParamName1);
                int numberOfAts2 = ParameterNameComparer.CountChar('@', fullParamName2);

                if (numberOfAts1 != numberOfAts2)
                {
                    if (numberOfAts1 < numberOfAts2)
                        return -1;
                    else
                        return 1;
                }

                int lastAdd1 = fullParamName1.LastIndexOf("@");
                int lastAdd2 = fullParamName2.LastIndexOf("@");
                if (lastAdd1 != -1 && lastAdd2 != -1)
                {
                    string param1 = fullParamName1.Substring(lastAdd1 + 1);
                    string param2 = fullParamName2.Substring(lastAdd2 + 1);
                    if (param1 == param2)
                    {
                        string father1 = fullParamName1.Substring(0, lastAdd1);
                        string father2 = fullParamName2.Substring(0, lastAdd2);
                        // Each step removes one address from both names, so the '@' counts stay
                        // equal and the recursion ends when none are left.
                        return Compare(father1, father2);
                    }
                    else
                    {
                        return _caseInsensitiveComparer.Compare(param1, param2);
                    }
                }
                return _caseInsensitiveComparer.Compare(fullParamName1, fullParamName2);
            }
        }

        public class ParameterInfoComparer : IComparer<ParameterData>
        {
            private static ParameterNameComparer _parameterNameComparer = new ParameterNameComparer();
            /// <summary>
            /// Orders ParameterData by Name with the same rules as ParameterNameComparer;
            /// GenerateParameterInfoListFromSWSelections uses it when asked to sort.
            /// </summary>
            public int Compare(ParameterData parameterInfo1, ParameterData parameterInfo2)
            {
                return _parameterNameComparer.Compare(parameterInfo1.Name, parameterInfo2.Name);
            }
        }
    }
}
