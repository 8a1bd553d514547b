/*
 * ParameterData holds one parameter's name, value, unit, type and driver state, and two instances
 * count as equal when their names match. SetEquationData prepares a batch of incoming equation
 * values for the active SolidWorks document. Its constructor turns the name and value arrays into
 * a ParameterData list and collects the names that occur more than once. It also creates empty
 * dictionaries, which callers then fill as they match each equation to an equation manager, a
 * component, a dimension or a sketch value. RemoveParametersFromRENNETOREquations then drops
 * handled entries, using the name-only equality.
 */
using System.Linq;
using System.Collections.Generic;
using Rennetor.LiveLink;    // Core library
using Rennetor.LiveLink.SOLIDWORKS;
using Communication;
using System.Globalization;

namespace Rennetor.ComAddIn.ZalviTia.Parameters
{
    /// <summary>
    /// IEquatable makes List.Remove and Contains match entries by Name alone, so two entries with
    /// the same name and different values count as the same parameter.
    /// </summary>
    public class ParameterData : System.IEquatable<ParameterData>
    {
        public string Name { get; private set; }
        public string Value { get; private set; }
        public int Type { get; private set; }
        public bool Matched { get; private set; }
        public string Unit { get; private set; }
        public int DrivenState { get; private set; }
        public bool ConstrainedState { get; private set; }

        /// <summary>Whether a parameter drives the model or is driven by it (DrivenState).</summary>
        public enum ParameterTypeDriver { DRIVER, DRIVEN }

        public static readonly int LENGTHUNIT = 0;
        public static readonly int ANGULARUNIT = 1;
        public static readonly int DIMENSIONLESS = 2;

        /// <summary>
        /// Uses ordinal, case-sensitive string comparison, so "D1" and "d1" are different
        /// parameters.
        /// </summary>
        public bool Equals(ParameterData x)
        {
          return this.Name == x.Name;
        }
        
        public ParameterData() { }
        
        /// <summary>
        /// Returns false for a null or empty name before any field is touched. For a type outside
        /// 0–2, the value, type and state fields are written and false is returned.
        /// </summary>
        public bool SetParameter(string name, string value, string unit, int type, int drivenState, bool constrainedState)
        {
            if (!SetParameterName(name))
                return false;            
            
            Value = value;
            // Every freshly set parameter starts unmatched; callers mark it with
            // SetParameterMatched once it is found in the document.
            Matched = false;
            Type = type;
            DrivenState = drivenState;
            ConstrainedState = constrainedState;

            // A dimensionless parameter gets an empty unit whatever unit was passed. For an
            // unknown type, Unit keeps its earlier value.
            if (type == LENGTHUNIT || type == ANGULARUNIT)
                SetParameterUnit(unit);
            else if (type == DIMENSIONLESS)
                Unit = "";
            else
                return false;

            return true;
        }

        public bool SetParameterName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            
            Name = name;
            return true;
        }

        public void SetParameterValue(string value)
        {
            Value = value;
        }

        public void SetParameterType(int type)
        {
            Type = type;
        }

        public void SetParameterUnit(string unit)
        {
            Unit = unit;
        }

