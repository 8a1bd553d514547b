/*
 * Enumerations of angle and length units. Neither declares explicit values, so members are
 * numbered from zero in declaration order: deg is 0 and rad is 1.
 */
namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Defines the types of angular units that can be used.
    /// </summary>
    public enum CsAngularUnit{ deg, rad };

    /// <summary>
    /// Defines the types of length units that can be used.
    /// </summary>
    public enum CsLengthUnit
    { 
        /// <summary>
        /// yottameter is 0, meter is 10 and angstrom is 28; inserting or reordering members shifts
        /// every later value.
        /// </summary>
        yottameter, 
        zettameter, 
        exameter, 
        petameter, 
        terameter, 
        gigameter, 
        megameter, 
        kilometer, 
        hectometer, 
        decameter, 
        meter, 
        decimeter, 
        centimeter, 
        millimeter, 
        micrometer, 
        nanometer, 
        picometer, 
        femtometer, 
        attometer, 
        zeptometer, 
        yoctometer, 
        inch, 
        milliinch, 
        microinch, 
        foot, 
        mile, 
        nautimile, 
        yard, 
        angstrom 
    };
}
