using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rennetor.LiveLink.Core
{
    /// <summary>
    /// Selections and material properties of one CAD document, recorded for the geometry transfer
    /// to the simulation program.
    /// </summary>
    public class CADProperty
    {
        /// <summary>
        /// One named selection: its id, name, level in the assembly tree (-1: document level),
        /// the BodyMin condition or virtual wire name, and the entity labels.
        /// </summary>
        public class Selection
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public int Level { get; set; }
            public string Condition { get; set; }
            public List<int> Labels { get; set; }
        }

        /// <summary>
        /// Material properties for one selection: property ids, values and units, and the
        /// selections the material applies to.
        /// </summary>
        public class MaterialProp
        {
            public string Name { get; set; }
            public List<string> Ids { get; set; }
            public List<string> Values { get; set; }
            public List<string> Units { get; set; }
            public List<string> Keys { get; set; }
        }

        public List<Selection> Selections { get; } = new List<Selection>();
        public List<MaterialProp> MaterialProps { get; } = new List<MaterialProp>();

        public void AddSelection(string id, string name, int level, string condition)
        {
            AddSelection(id, name, level, condition, new List<int>());
        }

        public void AddSelection(string id, string name, int level, string condition, List<int> labels)
        {
            Selections.Add(new Selection { Id = id, Name = name, Level = level, Condition = condition, Labels = labels ?? new List<int>() });
        }

        public void AddMaterialProp(string name, List<string> ids, List<string> values, List<string> units, List<string> keys)
        {
            MaterialProps.Add(new MaterialProp { Name = name, Ids = ids, Values = values, Units = units, Keys = keys });
        }

        /// <summary>
        /// Writes the selections and material properties as the text of the geometry export: per
        /// selection "SelectionId:", "SelectionName:", "InstanceIDSel:" (in an assembly), then
        /// "BodySel: &lt;body&gt;" for a whole body, or "BodyId: &lt;body&gt;" with "FaceSel:",
        /// "EdgeSel:" or "VertexSel:" and the labels, then "SelectionLevel:"; per material
        /// "MaterialName:" and one "MaterialProperty: id value unit" line per property.
        /// Selections that were not found (no body) are left out unless withNotFound is set.
        /// </summary>
        public void WriteText(System.Text.StringBuilder text, string instanceName, bool withNotFound)
        {
            foreach (Selection selection in Selections)
            {
                if (selection.Condition == null && !withNotFound)
                {
                    continue;
                }
                text.AppendLine("SelectionId: " + selection.Id);
                text.AppendLine("SelectionName: " + selection.Name);
                if (instanceName != null)
                {
                    text.AppendLine("InstanceIDSel: " + instanceName);
                }
                if (selection.Condition != null && selection.Labels.Count == 0)
                {
                    text.AppendLine("BodySel: " + selection.Condition);
                }
                else if (selection.Condition != null)
                {
                    text.AppendLine("BodyId: " + selection.Condition);
                    string kind = selection.Level == 0 ? "VertexSel: " : selection.Level == 1 ? "EdgeSel: " : "FaceSel: ";
                    text.AppendLine(kind + string.Join(" ", selection.Labels));
                }
                text.AppendLine("SelectionLevel: " + selection.Level);
            }
            foreach (MaterialProp material in MaterialProps)
            {
                text.AppendLine("MaterialName: " + material.Name);
                for (int i = 0; material.Ids != null && i < material.Ids.Count; i++)
                {
                    text.AppendLine("MaterialProperty: " + material.Ids[i] + " " + material.Values[i] + " " + material.Units[i]);
                }
            }
        }
    }

    /// <summary>
    /// Maps the material property keys of a CAD material database to the simulation program's
    /// property ids and units. CAD type 1 is SolidWorks (keys as in .sldmat files).
    /// </summary>
    public class Material
    {
        private static readonly Dictionary<string, string[]> _solidWorksKeys = new Dictionary<string, string[]>
        {
            // key: isotropic id, orthotropic id, unit
            { "EX", new[] { "E", "Evector1", "Pa" } },
            { "EY", new[] { null, "Evector2", "Pa" } },
            { "EZ", new[] { null, "Evector3", "Pa" } },
            { "NUXY", new[] { "nu", "nuvector1", "1" } },
            { "NUYZ", new[] { null, "nuvector2", "1" } },
            { "NUXZ", new[] { null, "nuvector3", "1" } },
            { "GXY", new[] { "G", "Gvector1", "Pa" } },
            { "GYZ", new[] { null, "Gvector2", "Pa" } },
            { "GXZ", new[] { null, "Gvector3", "Pa" } },
            { "DENS", new[] { "rho", "rho", "kg/m^3" } },
            { "KX", new[] { "k", "kvector1", "W/(m*K)" } },
            { "KY", new[] { null, "kvector2", "W/(m*K)" } },
            { "KZ", new[] { null, "kvector3", "W/(m*K)" } },
            { "C", new[] { "Cp", "Cp", "J/(kg*K)" } },
            { "ALPX", new[] { "alpha", "alphavector1", "1/K" } },
            { "ALPY", new[] { null, "alphavector2", "1/K" } },
            { "ALPZ", new[] { null, "alphavector3", "1/K" } },
            { "SIGXT", new[] { "sigmat", "sigmatvector1", "Pa" } },
            { "SIGYT", new[] { null, "sigmatvector2", "Pa" } },
            { "SIGXC", new[] { "sigmac", "sigmacvector1", "Pa" } },
            { "SIGYC", new[] { null, "sigmacvector2", "Pa" } },
            { "SIGYLD", new[] { "sigmags", "sigmags", "Pa" } },
        };

        /// <summary>
        /// The simulation property id for a CAD key, or null when the key has none.
        /// </summary>
        public string GetRENNETORProperty(int cadType, string key, bool orthotropic)
        {
            string[] entry;
            if (cadType != 1 || key == null || !_solidWorksKeys.TryGetValue(key.ToUpperInvariant(), out entry))
            {
                return null;
            }
            return orthotropic ? entry[1] : entry[0];
        }

        /// <summary>
        /// The SI unit of a CAD key's value, or null when the key is not mapped.
        /// </summary>
        public string GetRENNETORUnit(int cadType, string key)
        {
            string[] entry;
            if (cadType != 1 || key == null || !_solidWorksKeys.TryGetValue(key.ToUpperInvariant(), out entry))
            {
                return null;
            }
            return entry[2];
        }
    }

    /// <summary>
    /// Finds the units written after the values in SolidWorks equations ("10mm", "30deg") and
    /// maps SolidWorks unit settings to simulation unit symbols and scale factors.
    /// </summary>
    public class UnitResolver
    {
        public const int LENGTH = 0;
        public const int ANGULAR = 1;
        public const int ANGULAR_OR_LENGTH = 2;

        private static readonly string[] _lengthUnits = { "mm", "cm", "m", "in", "ft", "um", "µm", "nm", "A", "mil", "uin", "\"", "'" };
        private static readonly string[] _angularUnits = { "deg", "rad", "°" };

        private static IEnumerable<string> Units(int unitType)
        {
            IEnumerable<string> units = unitType == LENGTH ? _lengthUnits : unitType == ANGULAR ? _angularUnits : _lengthUnits.Concat(_angularUnits);
            // Longest first, so "mm" is found before "m".
            return units.OrderByDescending(u => u.Length);
        }

        /// <summary>
        /// The unit at the end of text, directly after a digit or a blank; "" when there is none.
        /// </summary>
        public string GetUnit(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            string trimmed = text.TrimEnd();
            foreach (string unit in Units(ANGULAR_OR_LENGTH))
            {
                if (trimmed.EndsWith(unit, StringComparison.Ordinal))
                {
                    string before = trimmed.Substring(0, trimmed.Length - unit.Length);
                    if (before.Length > 0 && (char.IsDigit(before[before.Length - 1]) || char.IsWhiteSpace(before[before.Length - 1]) || before[before.Length - 1] == '.'))
                    {
                        return unit;
                    }
                }
            }
            return "";
        }

        public bool EndsWithUnitType(int unitType, string text)
        {
            string unit = GetUnit(text);
            return unit != "" && Units(unitType).Contains(unit);
        }

        /// <summary>
        /// True when text holds a number directly followed by a unit of the given type anywhere.
        /// </summary>
        public bool ContainsUnitType(int unitType, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (string unit in Units(unitType))
            {
                if (Regex.IsMatch(text, @"\d\s*" + Regex.Escape(unit) + @"(?![A-Za-z])"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The simulation symbol for a SolidWorks length (swLengthUnit_e) or angle (swAngleUnit_e)
        /// setting, raised to power when power is not 1; "" when there is none.
        /// </summary>
        public string ConvertToRennetorUnit(int unitType, int solidWorksUnit, int power)
        {
            string symbol;
            if (unitType == LENGTH)
            {
                symbol = zalvitia.UnitsHandler.ConvertSwLengthUnitToRennetorLengthUnit(solidWorksUnit);
            }
            else
            {
                // swAngleUnit_e: 0 degrees, 1 deg-min-sec, 2 radians, 3 deg-min.
                symbol = solidWorksUnit == 2 ? "rad" : solidWorksUnit == 0 || solidWorksUnit == 1 || solidWorksUnit == 3 ? "deg" : "";
            }
            return symbol == "" || power == 1 ? symbol : symbol + "^" + power;
        }

        /// <summary>
        /// Metres per unit of a SolidWorks length setting (swLengthUnit_e); 1 for an unknown one.
        /// </summary>
        public double GetScaleFactor(int solidWorksLengthUnit)
        {
            switch (solidWorksLengthUnit)
            {
                case 0: return 0.001;
                case 1: return 0.01;
                case 2: return 1.0;
                case 3: return 0.0254;
                case 4:
                case 5: return 0.3048;
                case 6: return 1e-10;
                case 7: return 1e-9;
                case 8: return 1e-6;
                case 9: return 2.54e-5;
                case 10: return 2.54e-8;
                default: return 1.0;
            }
        }
    }

    /// <summary>
    /// Texts of the warnings and errors reported back to the simulation program when it sets
    /// parameters.
    /// </summary>
    public static class ErrorAndWarningMessages
    {
        // Callers format the first name into {0} and append the others as ", name".
        public const string DrivenParameters = "The following parameters are driven and cannot be set: {0}";
        public const string DuplicateParameters = "The following parameter names occur more than once: {0}";
        public const string InternalError = "Internal error while setting the parameters.";

        /// <summary>
        /// Format text with {0} for the first parameter name; the caller appends further names as
        /// ", name", so the name list ends the text.
        /// </summary>
        public static string ParametersNotFound(int count)
        {
            return count == 1 ? "The following parameter was not found: {0}" : "The following parameters were not found: {0}";
        }
    }
}
