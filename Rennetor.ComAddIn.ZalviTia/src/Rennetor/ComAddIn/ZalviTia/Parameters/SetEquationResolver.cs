using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.LiveLink.Core;

namespace Rennetor.ComAddIn.ZalviTia.Parameters
{
    /// <summary>
    /// This class is used to update the parameters in the SOLIDWORKS CAD model
    /// </summary>
    public class SetEquationResolver
    {
        #region Constants

        /// <summary>
        /// String used to match equation names
        /// </summary>
        private const string nameMatchString = @"\""{0}\"" *=";
        /// <summary>
        /// String used to match values
        /// </summary>
        private const string valueMatchString = @"(?<=\"" *= *).+\Z";

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the set equation data used to store the parameters to be set
        /// </summary>
        /// <value>The set equation data</value>
        private SetEquationData _SetEquationData { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="solidWorksDocument">The current SOLIDWORKS document.</param>
        /// <param name="swParameterHandler">The SOLIDWORKS parameter handler object which was used to create the object that created the XML file. </param>
        /// <param name="numberFormat">The number format information.</param>
        /// <param name="equationNames">The equation names.</param>
        /// <param name="equationValues">The equation values.</param>
        /// <param name="SwApp">The SolidWorks application </param>
        public SetEquationResolver(IModelDoc2 solidWorksDocument, SwParameterHandler swParameterHandler,
            System.Globalization.NumberFormatInfo numberFormat,
            string[] equationNames, string[] equationValues, ISldWorks SwApp)
        {
            // All input arrays and the document are kept in one SetEquationData object; every
            // later step reads from and writes into it.
            _SetEquationData = new SetEquationData(solidWorksDocument, swParameterHandler, numberFormat, equationNames, equationValues, SwApp);
        }
        #endregion
        #region Public methods


        /// <summary>
        /// Processes the equations from RENNETOR which were passed into 
        /// the constructors.  If the equation belongs to a SOLIDWORKS parameter,
        /// prepares to set the parameter in the CAD model.
        /// </summary>
        /// <param name="lastWarning">The last warning associated with the equations from RENNETOR.</param>
        /// <param name="lastError">The last error associated with the equations from RENNETOR.</param>
        /// <param name="lastErrorDetails">The last error details associated with the equations from RENNETOR.</param>
        /// <param name="isEquationsAndParametersSuccessfullyAddedToCAD">if set to <c>true</c> [is equations and parameters successfully added to CAD].</param>
        /// <returns>If error has occurred</returns>
        public bool ProcessEquationsFromRENNETOR(ref string lastWarning, ref string lastError, ref string lastErrorDetails, out bool isEquationsAndParametersSuccessfullyAddedToCAD)
        {
            isEquationsAndParametersSuccessfullyAddedToCAD = true;
            //This is the only place we use these lists, no need to have them in the class.
            List<string> drivenDimensionList = new List<string>();
            List<string> duplicateNamesList = new List<string>();

            StringBuilder stringBuilder = new StringBuilder();
            // Captured before any matching, because RetrieveEquationsOnTopLevel removes matched
            // entries from _RENNETOREquations and the count would otherwise shrink.
            int originalNumberOfParams = _SetEquationData._RENNETOREquations.Count;
            bool missingParameters = false;
            bool foundUnmatched = false;

            //Get Parameters on top level
            RetrieveEquationsOnTopLevel();
            // Order matters: equations are matched first and taken out of the list, so dimensions
            // and sketch points are only searched among names no equation claimed.
            RetrieveDimensionsOnTopLevel(out drivenDimensionList);
            RetrieveSketchParametersOnTopLevel(out duplicateNamesList);

            //Generate warning string for driven parameters
            AddDrivenDimensionsOrDuplicateNamesToWarningString(drivenDimensionList, ErrorAndWarningMessages.DrivenParameters, ref stringBuilder);

            //Generate warning string for parameters with same name
            if ((_SetEquationData._ParametersToSet.Keys.Count + _SetEquationData._EquationsToSetInCAD.Keys.Count) != originalNumberOfParams)
            {
                AddDrivenDimensionsOrDuplicateNamesToWarningString(_SetEquationData._DuplicateNames, ErrorAndWarningMessages.DuplicateParameters, ref stringBuilder);
            }

            //Attempt to Match Unprocessed Equations to Equations in Sub-components, add Warning if Failed
            stringBuilder.Append(RetrieveMatchedEquations(out missingParameters, out foundUnmatched));

            // Each warning section ends with '\0'. When parameters are missing, a second '\0' is
            // appended after the whole text.
            if (missingParameters)
            {
                lastWarning = stringBuilder.ToString() + "\0\0";
            }
            else
            {
                lastWarning = stringBuilder.ToString() + "\0";
            }
            // An empty warning text always becomes "\0\0", overriding the two branches above.
            if (stringBuilder.ToString() == "")
            {
                lastWarning = "\0\0";
            }
            // If any parameter is left unmatched, nothing is written to the model and true is
            // returned, which callers read as the error result.
            if (foundUnmatched)
            {
                return true;
            }
            else
            {
                int retVal = SetEquationsAndDimensionsInCADModel();
                if (retVal != 0)
                {
                    StringBuilder reasonBuilder = new StringBuilder();
                    // Only the first failing dimension code reaches this point. Equations and
                    // sketch points are still attempted before it is reported.
                    lastError = ErrorAndWarningMessages.InternalError;
                    reasonBuilder.Append("Updating parameters failed because of");
                    reasonBuilder.Append(Environment.NewLine);
                    // If the code is not a member of swSetValueReturnStatus_e, Enum.GetName
                    // returns null, and the appended reason line stays empty.
                    reasonBuilder.Append(Enum.GetName(typeof(swSetValueReturnStatus_e), retVal));
                    lastErrorDetails = reasonBuilder.ToString() + "\0\0";
                    isEquationsAndParametersSuccessfullyAddedToCAD = false;
                }
                return false;
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Set all the equations and dimensions in the CAD model
        /// </summary>
        /// <returns>0 if all was set successfully, else returns a swSetValueReturnStatus_e code corresponding to the error</returns>
        private int SetEquationsAndDimensionsInCADModel()
        {
            // Top-level equations are set first, then equations in subcomponents, then dimensions,
            // then spline points. Only the dimension step's status is returned.
            SetMatchedEquations();
            SetMatchedEquationsInComponent();
            int retVal = SetMatchedDimensions();
            SetMatchedOtherParams();
            return retVal;
        }
        /// <summary>
        /// This function retrieves all of the equations at the top(parent) level
        /// These equations are then paired with the appropriate equations that were
        /// sent in from RENNETOR.  These pairs are inserted into a dictionary to be 
        /// added later using the equation manager.
        /// </summary>
        private void RetrieveEquationsOnTopLevel()
        {
            UnitResolver unitResolver = new UnitResolver();
            IEquationMgr equationMgr = _SetEquationData._SOLIDWORKSDocument.GetEquationMgr();
            // Only the first incoming parameter whose quoted name matches this equation is paired
            // with it.
            for (int i = 0; i < equationMgr.GetCount(); i++)
            {
                string eq = equationMgr.get_Equation(i);
                foreach (ParameterData param in _SetEquationData._RENNETOREquations)
                {
                    // The pattern requires the name in double quotes followed by optional spaces
                    // and "=", compared without case. For example, "d1" matches the equation
                    // "\"D1\" = 10".
                    if (Regex.IsMatch(eq, "\\\"" + param.Name + "\\\" *=", RegexOptions.IgnoreCase))
                    {
                        // The lookbehind keeps everything up to and including `" =`, and the rest
                        // of the line is replaced by the new value. For example, "\"D1\" = 10mm
                        // 'note" with value 12 becomes "\"D1\" = 12". Any trailing comment is lost
                        // here and is re-appended in SetMatchedEquations.
                        string val = Regex.Replace(eq, valueMatchString, param.Value);
                        string localEquation = "";
                        // The unit is read only from the part of the equation before a comment
                        // quote, so text in the comment cannot affect it.
                        if (eq.Contains("'"))
                        {
                            localEquation = eq.Substring(0, eq.IndexOf("'"));
                        }
                        else
                        {
                            localEquation = eq;
                        }
                        // Add throws if the same rewritten equation text already exists as a key.
                        _SetEquationData._EquationUnitDictionary.Add(val, unitResolver.GetUnit(localEquation));
                        _SetEquationData._EquationsToSetInCAD.Add(val, i);
                        // The loop must break right after Remove, because continuing to enumerate
                        // a list that has been modified throws.
                        _SetEquationData._RENNETOREquations.Remove(param);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// This function retrieves all of the parameters on the top (parent) level at the 
        /// sketch level (down to the sketch feature level).  It does this simply by
        /// going through all the parameters, and trying to see if the parameter name
        /// exist when navigating to a sketch point.  If so, it finds the appropriate 
        /// sketch parameter to edit and puts it in a dictionary, to be set later.
        /// </summary>
        /// <param name="sketchParameterList">The list of parameter strings </param>
        private void RetrieveSketchParametersOnTopLevel(out List<string> sketchParameterList)
        {
            sketchParameterList = new List<string>();
            UnitResolver unitResolver = new UnitResolver();
            String componentUnit = "";
            String componentDimestion = "";
            IComponent2 rootComponent = null;
            //If we have parameters that have not been matched yet
            if (_SetEquationData._RENNETOREquations.Count > 0)
            {
                // Entries already matched as dimensions are skipped.
                foreach (ParameterData param in _SetEquationData._RENNETOREquations)
                {
                    if (!param.Matched)
                    {
                        bool found = false;     // Flag to check if a spline ITEM has been added in this loop
                        
                        string name = param.Name;
                        // @ is added by RENNETOR and defines data of a sub level in "nested" assemblies     
                        string[] paramsplit = name.Split('@');
                        string feature = string.Empty;
                        string subFeature = string.Empty;
                        string sketch = string.Empty;
                        // The last part of the parameter only indicates sketch coordinates
                        if (paramsplit.Length > 2)
                        {
                            if (paramsplit.Length > 1)
                            {
                                feature = paramsplit[1];
                            }
                            if (paramsplit.Length > 2)
                            {
                                subFeature = paramsplit[2];
                            }
                            if (paramsplit.Length > 3)
                            {
                                sketch = paramsplit[3];
                            }

                            ParameterData localParam = new ParameterData();

                            // Only in an assembly is the owning component looked up. In a part,
                            // rootComponent stays null and the active document's features are
                            // searched.
                            if (_SetEquationData._SwApp.ActiveDoc as IModelDoc2 is AssemblyDoc)
                            {
                                // The last part of the parameter only indicates sketch coordinates and is thereby never a subcomponent
                                _SetEquationData._SOLIDWORKSParameterHandler.GetComponentUnitFromParameter(name, out rootComponent, out componentUnit, out componentDimestion);
                            }
                            // Find the highest level component
                            object[] featureArr;

                            if (rootComponent != null)
                            {
                                featureArr = (rootComponent.GetModelDoc2() as IModelDoc2).FeatureManager.GetFeatures(false);
                            }
                            else
                            {
                                featureArr = (_SetEquationData._SwApp.ActiveDoc as ModelDoc2).FeatureManager.GetFeatures(false);
                            }
                            // Loop through all the components
                            for (int j = 0; j < featureArr.Length; j++)
                            {
                                Feature modelFeature = featureArr[j] as Feature;
                                // Check if the feature name is the same that was in the level name of the 
                                // dimension in the assembly/part
                                if (modelFeature.Name == sketch)
                                {
                                    // Traverse through the features until the correct feature is found.
                                    Feature subModelFeature = modelFeature.GetFirstSubFeature();
                                    while (subModelFeature != null)
                                    {
                                        // If we find a model feature which matches the name of 
                                        // the part in the path on the dimension, then we need to go inside
                                        // that component.
                                        if (subModelFeature.Name == subFeature)
                                        {
                                            // Get the specific sketch segments in the feature
                                            object[] sketchSegments = (subModelFeature.GetSpecificFeature2() as Sketch).GetSketchSegments();
                                            // Traverse through the sketch segments
                                            foreach (object skSegment in sketchSegments)
                                            {
                                                SketchSegment localSketchSegment = skSegment as SketchSegment;
                                                if (localSketchSegment.GetName() == feature)
                                                {
                                                    ISketchSpline localSpline = skSegment as ISketchSpline;
                                                    // Segments with the right name that are not splines
                                                    // are skipped.
                                                    if (localSpline == null)
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        if ((localSketchSegment as ISketchSegment).GetType() ==
                                                            (int)swSketchSegments_e.swSketchSPLINE ||
                                                            (localSketchSegment as ISketchSegment).GetType() ==
                                                            (int)swSketchSegments_e.swSketchLINE)
                                                        {
                                                            // Go through the spline points
                                                            foreach (object skhandle in localSpline.GetSplineHandles())
                                                            {
                                                                SplineHandle sketchHandle = skhandle as SplineHandle;
                                                                // The point part is split on '_'. The text before it
                                                                // loses its first character and is parsed as the
                                                                // spline point number, so "P3_X" gives point 3 and
                                                                // coordinate "X". int.Parse throws if that remainder
                                                                // is not a number.
                                                                string[] splitString = paramsplit[0].Split('_');

                                                                if (sketchHandle.SplinePointNumber == int.Parse(splitString[0].Remove(0, 1)))
                                                                {
                                                                    // Each recognised coordinate is stored under the
                                                                    // full parameter name. A later value for the same
                                                                    // name overwrites the earlier one. Unrecognised
                                                                    // coordinate names leave the parameter unmatched.
                                                                    switch (splitString[1])
                                                                    {
                                                                        case "X":
                                                                            sketchParameterList.Add(param.Name);
                                                                            found = true;
                                                                            param.SetParameterMatched(true);
                                                                            if (!_SetEquationData._SketchParametersToSet.ContainsKey(name))
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet.Add(name, param.Value);
                                                                            }
                                                                            else
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet[name] = param.Value;
                                                                            }
                                                                            break;
                                                                        case "Y":
                                                                            sketchParameterList.Add(param.Name);
                                                                            found = true;
                                                                            param.SetParameterMatched(true);
                                                                            if (!_SetEquationData._SketchParametersToSet.ContainsKey(name))
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet.Add(name, param.Value);
                                                                            }
                                                                            else
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet[name] = param.Value;
                                                                            }
                                                                            break;
                                                                        case "Z":
                                                                            sketchParameterList.Add(param.Name);
                                                                            found = true;
                                                                            param.SetParameterMatched(true);
                                                                            if (!_SetEquationData._SketchParametersToSet.ContainsKey(name))
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet.Add(name, param.Value);
                                                                            }
                                                                            else
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet[name] = param.Value;
                                                                            }
                                                                            break;
                                                                        case "Tangent Magnitude direction 1":
                                                                            sketchParameterList.Add(param.Name);
                                                                            found = true;
                                                                            param.SetParameterMatched(true);
                                                                            if (!_SetEquationData._SketchParametersToSet.ContainsKey(name))
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet.Add(name, param.Value);
                                                                            }
                                                                            else
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet[name] = param.Value;
                                                                            }
                                                                            break;
                                                                        case "Tangent Magnitude direction 2":
                                                                            sketchParameterList.Add(param.Name);
                                                                            found = true;
                                                                            param.SetParameterMatched(true);
                                                                            if (!_SetEquationData._SketchParametersToSet.ContainsKey(name))
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet.Add(name, param.Value);
                                                                            }
                                                                            else
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet[name] = param.Value;
                                                                            }
                                                                            break;
                                                                        case "Radial Direction":
                                                                            sketchParameterList.Add(param.Name);
                                                                            found = true;
                                                                            param.SetParameterMatched(true);
                                                                            if (!_SetEquationData._SketchParametersToSet.ContainsKey(name))
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet.Add(name, param.Value);
                                                                            }
                                                                            else
                                                                            {
                                                                                _SetEquationData._SketchParametersToSet[name] = param.Value;
                                                                            }
                                                                            break;
                                                                        default:
                                                                            break;
                                                                    }
                                                                }
                                                                // Once a value is stored, the handle, segment and
                                                                // feature loops are all left, so each parameter is
                                                                // matched at most once.
                                                                if (found) break;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (found) break;
                                            }
                                        }
                                        //get the next sub feature in the main feature
                                        subModelFeature = subModelFeature.GetNextSubFeature();
                                    }
                                }
                                // No need to continue
                                if (found) break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This function retrieves all of the driving dimensions on the top(parent) level
        /// These dimensions are then paired with the appropriate dimensions that were
        /// sent in from RENNETOR.  These pairs are inserted into a dictionary to be 
        /// added later using the api SetUserValueIn2 method.
        /// </summary>
        /// <param name="drivenDimensionList">The list of RENNETOR equation names that exist in the CAD
        ///   model, but they cant be set because they are driven.</param>
        private void RetrieveDimensionsOnTopLevel(out List<string> drivenDimensionList)
        {
            drivenDimensionList = new List<string>();
            if (_SetEquationData._RENNETOREquations.Count > 0)
            {
                foreach (ParameterData param in _SetEquationData._RENNETOREquations)
                {
                    //Only equations with multiple parts contain at sign.
                    if (param.Name.Contains("@"))
                    {
                        // The full name is looked up directly on the document. A result that is
                        // not a dimension counts as no match.
                        IDimension dimension = _SetEquationData._SOLIDWORKSDocument.Parameter(param.Name) as IDimension;
                        // Driven dimensions cannot take a value, so they are only collected for
                        // the warning. Each name appears there at most once.
                        if (dimension != null && dimension.DrivenState != (int)swDimensionDrivenState_e.swDimensionDriven)
                        {
                            //we dont overwrite because it will always be the same results for each equation.
                            if (!_SetEquationData._ParametersToSet.ContainsKey(dimension))
                            {
                                // The dictionary is keyed by the dimension object, so only the
                                // first value for a dimension is kept. A later parameter resolving
                                // to the same dimension is neither stored nor marked as matched.
                                _SetEquationData._ParametersToSet.Add(dimension, param.Value);
                                param.SetParameterMatched(true);
                            }
                        }
                        else if (dimension != null && !drivenDimensionList.Contains(param.Name))
                        {
                            drivenDimensionList.Add(param.Name);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Function to add driven parameter names, or parameters with same names,
        /// to the warning string.  It first finds all the parameters with the 
        /// same name which will be returned (sometimes up to 20 of them in skeleton models).
        /// </summary>
        /// <param name="parmeterList">The list of parameter strings (with duplicates)</param>
        /// <param name="warningString">The error message we will be using.</param>
        /// <param name="stringBuilder">The string builder to add the error message to</param>
        private void AddDrivenDimensionsOrDuplicateNamesToWarningString(List<string> parmeterList, string warningString, ref StringBuilder stringBuilder)
        {
            // An empty list leaves the warning text unchanged, without even a terminator.
            if (parmeterList.Count != 0)
            {
                List<ParameterData> removalList = new List<ParameterData>();
                // The first name is formatted into the message template, and later names are
                // appended comma-separated. For example, names A, B and C give template(A) + ", B,
                // C" + '\0'.
                stringBuilder.Append(string.Format(warningString, parmeterList[0]));

                //Check if equation has already been removed because it has a match
                foreach (ParameterData param in _SetEquationData._RENNETOREquations)
                {
                    // Every incoming entry with a listed name is collected, not just one, so all
                    // copies of a duplicated name are removed together.
                    if (param.Name == parmeterList[0] && !removalList.Contains(param))
                    {
                        removalList.Add(param);
                    }
                }

                if (parmeterList.Count > 1)
                {
                    for (int i = 1; i < parmeterList.Count; i++)
                    {
                        stringBuilder.Append(string.Format(", {0}", parmeterList[i]));
                        //This checks for duplicates existing in _SetEquationData._RENNETOREquations, since we dont know wether
                        //the duplicates belong to a subsystem with siblings
                        foreach (ParameterData param in _SetEquationData._RENNETOREquations)
                        {
                            if (param.Name == parmeterList[i] && !removalList.Contains(param))
                            {
                                removalList.Add(param);
                            }
                        }
                    }
                }
                // Terminates this warning section.
                stringBuilder.Append('\0');

                //remove the parameters from _SetEquationData._RENNETOREquations, otherwise we will attempted to match 
                //one parameter with the same name multiple times in the different systems.
                _SetEquationData.RemoveParametersFromRENNETOREquations(removalList);
            }
        }

        /// <summary>
        /// Function to retrieve equations which have matched in their respective
        /// subsystems.  Generates a warning message if no equations match.
        /// </summary>
        /// <param name="missingParameters">set to true if not all unmatched parameters could be found</param>
        /// <param name="foundUnmatched">set to true if found already unmatched parameters</param>
        /// <returns>the warning string</returns>
        private StringBuilder RetrieveMatchedEquations(out bool missingParameters, out bool foundUnmatched)
        {
            foundUnmatched = false;
            missingParameters = false;
            bool matched = false;
            object[] components = null;
            StringBuilder stringBuilder = new StringBuilder();
            // Only assemblies have components. For a part, components stays null and every
            // unmatched parameter is reported as missing.
            if (_SetEquationData._SOLIDWORKSDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                //Find all the components in the higher level assembly
                components = ((IAssemblyDoc)_SetEquationData._SOLIDWORKSDocument).GetComponents(false);
            }

            //Once everything we can that is in the top-level is set, we need to 
            //match parameters to parameters in subcomponents.
            foreach (ParameterData param in _SetEquationData._RENNETOREquations)
            {
                // matched is not reset per parameter. It only changes when the document is an
                // assembly, where it is reassigned for each parameter.
                if (!param.Matched)
                {
                    if (_SetEquationData._SOLIDWORKSDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY && components != null)
                    {
                        matched = MatchEquationInComponent(param, components);
                    }
                    if (!matched)
                    {
                        // The first missing name uses the message template, and later ones are
                        // appended with ", ". No terminator is added here.
                        if (!foundUnmatched)
                        {
                            //First unmatched parameter
                            stringBuilder.Append(string.Format(ErrorAndWarningMessages.ParametersNotFound(1), param.Name));
                            foundUnmatched = true;
                            missingParameters = true;
                        }
                        else
                        {
                            //formats nicely if there is more than one missing parameter, i.e. many warnings due to imported geometry
                            stringBuilder.Append(string.Format(", {0}", param.Name));
                        }
                    }
                }
            }
            return stringBuilder;
        }

        /// <summary>
        /// Function to attempt to match a RENNETOR parameter to a parameter or
        /// dimension in a subcomponent.
        /// </summary>
        /// <param name="parameterWrapper">A wrapper object containing the name and value of the RENNETOR parameter in question</param>
        /// <param name="components">The list of all subcomponent in the current SOLIDWORKS model</param>
        /// <returns>true if a match was found</returns>
        private bool MatchEquationInComponent(ParameterData parameterWrapper, object[] components)
        {
            IModelDoc2 currentSWDoc;
            IEquationMgr equationMgr;
            string componentName,	//Name of the sub component
                fileType;			    //File extension of sub component

            // The last address in the name gives the component name and file extension to search
            // for.
            SwParameterHandler.GetLastAddressOfParameter(parameterWrapper.Name, out componentName, out fileType);

            // A name that does not contain "@" plus the component name cannot belong to that
            // component.
            if (parameterWrapper.Name.LastIndexOf("@" + componentName) == -1)
            {
                return false;
            }

            // For every componentname, check if the file path contains the subcomponent name.
            // Continue to check this until a component with the specified name has been found.
            foreach (IComponent2 component in components)
            {
                currentSWDoc = component.GetModelDoc2() as IModelDoc2;
                // Components are matched by their file path containing "name.ext", compared
                // without case. The first component with a matching equation wins.
                if (currentSWDoc != null &&
                    currentSWDoc.GetPathName().IndexOf(string.Format("{0}.{1}", componentName, fileType), StringComparison.OrdinalIgnoreCase) > 0)
                {
                    // Get the equation manager
                    equationMgr = currentSWDoc.GetEquationMgr() as IEquationMgr;
                    //Traverse the equations to find a matching equation
                    for (int index = 0; index < equationMgr.GetCount(); index++)
                    {
                        string eq = equationMgr.get_Equation(index);
                        // The search uses the name part before the last "@component", so
                        // "D1@Part1" looks for the equation named "D1" inside the Part1 document.
                        if (Regex.IsMatch(eq, string.Format(nameMatchString, parameterWrapper.Name.Substring(0, parameterWrapper.Name.LastIndexOf("@" + componentName))), RegexOptions.IgnoreCase))
                        {
                            // The stored text is the equation with its value replaced, as in
                            // RetrieveEquationsOnTopLevel. Its comment is dropped and is restored
                            // when the equation is set.
                            _SetEquationData.AddEquationAndEquationManager(Regex.Replace(eq, valueMatchString, parameterWrapper.Value), index, equationMgr, component);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This function takes all the equations in the EquationToSetInCAD Dictionary and 
        /// edits the equation (the value) using the equation manager.
        /// </summary>
        private void SetMatchedEquations()
        {
            try
            {
                ModelDoc2 original = _SetEquationData._SwApp.ActiveDoc as ModelDoc2;
                // The flag suppresses the document-change handling that the document switches
                // below would otherwise trigger. The finally block always clears it, even on
                // exceptions.
                BidirectionalHandler.SkipOWDocumentChangeHandling = true;
                // The target document must be active while its equations are edited.
                _SetEquationData._SwApp.ActivateDoc(_SetEquationData._SOLIDWORKSDocument.GetTitle());
                
                // Get the equations at the top level
                IEquationMgr equationMgr = _SetEquationData._SOLIDWORKSDocument.GetEquationMgr();
                foreach (KeyValuePair<string, int> pair in _SetEquationData._EquationsToSetInCAD)
                {
                    //Check if the equation has any comments after, and add it
                    Match comment = Regex.Match(equationMgr.get_Equation(pair.Value), @"('.*)");
                    string comments = comment.Success ? comment.Groups[1].Value : "";

                    //Exponents need to be rewritten on this format before being sent into solidworks
                    string keyName = pair.Key;
                    // Exponent notation is rewritten as a power of ten. For example, "\"D1\"=
                    // 1.5e-3" becomes "\"D1\"= 1.5*10^-3". Only the first e or E after the equals
                    // sign splits the value.
                    comment = Regex.Match(keyName, @"([^=]+=[^eE]+)[eE](.*)");
                    if (comment.Success)
                    {
                        keyName = comment.Groups[1].Value + "*10^" + comment.Groups[2].Value;
                    }

                    // Only top-level equations have a recorded unit. Any other key is written
                    // without a unit suffix.
                    if (_SetEquationData._EquationUnitDictionary.ContainsKey(pair.Key))
                    {
                        //at this point the value has already been converted to whatever the unit system is, so we use the defined unit
                        //to ensure that the parameter is the correct value
                        equationMgr.set_Equation(pair.Value, (keyName + _SetEquationData._EquationUnitDictionary[pair.Key] + comments));
                    }
                    else
                    {
                        equationMgr.set_Equation(pair.Value, (keyName + comments));
                    }
                }
                // Restores the document that was active before the edit.
                _SetEquationData._SwApp.ActivateDoc(original.GetTitle());
            }
            finally
            {
                BidirectionalHandler.SkipOWDocumentChangeHandling = false;
            }
        }


        /// <summary>
        /// Sets equations matched inside subcomponents. In an assembly, each one is written while
        /// the owning part is opened for in-context editing.
        /// </summary>
        private void SetMatchedEquationsInComponent()
        {
            UnitResolver unitResolver = new UnitResolver();
            // Go through the equations in the sub components that also matched
            // parameters in rennetor
            foreach (KeyValuePair<string, int> pair in _SetEquationData._EquationsMatchedInComponent)
            {
                // Get the appropriate equation manager for the subcomponent
                IEquationMgr equationMgr = _SetEquationData._EquationMgrList[pair.Key];
                // Get the unit of the set parameter.
                Match comment = Regex.Match(equationMgr.get_Equation(pair.Value), @"('.*)");
                string comments = comment.Success ? comment.Groups[1].Value : "";
                // The unit is read from the full current equation, including any comment.
                string unitString = unitResolver.GetUnit(equationMgr.get_Equation(pair.Value));
                // Check to see if the equation already has the appropriate value (For example
                // the same value might already have been set in a submodel level)
                if (equationMgr.get_Equation(pair.Value) != (pair.Key + comments))
                {
                    if (_SetEquationData._SOLIDWORKSDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                    {
                        // The owning component is selected and then edited, so the equation is
                        // changed in that part. EditAssembly below returns to the assembly.
                        _SetEquationData._EquationComponentList[pair.Key].Select2(false, 0);
                        int temp = 0;
                        ((AssemblyDoc)_SetEquationData._SOLIDWORKSDocument).EditPart2(true, true, ref temp);
                    }

                    // The original unit and comment are appended again after the new value.
                    equationMgr.set_Equation(pair.Value, (pair.Key + unitString + comments));
                    if (_SetEquationData._SOLIDWORKSDocument.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                    {
                        ((AssemblyDoc)_SetEquationData._SOLIDWORKSDocument).EditAssembly();
                    }

                }
            }
        }
        /// <summary>
        /// This function sets all of the dimensions that the driver dimension from RENNETOR
        /// has matched in the CAD model.  If this setting is not successful, it will
        /// return the error code in the form of a long (part of the swSetValueReturnStatus_e
        /// enumeration).
        /// </summary>
        /// <returns>
        ///    0: If successful, else the swSetValueReturnStatus_e code
        /// </returns>
        private int SetMatchedDimensions()
        {
            int retVal = 0;
            // Retrieve all matched dimensions and set them in the containing component (sub part or
            //sub component or top level)
            foreach (KeyValuePair<IDimension, string> pair in _SetEquationData._ParametersToSet)
            {
                retVal = SetMatchedDimension(pair);

                // Stops at the first failure. The remaining dimensions are left unset, and the
                // failing status code is returned.
                if (retVal != 0)
                {
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        ///  This function sets a single dimension in the containing component using 
        ///  SetUserValueIn2.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>
        ///    0: If successful, else the swSetValueReturnStatus_e code
        /// </returns>
        private int SetMatchedDimension(KeyValuePair<IDimension, string> parameter)
        {
            string componentUnit = "";
            string componentDimestion = "";
            IComponent2 rootComponent = null;

            // True whenever the document is an assembly. Only then is the owning component looked
            // up.
            if (_SetEquationData._SOLIDWORKSDocument as AssemblyDoc is AssemblyDoc)
            {
                _SetEquationData._SOLIDWORKSParameterHandler.GetComponentUnitFromDimension(parameter.Key, out rootComponent, out componentUnit, out componentDimestion);
            }

            int retVal = 0;
            if (rootComponent != null)
            {
                // In an assembly, the value is applied in the context of the owning component's
                // document. The value is parsed with the supplied number format, so the decimal
                // separator must match it.
                retVal = (parameter.Key as IDimension).SetUserValueIn2((rootComponent.GetModelDoc2() as IModelDoc2), double.Parse(parameter.Value, _SetEquationData._NumberFormat), (int)swSetValueInConfiguration_e.swSetValue_InThisConfiguration);
            }
            else
            {
                // Without an owning component, the value is set in this document, in the active
                // configuration only.
                retVal = parameter.Key.SetUserValueIn2(_SetEquationData._SOLIDWORKSDocument, double.Parse(parameter.Value, _SetEquationData._NumberFormat), (int)swSetValueInConfiguration_e.swSetValue_InThisConfiguration);
            }

            return retVal;
        }
        private void SetMatchedOtherParams()
        {
            // The starting active document is remembered so that the right document can be
            // reactivated before any spline point is edited.
            ModelDoc2 original = _SetEquationData._SwApp.ActiveDoc as ModelDoc2;
            BidirectionalHandler.SkipOWDocumentChangeHandling = true;
            try
            {
            int errors = 0;
            IModelDoc2 activeDoc = _SetEquationData._SwApp.ActiveDoc as IModelDoc2;
            //When sketch parameters are set, the document needs to be an AssemblyDoc (if its an assemblydoc),
            //otherwise spline parameters will be badly set.
            if (original != null && activeDoc != null && activeDoc.GetTitle() != original.GetTitle())
                _SetEquationData._SwApp.ActivateDoc3(original.GetTitle(), true, (int)swRebuildOnActivation_e.swRebuildActiveDoc, ref errors);
            else if (activeDoc != null && _SetEquationData != null && _SetEquationData._SOLIDWORKSDocument != null && (activeDoc.GetTitle() != _SetEquationData._SOLIDWORKSDocument.GetTitle()))
                _SetEquationData._SwApp.ActivateDoc3(_SetEquationData._SOLIDWORKSDocument.GetTitle(), true, (int)swRebuildOnActivation_e.swRebuildActiveDoc, ref errors);


            String componentUnit = "";
            String componentDimestion = "";
            IComponent2 rootComponent = null;


            // Scale converts incoming values to the document's length units. It is recomputed for
            // each point from whichever document holds the sketch.
            double scale = 1;
            //Set other params (sketch points)
            // Retrieve all matched sketch points and set them in the containing component (sub part or
            //sub component or top level)

            foreach (string sketchPoint in _SetEquationData._SketchParametersToSet.Keys)
            {
                bool found = false;
                string name = sketchPoint;
                // @ is added by RENNETOR and defines data of a sub level in "nested" assemblies     
                string[] paramsplit = name.Split('@');
                string feature = string.Empty;
                string subFeature = string.Empty;
                string sketch = string.Empty;
                // The same name layout and parsing rules as in RetrieveSketchParametersOnTopLevel
                // apply here.
                if (paramsplit.Length > 2)
                {
                    if (paramsplit.Length > 1)
                    {
                        feature = paramsplit[1];
                    }
                    if (paramsplit.Length > 2)
                    {
                        subFeature = paramsplit[2];
                    }
                    if (paramsplit.Length > 3)
                    {
                        sketch = paramsplit[3];
                    }
                    ParameterData localParam = new ParameterData();

                    // The last part of the parameter only indicates sketch coordinates and is thereby never a subcomponent
                    if (_SetEquationData._SwApp.ActiveDoc as IModelDoc2 is AssemblyDoc)
                    {
                        _SetEquationData._SOLIDWORKSParameterHandler.GetComponentUnitFromParameter(sketchPoint, out rootComponent, out componentUnit, out componentDimestion);
                    }

                    // Find the highest level component
                    object[] featureArr;

                    if (rootComponent != null)
                    {
                        featureArr = (rootComponent.GetModelDoc2() as IModelDoc2).FeatureManager.GetFeatures(false);
                        (rootComponent.GetModelDoc2() as IModelDoc2).ClearSelection2(true);
                        scale = GetSolidWorksDocScale(rootComponent.GetModelDoc2() as IModelDoc2);
                    }
                    else
                    {
                        featureArr = (_SetEquationData._SwApp.ActiveDoc as ModelDoc2).FeatureManager.GetFeatures(false);
                        (_SetEquationData._SwApp.ActiveDoc as ModelDoc2).ClearSelection2(true);
                        scale = GetSolidWorksDocScale(_SetEquationData._SwApp.ActiveDoc as IModelDoc2);
                    }

                    // Loop through all the components
                    for (int j = 0; j < featureArr.Length; j++)
                    {
                        Feature modelFeature = featureArr[j] as Feature;
                        // Select the sketch to edit if the feature name matches (i.e. we have gotten to 
                        // the level at which the point should exist.
                        if (modelFeature.Name == sketch)
                        {
                            // Traverse through the features until the correct feature is found.
                            Feature subModelFeature = modelFeature.GetFirstSubFeature();
                            while (subModelFeature != null)
                            {
                                // If we find a model feature which matches the name of 
                                // the sktech in the path on the dimension, then we need to go inside
                                // (select and edit that sketch)
                                if (subModelFeature.Name == subFeature)
                                {

                                    // The sketch name is resolved to a feature before the
                                    // constraint check, because only a sketch can report whether
                                    // it is fully defined.
                                    IFeature tempModelFeature = (subModelFeature.GetSpecificFeature2() as IFeature);
                                    ISketch selSketch = tempModelFeature as ISketch;
                                    // If the sketch is Fully definded (indicated by the value 3)
                                    // then it can not be changed any more. If so, break to avoid generating an error.
                                    if (selSketch.GetConstrainedStatus() == (int)swConstrainedStatus_e.swFullyConstrained)
                                        break;
                                    int err = 0;

                                    ISketch activeSketch;
                                    object[] sketchSegments;
                                    try
                                    {
                                        // Set the inset equations variable so that setting is not done as well.
                                        _SetEquationData._SOLIDWORKSParameterHandler.SetInSetEquation();

                                        if (rootComponent != null)
                                        {
                                            // This part activates the selected sketch
                                            IModelDoc2 parentComponentDoc = rootComponent.GetModelDoc2() as IModelDoc2;
                                            // The owning component's document is activated by
                                            // path, and the sketch is then opened for editing
                                            // there. The active sketch is read from that document.
                                            _SetEquationData._SwApp.ActivateDoc3(parentComponentDoc.GetPathName(), true, (int)swRebuildOnActivation_e.swRebuildActiveDoc, ref err);
                                            (_SetEquationData._SwApp.ActiveDoc as IModelDoc2).Extension.SelectByID2(tempModelFeature.Name, "SKETCH", 0, 0, 0, false, 0, null, 0);
                                            (_SetEquationData._SwApp.ActiveDoc as IModelDoc2).EditSketch();
                                            (_SetEquationData._SwApp.ActiveDoc as IModelDoc2).ClearSelection2(true);

                                            activeSketch = (_SetEquationData._SwApp.ActiveDoc as IModelDoc2).GetActiveSketch() as ISketch;
                                        }
                                        else
                                        {
                                            (_SetEquationData._SwApp.ActiveDoc as ModelDoc2).Extension.SelectByID2(
                                            tempModelFeature.Name, "SKETCH", 0, 0, 0, false, 0, null, 0);
                                            (_SetEquationData._SwApp.ActiveDoc as ModelDoc2).EditSketch();
                                            (_SetEquationData._SwApp.ActiveDoc as ModelDoc2).ClearSelection2(true);
                                            // At the top level, the sketch is opened in place and
                                            // the sketch object found by traversal is used
                                            // directly.
                                            activeSketch = (tempModelFeature as ISketch);
                                        }
                                        // Edit the sketch to be able to set the sketch parameters
                                        if (activeSketch != null)
                                        {
                                            sketchSegments = activeSketch.GetSketchSegments();
                                        }
                                        else
                                        {
                                            sketchSegments = selSketch.GetSketchSegments();
                                        }
                                    }
                                    finally
                                    {
                                        // This is neccesary to actually be able to set parameters
                                        _SetEquationData._SOLIDWORKSParameterHandler.SetNotInSetEquation();
                                    }


                                    // Traverse through the sketch segments
                                    foreach (object skSegment in sketchSegments)
                                    {
                                        SketchSegment localSketchSegment = skSegment as SketchSegment;
                                        if (localSketchSegment.GetName() == feature)
                                        {
                                            ISketchSpline localSpline = skSegment as ISketchSpline;
                                            if (localSpline == null)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                if ((localSketchSegment as ISketchSegment).GetType() ==
                                                    (int)swSketchSegments_e.swSketchSPLINE ||
                                                    (localSketchSegment as ISketchSegment).GetType() ==
                                                    (int)swSketchSegments_e.swSketchLINE)
                                                {
                                                    // Go through the spline points
                                                    foreach (object skhandle in localSpline.GetSplineHandles())
                                                    {
                                                        SplineHandle sketchHandle = skhandle as SplineHandle;
                                                        string[] splitString = paramsplit[0].Split('_');

                                                        if (sketchHandle.SplinePointNumber == int.Parse(splitString[0].Remove(0, 1)))
                                                        {
                                                            // The handle must be made editable before any
                                                            // coordinate or tangent value can be changed.
                                                            sketchHandle.Editable = true;
                                                            bool tangentDriving = sketchHandle.TangentDriving;

                                                            switch (splitString[1])
                                                            {
                                                                case "X":
                                                                    // Parsed with the supplied number format. For
                                                                    // example, with a scale of 0.001, the value 25 is
                                                                    // written as 0.025.
                                                                    sketchHandle.X = double.Parse(_SetEquationData._SketchParametersToSet[sketchPoint], _SetEquationData._NumberFormat) * scale;
                                                                    found = true;
                                                                    break;
                                                                case "Y":
                                                                    sketchHandle.Y = double.Parse(_SetEquationData._SketchParametersToSet[sketchPoint], _SetEquationData._NumberFormat) * scale;
                                                                    found = true;
                                                                    break;
                                                                case "Z":
                                                                    sketchHandle.Z = double.Parse(_SetEquationData._SketchParametersToSet[sketchPoint], _SetEquationData._NumberFormat) * scale;
                                                                    found = true;
                                                                    break;
                                                                case "Tangent Magnitude direction 1":
                                                                    // Tangent values are applied only to handles whose
                                                                    // tangent is driving. The continue moves on to the
                                                                    // next handle with found still false.
                                                                    if (!tangentDriving) continue;
                                                                    sketchHandle[1] = double.Parse(_SetEquationData._SketchParametersToSet[sketchPoint], _SetEquationData._NumberFormat) * scale;
                                                                    found = true;
                                                                    break;
                                                                case "Tangent Magnitude direction 2":
                                                                    if (!tangentDriving) continue;
                                                                    sketchHandle[2] = double.Parse(_SetEquationData._SketchParametersToSet[sketchPoint], _SetEquationData._NumberFormat) * scale;
                                                                    found = true;
                                                                    break;
                                                                case "Radial Direction":
                                                                    if (!tangentDriving) continue;
                                                                    // The angle is converted from degrees to radians
                                                                    // without the length scale. For example, 90 becomes
                                                                    // about 1.5708.
                                                                    sketchHandle.TangentRadialDirection = double.Parse(_SetEquationData._SketchParametersToSet[sketchPoint], _SetEquationData._NumberFormat) * (Math.PI / 180);
                                                                    found = true;
                                                                    break;
                                                                default:
                                                                    break;
                                                            }
                                                        }
                                                        if (found) break;
                                                    }
                                                }
                                            }
                                        }
                                        if (found) break;
                                    }
                                }
                                //get the next sub feature in the main feature
                                subModelFeature = subModelFeature.GetNextSubFeature();
                            }
                        }
                        // No need to continue
                        if (found) break;
                    }

                    // Recaptured after the edit, because the steps above may have activated
                    // another document.
                    original = _SetEquationData._SwApp.ActiveDoc as ModelDoc2;
                    // In an assembly, the component document opened for editing is closed again.
                    if (rootComponent != null && _SetEquationData._SOLIDWORKSDocument is AssemblyDoc)
                        _SetEquationData._SwApp.CloseDoc((rootComponent.GetModelDoc2() as IModelDoc2).GetPathName());

                    //close the doc in the assembly that changed
                    if (original != null && original.GetPathName() != _SetEquationData._SOLIDWORKSDocument.GetPathName())
                    {
                        // Reactivates the target document if the edit left another one active.
                        _SetEquationData._SwApp.ActivateDoc3(_SetEquationData._SOLIDWORKSDocument.GetPathName(), true, (int)swRebuildOnActivation_e.swRebuildActiveDoc, ref errors);
                    }

                    //edit the assembly again
                    if (_SetEquationData._SwApp.ActiveDoc as IModelDoc2 is AssemblyDoc)
                        (_SetEquationData._SwApp.ActiveDoc as AssemblyDoc).EditAssembly();

                    //Clear any selection that might exist
                    (_SetEquationData._SwApp.ActiveDoc as IModelDoc2).ClearSelection2(true);
                }
            }
            }
            finally
            {
                BidirectionalHandler.SkipOWDocumentChangeHandling = false;
            }
        }
        /// <summary>
        /// Function that returns the document scale
        /// </summary>
        /// <param name="solidWorksDoc">The SolidWorks model document</param>
        /// <returns>The scale of the document (for converting to half diameter/diameter)</returns>
        public double GetSolidWorksDocScale(IModelDoc2 solidWorksDoc)
        {
            // The document's unit system setting is mapped to a factor by UnitResolver.
            UnitResolver u = new UnitResolver();
            int units = solidWorksDoc.GetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swUnitsLinear);
            return u.GetScaleFactor(units);
        }
        #endregion
    }
}
