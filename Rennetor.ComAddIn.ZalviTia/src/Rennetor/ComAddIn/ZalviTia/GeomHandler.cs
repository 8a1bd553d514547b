using System;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.LiveLink.Core;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// The SolidWorks geometry under the simulation scene: the document is the RENNETOR model
    /// document when one is set, else the active document.
    /// </summary>
    public class GeomHandler
    {
        private static IModelDoc2 Document
        {
            get
            {
                IModelDoc2 doc = zalvitia.BidirectionalInterface.RennetorModelDoc;
                return doc ?? (SwAddin.SwApp == null ? null : SwAddin.SwApp.ActiveDoc as IModelDoc2);
            }
        }

        /// <summary>
        /// Metres per length unit of the document, or null when there is no document.
        /// </summary>
        public double? GetSolidWorksDocScale()
        {
            IModelDoc2 doc = Document;
            if (doc == null)
            {
                return null;
            }
            return new UnitResolver().GetScaleFactor(doc.GetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swUnitsLinear));
        }

        /// <summary>
        /// Shows or hides the wire (curve) bodies of a part document.
        /// </summary>
        public void ToggleCurveGeometry(bool show)
        {
            var part = Document as IPartDoc;
            if (part == null)
            {
                return;
            }
            object[] bodies = (object[])part.GetBodies2((int)swBodyType_e.swWireBody, false);
            if (bodies == null)
            {
                return;
            }
            foreach (IBody2 body in bodies)
            {
                body.HideBody(!show);
            }
        }

        public void RedrawActiveView()
        {
            IModelDoc2 doc = Document;
            if (doc != null)
            {
                doc.WindowRedraw();
            }
        }
    }
}
