/*
 * Connects the session's SolidWorks document to OnSolidWorksDocClosing through its DestroyNotify2
 * event, and disconnects it again. Each method tries the part interface and then the assembly
 * interface, so a document of neither type, or a null one, is left alone.
 */
using SolidWorks.Interop.sldworks;

namespace zalvitia
{
    public partial class ModelSession
    {
        /// <summary>
        /// Closing the SolidWorks document runs OnSolidWorksDocClosing.
        /// </summary>
        private void AttachSolidWorksDocDelegates()
        {
            var partDoc = _solidWorksDoc as PartDoc;
            if (partDoc != null)
            {
                partDoc.DestroyNotify2 += OnSolidWorksDocClosing;
            }
            var assemblyDoc = _solidWorksDoc as AssemblyDoc;
            if (assemblyDoc != null)
            {
                assemblyDoc.DestroyNotify2 += OnSolidWorksDocClosing;
            }
        }

        /// <summary>
        /// Must run while _solidWorksDoc still refers to the attached document. Once the field
        /// points to another document, the earlier one keeps its handler.
        /// </summary>
        private void DetachSolidWorksDocDelegates()
        {
            var partDoc = _solidWorksDoc as PartDoc;
            if (partDoc != null)
            {
                partDoc.DestroyNotify2 -= OnSolidWorksDocClosing;
            }
            var assemblyDoc = _solidWorksDoc as AssemblyDoc;
            if (assemblyDoc != null)
            {
                assemblyDoc.DestroyNotify2 -= OnSolidWorksDocClosing;
            }
        }
    }
}
