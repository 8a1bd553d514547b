using System.Collections.Generic;
using Rennetor.ComAddIn.ZalviTia;

namespace Rennetor.FeatureManagement
{
    /// <summary>
    /// States of AssocBodyMap.VisibilityState during a synchronization, in the values of
    /// AssocBodyMap.VisibilityTypes: a body not seen in the last sync must be processed again.
    /// </summary>
    public enum AssocVisibilityStateMachineStates
    {
        InitialValue = AssocBodyMap.VisibilityTypes.NotVisibleInLastSync,
        VisibilityProcessed = AssocBodyMap.VisibilityTypes.VisibleInCurrentSync
    }

    /// <summary>
    /// Helpers for the geometry sent to the simulation program.
    /// </summary>
    public static class GeomUtils
    {
        /// <summary>
        /// Adds the body's id "BodyMin&lt;type&gt;$&lt;label&gt;" (the form the selections use) to the
        /// list of bodies that did not change since the last synchronization, once.
        /// </summary>
        public static void CreateUnchangedBodyIds(AssocBodyMap assocBodyMap, ref List<string> unchangedBodyIds)
        {
            if (unchangedBodyIds == null)
            {
                unchangedBodyIds = new List<string>();
            }
            string bodyId = string.Format("BodyMin{0}${1}", assocBodyMap.BodyMinLabelType, assocBodyMap.BodyMinLabel);
            if (!unchangedBodyIds.Contains(bodyId))
            {
                unchangedBodyIds.Add(bodyId);
            }
        }
    }
}