        public void SetParameterMatched(bool matched)
        {
            Matched = matched;
        }
    }

    /// <summary>
    /// Holds the shared state of one equation-setting pass. The input lists are built in the
    /// constructor, and the result dictionaries start empty.
    /// </summary>
    public class SetEquationData
    {
        /// <summary>
        /// Holds only names that are non-empty after their quotes are stripped, so its count and
        /// order can differ from _RENNETOREquationNames.
        /// </summary>
        public List<ParameterData> _RENNETOREquations { get; private set; }
        /// <summary>
        /// The raw names as passed in, quotes included; the array is stored, not copied.
        /// </summary>
        public string[] _RENNETOREquationNames { get; private set; }
        public SolidWorks.Interop.sldworks.IModelDoc2 _SOLIDWORKSDocument { get; private set; }
        public SwParameterHandler _SOLIDWORKSParameterHandler { get; private set; }
        public Dictionary<string, string> _EquationUnitDictionary { get; private set; }
        public Dictionary<string, int> _EquationsToSetInCAD { get; private set; }
        public Dictionary<SolidWorks.Interop.sldworks.IDimension, string> _ParametersToSet { get; private set; }
        public Dictionary<string, string> _SketchParametersToSet { get; private set; }
        public Dictionary<string, SolidWorks.Interop.sldworks.IEquationMgr> _EquationMgrList { get; private set; }
        public Dictionary<string, int> _EquationsMatchedInComponent { get; private set; }
        public NumberFormatInfo _NumberFormat { get; private set; }
        /// <summary>
        /// Built from the raw names, so "a" and "\"a\"" are not treated as duplicates of each
        /// other.
        /// </summary>
        public List<string> _DuplicateNames { get; private set; }
        public Dictionary<string, SolidWorks.Interop.sldworks.IComponent2> _EquationComponentList { get; private set; }
        public SolidWorks.Interop.sldworks.ISldWorks _SwApp { get; private set; }

        public SetEquationData(SolidWorks.Interop.sldworks.IModelDoc2 solidWorksDocument, 
                               SwParameterHandler swParameterHandler, 
                               NumberFormatInfo numberFormat, 
                               string[] equationNames, 
                               string[] equationValues,
                               SolidWorks.Interop.sldworks.ISldWorks SwApp)
        {
            // Built from the arrays before anything else, so equationValues must be at least as
            // long as equationNames.
            _RENNETOREquations = RetrieveParameterDataListFromRENNETOREquations(equationNames, equationValues);
            _RENNETOREquationNames = equationNames;
            _SOLIDWORKSDocument = solidWorksDocument;
            _SOLIDWORKSParameterHandler = swParameterHandler;
            _NumberFormat = numberFormat;
            // The duplicate list is built from the unstripped names, unlike the equation list
            // above it.
            _DuplicateNames = GenerateDuplicateNamesList(equationNames);
            _EquationsMatchedInComponent = new Dictionary<string, int>();
            _ParametersToSet = new Dictionary<SolidWorks.Interop.sldworks.IDimension, string>();
            _SketchParametersToSet = new Dictionary<string, string>();
            _EquationMgrList = new Dictionary<string, SolidWorks.Interop.sldworks.IEquationMgr>();
            _EquationUnitDictionary = new Dictionary<string, string>();
            _EquationsToSetInCAD = new Dictionary<string, int>();
            _EquationComponentList = new Dictionary<string, SolidWorks.Interop.sldworks.IComponent2>();
            _SwApp = SwApp;
        }

        /// <summary>
        /// Removal goes through the name-only Equals, so each entry removes the first equation with
        /// the same name, and names not in the list are ignored.
        /// </summary>
        public void RemoveParametersFromRENNETOREquations(List<ParameterData> parameterList)
        {
            foreach (ParameterData parameter in parameterList)
            {
                this._RENNETOREquations.Remove(parameter);
            }
        }

        /// <summary>
        /// The three dictionaries are keyed by the same equation string. Adding an equation that is
        /// already present throws from Dictionary.Add, and the component is recorded only when one
        /// is given.
        /// </summary>
        public void AddEquationAndEquationManager(string equation, 
                                                  int equationIndex, 
                                                  SolidWorks.Interop.sldworks.IEquationMgr equationManager,
                                                  SolidWorks.Interop.sldworks.IComponent2 component)
        {
            this._EquationsMatchedInComponent.Add(equation, equationIndex);
            this._EquationMgrList.Add(equation, equationManager);
            if (component != null)
                this._EquationComponentList.Add(equation, component);
        }

        /// <summary>
        /// Each name and value has its double quotes removed. Every entry is typed as a length with
        /// an empty unit, driven state 2 and not constrained.
        /// </summary>
        private static List<ParameterData> RetrieveParameterDataListFromRENNETOREquations(string[] equationNames, string[] equationValues)
        {
            List<ParameterData> RENNETOREquations = new List<ParameterData>();

            for (int i = 0; i < equationNames.Length; ++i)
            {
                string name = equationNames[i].Replace("\"", "");
                string value = equationValues[i].Replace("\"", "");
                ParameterData parameter = new ParameterData();                
                // SetParameter fails only on an empty name here; for example a name given as
                // "\"\"" becomes "" and is dropped.
                if (parameter.SetParameter(name, value, "", ParameterData.LENGTHUNIT, 2, false))
                {
                    RENNETOREquations.Add(parameter);
                }
            }

            return RENNETOREquations;
        }

        /// <summary>
        /// Returns each name that occurs at least twice, once, in the order of its second
        /// occurrence.
        /// </summary>
        private static List<string> GenerateDuplicateNamesList(string[] equationNames)
        {
            List<string> duplicateNames = new List<string>();
            List<string> tempNames = new List<string>();

            foreach (string name in equationNames)
            {
                if (!tempNames.Contains(name))
                {
                    tempNames.Add(name);
                }
                else
                {
                    if (!duplicateNames.Contains(name))
                    {
                        duplicateNames.Add(name);
                        // Removing the name from tempNames lets a third occurrence re-enter
                        // tempNames; for [a, b, a, a] the result is still [a], because the
                        // duplicate check stops a second entry.
                        tempNames.Remove(name);
                    }
                }
            }

            return duplicateNames;
        }
    }
}
