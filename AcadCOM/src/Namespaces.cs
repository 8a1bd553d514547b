// AcadInProc.cs imports these two namespaces of the link's shared code but uses nothing from
// them; they are declared so that the imports resolve.
namespace Cad { }
namespace Rennetor.Bidirectional.Interfaces { }
