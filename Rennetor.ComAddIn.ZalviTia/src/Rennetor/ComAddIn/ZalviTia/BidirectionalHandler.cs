using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using Rennetor.Bidirectional.Base;
using Rennetor.ComAddIn.ZalviTia.Parameters;
using Rennetor.LiveLink.Core;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// The SolidWorks side of the simulation program's service (IBidirectionalService): the
    /// simulation program sets parameters in, asks units of and exports geometry from the active
    /// SolidWorks document through it. Started by SwAddin.ConnectToSW.
    /// </summary>
    public partial class BidirectionalHandler : BidirectionalBase
    {
        public delegate void SynchronizationProgressUpdateHandler(double progress);

        public delegate void SynchronizationProgressDescriptionUpdateHandler(string description);

        /// <summary>
        /// Set while the add-in itself changes the document (for example when it sets parameters),
        /// so the One-Window side ignores the resulting document-change events.
        /// </summary>
        public static bool SkipOWDocumentChangeHandling { get; set; }

        /// <summary>
        /// Body types included in material selections.
        /// </summary>
        public static bool m_ObjectTypeFilterSolids = true;

        public static bool m_ObjectTypeFilterSurfaces = true;

        /// <summary>
        /// The parameter handler of the add-in; parameters are resolved against its lists.
        /// </summary>
        internal SwParameterHandler ParameterHandler { get; set; }

        private static ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        /// <summary>
        /// Sets the named equations, dimensions and sketch values of the active document. Returns 1
        /// when all were set, 0 otherwise (getLastError tells why).
        /// </summary>
        public override int setEquations(int nEquations, string[] names, string[] values)
        {
            if (nEquations == 0)
            {
                return 1;
            }
            var solidWorksDoc = SwApp == null ? null : SwApp.ActiveDoc as IModelDoc2;
            if (solidWorksDoc == null || ParameterHandler == null)
            {
                _lastError = "No_active_document";
                return 0;
            }
            string lastWarning = string.Empty;
            string lastError = string.Empty;
            string lastErrorDetails = string.Empty;
            bool isSetInCad;
            var resolver = new SetEquationResolver(solidWorksDoc, ParameterHandler, CultureInfo.InvariantCulture.NumberFormat,
                names.Take(nEquations).ToArray(), values.Take(nEquations).ToArray(), SwApp);
            // True means some names matched nothing in the document; nothing was set then.
            bool unmatched = resolver.ProcessEquationsFromRENNETOR(ref lastWarning, ref lastError, ref lastErrorDetails, out isSetInCad);
            if (unmatched)
            {
                _lastError = lastWarning;
                return 0;
            }
            if (!isSetInCad)
            {
                _lastError = lastError + Environment.NewLine + lastErrorDetails;
                return 0;
            }
            // The new values take effect in the model with a rebuild.
            solidWorksDoc.ForceRebuild3(false);
            _lastError = lastWarning;
            return 1;
        }

        /// <summary>
        /// The simulation symbol of the active document's length (type 1) or angle (type 2) unit;
        /// "" with getLastError set when there is none.
        /// </summary>
        public override string getGeomUnit(int type)
        {
            var solidWorksDoc = SwApp == null ? null : SwApp.ActiveDoc as IModelDoc2;
            if (solidWorksDoc == null)
            {
                _lastError = "No_active_document";
                return "";
            }
            string unit;
            switch (type)
            {
                case 1:
                    unit = zalvitia.UnitsHandler.ConvertSwLengthUnitToRennetorLengthUnit(
                        solidWorksDoc.GetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swUnitsLinear));
                    break;
                case 2:
                    unit = new UnitResolver().ConvertToRennetorUnit(UnitResolver.ANGULAR,
                        solidWorksDoc.GetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swUnitsAngular), 1);
                    break;
                default:
                    unit = "";
                    break;
            }
            if (unit == "")
            {
                _lastError = "Getting_geometry_unit_failed";
            }
            return unit;
        }
    }
}
