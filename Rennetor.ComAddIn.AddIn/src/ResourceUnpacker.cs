using System.IO;

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Extracts the icon resources for <see cref="CsResources"/>. This one takes every icon from the
    /// simulation program's resource package; a host may derive to take them from elsewhere.
    /// </summary>
    public class ResourceUnpacker
    {
        public virtual void ExtractIconResources(DirectoryInfo extractDirectory)
        {
            CsResources.ExtractIconResources(extractDirectory, null, true);
        }
    }
}
