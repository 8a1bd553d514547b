// Stands in for AutoCAD's Autodesk.AutoCAD.DatabaseServices.Filters namespace. AcadCOM imports it
// and uses nothing from it; a namespace needs one type to exist in a referenced assembly.
namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    public abstract class Filter { }
}
