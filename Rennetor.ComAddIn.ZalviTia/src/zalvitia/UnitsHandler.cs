/*
 * Applies a simulation length-unit symbol to an open SolidWorks document and translates between
 * SolidWorks length-unit enum values and simulation symbols. SetLengthUnit switches the whole unit
 * system for four symbols; any other symbol only changes the document's linear unit. That linear
 * unit comes from ConvertCsLengthUnitToSwLengthUnit, which gets its answer by running every
 * SolidWorks length unit through ConvertSwLengthUnitToRennetorLengthUnit and keeping the first one
 * whose symbol matches. The class holds no state, so the methods can be called in any order.
 */
using System;
using System.Linq;

using SolidWorks.Interop.sldworks;

namespace zalvitia
{
    class UnitsHandler
    {

        /// <summary>
        /// Set the length unit of the current part to the given, new lengthUnit;
        /// 
        /// </summary>
        /// <param name="csLenghtUnit">New length unit to set the current part to </param>
        /// <param name="modelDoc2">currently open</param>
        internal static void SetLengthUnit(string csLenghtUnit, ModelDoc2 modelDoc2)
        {

            // Length unit to sw unit system
            int cslu_in_sw = -1;

            // The four symbols below switch the full SolidWorks unit system, so mass and time
            // units change along with length, e.g. "mm" selects MMGS (millimeter, gram, second).
            // The -1 start value is only read after one of these cases has replaced it.
            switch (csLenghtUnit)
            {
                case "mm":
                    cslu_in_sw = (int)SolidWorks.Interop.swconst.swUnitSystem_e.swUnitSystem_MMGS;
                    break;
                case "cm":
                    cslu_in_sw = (int)SolidWorks.Interop.swconst.swUnitSystem_e.swUnitSystem_CGS;
                    break;
                case "m":
                    cslu_in_sw = (int)SolidWorks.Interop.swconst.swUnitSystem_e.swUnitSystem_MKS;
                    break;
                case "in":
                    cslu_in_sw = (int)SolidWorks.Interop.swconst.swUnitSystem_e.swUnitSystem_IPS;
                    break;

                // Any other symbol leaves the unit system alone and sets only the linear-unit
                // preference. For example, a symbol matching swFEET's symbol sets that preference
                // to swFEET's integer value, and a symbol with no match passes -1.
                default:
                    
                    modelDoc2.SetUserPreferenceIntegerValue(
                                (int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsLinear,
        
                                // csLengthUnit as int
                                UnitsHandler.ConvertCsLengthUnitToSwLengthUnit(csLenghtUnit)
                    );

                 
                    // Returning here skips the unit-system call below, which would otherwise
                    // receive the unmatched -1.
                    return;

            } // end switch csLengthUnit

             // Reached only from one of the four named cases, with cslu_in_sw holding that case's
             // swUnitSystem_e value.
             modelDoc2.Extension.SetUserPreferenceInteger(
                         (int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitSystem, 
                         (int)SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingNoOptionSpecified, 
                         cslu_in_sw);                                        
        } // end func



        /// <summary>
        /// Converts a simulation length unit to a solidworks length unit
        /// </summary>
        /// <param name="lengthUnit"> Simulation length unit symbol</param>
        /// <returns> Equivalent sw length unit </returns>
        internal static int ConvertCsLengthUnitToSwLengthUnit(string lengthUnit)
        {
            // Reverse lookup by brute force: each enum value is converted to its simulation symbol
            // and compared with the input, in the order Enum.GetValues yields them. If two enum
            // values give the same symbol, the earlier one wins.
            foreach (SolidWorks.Interop.swconst.swLengthUnit_e value in Enum.GetValues(typeof(SolidWorks.Interop.swconst.swLengthUnit_e)))
            {
                if (UnitsHandler.ConvertSwLengthUnitToRennetorLengthUnit((int)value).ToString().CompareTo(lengthUnit) == 0)
                {
                    return (int)value;
                }
            }
            // -1 signals that no SolidWorks length unit maps to the given symbol.
            return -1;
        }


        /// <summary>
        /// Transforms length unit symbol from solidworks to the simulation unit symbol
        /// </summary>
        /// <param name="unit"> solidworks unit symbol </param>
        /// <returns> Equivalent simulation unit symbol</returns>
        internal static string ConvertSwLengthUnitToRennetorLengthUnit(int unit)
        {

            // Each supported SolidWorks unit is mapped to a CsLengthUnit, and the symbol text
            // comes from CsUnits.GetCsLengthSymbol.
            switch ((SolidWorks.Interop.swconst.swLengthUnit_e)unit)
            {
                case SolidWorks.Interop.swconst.swLengthUnit_e.swMM:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.millimeter);

                case SolidWorks.Interop.swconst.swLengthUnit_e.swCM:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.centimeter);

                case SolidWorks.Interop.swconst.swLengthUnit_e.swMETER:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.meter);

                case SolidWorks.Interop.swconst.swLengthUnit_e.swINCHES:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.inch);
                
                case SolidWorks.Interop.swconst.swLengthUnit_e.swFEET:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.foot);

                // Feet-inches has no single simulation unit, so it yields an empty symbol, just
                // like unlisted values.
                case SolidWorks.Interop.swconst.swLengthUnit_e.swFEETINCHES:
                    return "";

                case SolidWorks.Interop.swconst.swLengthUnit_e.swANGSTROM:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.angstrom);

                case SolidWorks.Interop.swconst.swLengthUnit_e.swNANOMETER:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.nanometer);

                case SolidWorks.Interop.swconst.swLengthUnit_e.swMICRON:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.micrometer);

                case SolidWorks.Interop.swconst.swLengthUnit_e.swMIL:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.milliinch);

                case SolidWorks.Interop.swconst.swLengthUnit_e.swUIN:
                    return Rennetor.ComAddIn.AddIn.CsUnits.GetCsLengthSymbol(Rennetor.ComAddIn.AddIn.CsLengthUnit.microinch);

                // An integer that is not a listed swLengthUnit_e value ends up here instead of
                // throwing, because casting an int to an enum does not check the value.
                default:
                    return "";
            }

        }
    }
}
