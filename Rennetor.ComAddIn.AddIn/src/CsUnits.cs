/*
 * Maps length-unit enum members to their printed symbols and asks Java for the units used by a
 * desktop. The lookup is keyed by each member's ToString name, and any member without an entry
 * yields an empty string.
 */
using System.Collections.Generic;

namespace Rennetor.ComAddIn.AddIn
{
    public class CsUnits
    {
        #region class fields

        /// <summary>
        /// Holds 29 entries keyed by enum member name. Symbols are case-sensitive, so "Mm" is
        /// megameter and "mm" is millimeter.
        /// </summary>
        private static Dictionary<string, string> CsLengthUnits = new Dictionary<string, string> 
        {
            {CsLengthUnit.yottameter.ToString(),   "Ym"},
            {CsLengthUnit.zettameter.ToString(),   "Zm"},
            {CsLengthUnit.exameter.ToString(),     "Em"},
            {CsLengthUnit.petameter.ToString(),    "Pm"},
            {CsLengthUnit.terameter.ToString(),    "Tm"},
            {CsLengthUnit.gigameter.ToString(),    "Gm"},
            {CsLengthUnit.megameter.ToString(),    "Mm"},
            {CsLengthUnit.kilometer.ToString(),    "km"},
            {CsLengthUnit.hectometer.ToString(),   "hm"},
            {CsLengthUnit.decameter.ToString(),    "dam"},
            {CsLengthUnit.meter.ToString(),        "m"},
            {CsLengthUnit.decimeter.ToString(),    "dm"},
            {CsLengthUnit.centimeter.ToString(),   "cm"},
            {CsLengthUnit.millimeter.ToString(),   "mm"}, 
            {CsLengthUnit.micrometer.ToString(),   "µm"},
            {CsLengthUnit.nanometer.ToString(),    "nm"},
            {CsLengthUnit.picometer.ToString(),    "pm"},
            {CsLengthUnit.femtometer.ToString(),   "fm"},
            {CsLengthUnit.attometer.ToString(),    "am"},
            {CsLengthUnit.zeptometer.ToString(),   "zm"},
            {CsLengthUnit.yoctometer.ToString(),   "ym"},
            {CsLengthUnit.inch.ToString(),         "in"},
            {CsLengthUnit.milliinch.ToString(),    "mil"},
            {CsLengthUnit.microinch.ToString(),    "µin"},
            {CsLengthUnit.foot.ToString(),         "ft"},
            {CsLengthUnit.mile.ToString(),         "mi"},
            {CsLengthUnit.nautimile.ToString(),    "nmi"},
            {CsLengthUnit.yard.ToString(),         "yd"},
            {CsLengthUnit.angstrom.ToString(),     "Å"}
        };
        #endregion


        #region public methods

        /// <summary>
        /// Sends the units request with the desktop tag and returns whatever string the Java side
        /// answers.
        /// </summary>
        public static string GetCsUnits(string desktopTag)
        {
            return BridgeCommands.CallJava(BridgeCommands.CallJavaCmds.GETUNITSINCOMSOL, desktopTag);
        }

        /// <summary>
        /// For example, CsLengthUnit.inch gives "in". A member with no entry, or an unnamed numeric
        /// value whose ToString is a number, gives "".
        /// </summary>
        public static string GetCsLengthSymbol(CsLengthUnit csLengthUnit)
        {
            if (CsLengthUnits.ContainsKey(csLengthUnit.ToString())) {
                return CsLengthUnits[csLengthUnit.ToString()];
            }

            return "";
        }

        #endregion

    }
}
