using System;
using System.Collections.Generic;

using SolidWorks.Interop.sldworks;
using Rennetor.FeatureManagement;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.Utilities.Utils;


namespace zalvitia.Associativity
{
    /// <summary>
    /// Gives every face, edge and vertex of the visible bodies a label that survives rebuilds. Each
    /// label is kept with the entity's persistent reference in an AssocBodyMap from
    /// _AssocGlobalMap. It is also written into the entity's ModelName as "RENNETOR label
    /// attribLabel", where -1 in either slot means no such label.
    /// </summary>
    public class PartAndComponentAssociativityHandler
    {
        private bool _IsInTestMode;
        private bool _IsOneWindowActive;
        private bool _InitializeAssocData;
        private bool _IsDocumentUnitChanged;
        private int _IsSynchronizingWithOneWindow;
        private IModelDoc2 _SOLIDWORKSDocument;
        private ModelDocExtension _ModelDocExtension;
        /// <summary>
        /// Lowest label assigned by the most recent UpdateAssocEntity call that ran. Faces, edges
        /// and vertices are processed in that order, so the last kind that had persist data wins.
        /// It is never reset between bodies, so it carries over when no list of the current body
        /// has persist data.
        /// </summary>
        private int _MinLabel;
        private AssocGlobalMap _AssocGlobalMap;
        private AssocAttribTranslator _AssocAttribTranslator;
        private bool _AssocFlagFaces = true;
        private bool _AssocFlagEdges = true;
        private bool _AssocFlagVertices = true;
        /// <summary>
        /// The three Old flags hold the previous switch settings. CheckIfTheBodyNeedsAnUpdate
        /// compares them with the current flags to force an update when a kind of entity is
        /// switched from off to on.
        /// </summary>
        private bool _AssocFlagFacesOld = true;
        private bool _AssocFlagEdgesOld = true;
        private bool _AssocFlagVerticesOld = true;
        private string _MinLabelType = "";

        /// <summary>
        /// Only stores the arguments, with no checks. isDocumentChanged lands in
        /// _IsDocumentUnitChanged, which makes CheckIfTheBodyNeedsAnUpdate report an update for
        /// every body it examines.
        /// </summary>
        public PartAndComponentAssociativityHandler(
            bool assocFlagFaces,
            bool assocFlagEdges,
            bool assocFlagVertices,
            bool assocFlagFacesOld,
            bool assocFlagEdgesOld,
            bool assocFlagVerticesOld,
            bool isInTestMode,
            bool isOneWindowActive,
            bool initializeAssocData,
            bool isDocumentChanged,
            int isSynchronizingWithOneWindow,
            IModelDoc2 solidWorksDoc,
            ModelDocExtension modelDocExtension,
            AssocGlobalMap assocGlobalMap,
            AssocAttribTranslator assocAttribTranslator
            )
        {
            this._AssocFlagFaces = assocFlagFaces;
            this._AssocFlagEdges = assocFlagEdges;
            this._AssocFlagVertices = assocFlagVertices;
            this._AssocFlagFacesOld = assocFlagFacesOld;
            this._AssocFlagEdgesOld = assocFlagEdgesOld;
            this._AssocFlagVerticesOld = assocFlagVerticesOld;
            this._IsInTestMode = isInTestMode;
            this._IsOneWindowActive = isOneWindowActive;
            this._InitializeAssocData = initializeAssocData;
            this._IsDocumentUnitChanged = isDocumentChanged;
            this._IsSynchronizingWithOneWindow = isSynchronizingWithOneWindow;
            this._SOLIDWORKSDocument = solidWorksDoc; 
            this._ModelDocExtension = modelDocExtension;
            this._AssocGlobalMap = assocGlobalMap;
            this._AssocAttribTranslator = assocAttribTranslator;
        }
        /// <summary>
        /// Returns how many bodies were visible; hidden bodies are skipped entirely and their maps
        /// are not touched. With updateAllBodies false the full CheckIfTheBodyNeedsAnUpdate test
        /// decides, while true uses a cheaper stamp-and-count test. Changed bodies are relabelled;
        /// unchanged ones only add their labels to unchangedBodyLabels.
        /// </summary>
        public int UpdateAssociativityOnBodies(object[] geomBodies, bool updateAllBodies, ref List<string> unchangedBodyLabels, IComponent2 component, ref double progressCounter, double progressCounterIncrements, ref BidirectionalHandler.SynchronizationProgressUpdateHandler synchronizationProgressUpdate, ref BidirectionalHandler.SynchronizationProgressDescriptionUpdateHandler synchronizationProgressDescriptionUpdate, bool removeUnmatched)
        {


            int visibleBodiesCount = 0;

            // Null or empty input returns 0 without touching any map or progress value.
            if (geomBodies == null || geomBodies.Length == 0)
            {
                return visibleBodiesCount;
            }

            if (!updateAllBodies)
            {
                foreach (IBody2 gb in geomBodies)
                {
                    if (gb.Visible)
                    {
                        visibleBodiesCount++;

                        AssocBodyMap assocBodyMap = _AssocGlobalMap.getBodyAssocMap(gb, _ModelDocExtension, new byte[0], _InitializeAssocData);
                        // Checks stamp, visibility state, component transform, switch changes,
                        // unit change and whether stored references still resolve, in that order.
                        if (CheckIfTheBodyNeedsAnUpdate(assocBodyMap, gb, component))
                        {
                            UpdateAssocBody(gb, assocBodyMap, component, ref synchronizationProgressUpdate, ref progressCounter, progressCounterIncrements, ref synchronizationProgressDescriptionUpdate, removeUnmatched);
                        }
                        else
                        {
                            // An unchanged body is reported through unchangedBodyLabels and its
                            // entities are marked matched. That way the deferred cleanup below
                            // keeps them.
                            GeomUtils.CreateUnchangedBodyIds(assocBodyMap, ref unchangedBodyLabels);
                            KeepEntitiesOfUnchangedBody(assocBodyMap);
                        }

                        if (_IsOneWindowActive && synchronizationProgressUpdate != null)
                        {
                            // Adds one increment per vertex, edge and face of the body, e.g.
                            // 8+12+6 = 26 entities at 0.01 adds 0.26. This happens whether or not
                            // the body was updated.
                            progressCounter += (gb.GetVertexCount() + gb.GetEdgeCount() + gb.GetFaceCount()) * progressCounterIncrements;
                            synchronizationProgressUpdate(progressCounter);
                        }

                        // Marks the map processed, so the InitialValue test no longer forces an
                        // update on the next pass.
                        assocBodyMap.VisibilityState = (int)(AssocVisibilityStateMachineStates.VisibilityProcessed);

                    }
                }

            }
            else
            {
                foreach (IBody2 gb in geomBodies)
                {
                    if (gb.Visible)
                    {
                        visibleBodiesCount++;

                        AssocBodyMap assocBodyMap = _AssocGlobalMap.getBodyAssocMap(gb, _ModelDocExtension, new byte[0], _InitializeAssocData);
                        int geomBodyTimeStamp = gb.GetUpdateStamp();


                        // Any of these conditions forces an update: a new update stamp, a map
                        // never processed, assembly features in the global map, or an entity count
                        // that differs from the stored list. For example, a body with stamp
                        // unchanged and 6 stored faces that now has 7 faces is updated; with 6 it
                        // is kept.
                        if (geomBodyTimeStamp != assocBodyMap.ModelTimeStamp || assocBodyMap.VisibilityState == (int)(AssocVisibilityStateMachineStates.InitialValue) ||
                            (_AssocGlobalMap.ContainsAssyFeatures == true) || // Not check for assemblies
                            gb.GetFaceCount() != assocBodyMap.Faces.Count || gb.GetEdgeCount() != assocBodyMap.Edges.Count || gb.GetVertexCount() != assocBodyMap.Vertices.Count)
                        {
                            UpdateAssocBody(gb, assocBodyMap, component, ref synchronizationProgressUpdate, ref progressCounter, progressCounterIncrements, ref synchronizationProgressDescriptionUpdate, removeUnmatched);
                        }
                        else
                        {
                            GeomUtils.CreateUnchangedBodyIds(assocBodyMap, ref unchangedBodyLabels);
                            KeepEntitiesOfUnchangedBody(assocBodyMap);
                        }
                        assocBodyMap.VisibilityState = (int)(AssocVisibilityStateMachineStates.VisibilityProcessed);

                    }
                }
            }

            // Clear unmatched entities in case of mates and recently added entities when assoc is switched on
            if (!removeUnmatched && component != null)
            {
                // Walks every body map in the global map, not only the bodies passed in. Only maps
                // reporting GetIsMatched lose their unmatched entities, so cleanup for components
                // waits until all bodies of the pass have been handled.
                foreach (AssocBodyMap assocBodyMap in _AssocGlobalMap)
                {
                    if (assocBodyMap.GetIsMatched())
                    {
                        assocBodyMap.Faces.RemoveUnMacthed();
                        assocBodyMap.Edges.RemoveUnMacthed();
                        assocBodyMap.Vertices.RemoveUnMacthed();
                    }
                }
            }
            return visibleBodiesCount;
        }

        /// <summary>
        /// Handles faces, edges and vertices in turn. For each kind with at least one entity and
        /// its switch on, labels are updated; otherwise the kind's ModelNames are deleted.
        /// Afterwards the body map records the min label, its kind, the update stamp and the
        /// component transform, which the next change check compares against.
        /// </summary>
        private void UpdateAssocBody(IBody2 geomBody, AssocBodyMap assocBodyMap, IComponent2 component, ref BidirectionalHandler.SynchronizationProgressUpdateHandler synchronizationProgressUpdate, ref double progressCounter, double progressCounterIncrements, ref BidirectionalHandler.SynchronizationProgressDescriptionUpdateHandler synchronizationProgressDescriptionUpdate, bool removedUnmatched = true)
        {
            if (geomBody.GetFaceCount() > 0 && _AssocFlagFaces)
            {
                if (_IsOneWindowActive && synchronizationProgressDescriptionUpdate != null)
                {
                    synchronizationProgressDescriptionUpdate("Updating_faces");
                }
                UpdateAssociativityOnEntities(assocBodyMap.Faces, ref synchronizationProgressUpdate, ref progressCounter, progressCounterIncrements, removedUnmatched, (object[])geomBody.GetFaces(), "Face");
            }
            else
            {
                // RemoveAssociativityFromEntities takes the counter by value, so the returned
                // total must be assigned back or this progress is lost.
                progressCounter = RemoveAssociativityFromEntities((object[])geomBody.GetFaces(), synchronizationProgressUpdate, progressCounter, progressCounterIncrements);
            }
            if (geomBody.GetEdgeCount() > 0 && _AssocFlagEdges)
            {
                if (_IsOneWindowActive && synchronizationProgressDescriptionUpdate != null)
                {
                    synchronizationProgressDescriptionUpdate("Updating_edges");
                }
                UpdateAssociativityOnEntities(assocBodyMap.Edges, ref synchronizationProgressUpdate, ref progressCounter, progressCounterIncrements, removedUnmatched, (object[])geomBody.GetEdges(), "Edge");
            }
            else
            {
                progressCounter = RemoveAssociativityFromEntities((object[])geomBody.GetEdges(), synchronizationProgressUpdate, progressCounter, progressCounterIncrements);
            }
            if (geomBody.GetVertexCount() > 0 && _AssocFlagVertices)
            {
                if (_IsOneWindowActive && synchronizationProgressDescriptionUpdate != null)
                {
                    synchronizationProgressDescriptionUpdate("Updating_vertices");
                }
                UpdateAssociativityOnEntities(assocBodyMap.Vertices, ref synchronizationProgressUpdate, ref progressCounter, progressCounterIncrements, removedUnmatched, (object[])geomBody.GetVertices(), "Vertex");
            }
            else
            {
                progressCounter = RemoveAssociativityFromEntities((object[])geomBody.GetVertices(), synchronizationProgressUpdate, progressCounter, progressCounterIncrements);
            }
            if (synchronizationProgressUpdate != null)
            {
                // Reported whenever a callback exists, even when _IsOneWindowActive is false,
                // unlike the per-entity progress updates.
                synchronizationProgressUpdate(1.0);
            }
            // These are the fields as left by the calls above. If no list of this body had persist
            // data, they hold values from an earlier body.
            assocBodyMap.BodyMinLabel = _MinLabel;
            assocBodyMap.BodyMinLabelType = _MinLabelType;
            // Storing the current stamp lets the next pass treat the body as unchanged unless it
            // is rebuilt.
            assocBodyMap.ModelTimeStamp = geomBody.GetUpdateStamp();
            if (component != null)
            {
                // Saved so that a later pass detects a moved component through transformsMatches
                // and relabels it.
                assocBodyMap.ComponentTransform = component.Transform2.ArrayData;
            }
            assocBodyMap.VisibilityState = (int)AssocVisibilityStateMachineStates.VisibilityProcessed;
        }

        /// <summary>
        /// Remove geometry model names
        /// </summary>
        /// <param name="geomEntities"></param>
        /// <param name="synchronizationProgressUpdate"></param>
        /// <param name="progressCounter"></param>
        /// <param name="progressCounterIncrements"></param>
        /// <returns></returns>
        private double RemoveAssociativityFromEntities(object[] geomEntities, BidirectionalHandler.SynchronizationProgressUpdateHandler synchronizationProgressUpdate, double progressCounter, double progressCounterIncrements)
        {
            // A null list leaves the counter unchanged and reports no progress.
            if (geomEntities == null)
            {
                return progressCounter;
            }

            if (geomEntities.Length > 0)
            {
                foreach (IEntity geomEntity in geomEntities)
                {
                    geomEntity.DeleteModelName();
                }
            }

            // Progress grows by one increment per entity even when the list is empty. For example,
            // 12 edges at 0.5 adds 6.
            if (_IsOneWindowActive && synchronizationProgressUpdate != null)
            {
                progressCounter += (geomEntities.Length * progressCounterIncrements);
                synchronizationProgressUpdate(progressCounter);
            }

            return progressCounter;
        }
        /// <summary>
        /// Relabels a list only if at least one entity has a persistent reference; the scan stops
        /// at the first one found. When none has one, ModelNames, stored entries, _MinLabel and
        /// _MinLabelType all stay as they were, and no unmatched removal runs.
        /// </summary>
        private void UpdateAssociativityOnEntities(PersistentIdList<AssocEntity> assocEntities, ref BidirectionalHandler.SynchronizationProgressUpdateHandler synchronizationProgressUpdate, ref double progressCounter, double progressCounterIncrements, bool removedUnmatched, System.Object[] geomEntities, string labelType)
        {
            byte[] entPersistData = null;

            if (geomEntities == null)
            {
                return;
            }

            foreach (var factEnt in geomEntities)
            {
                entPersistData = (byte[])(_ModelDocExtension.GetPersistReference3((IEntity)factEnt));
                if (entPersistData != null)
                {
                    break;
                }
            }

            if (entPersistData != null)
            {
                this._MinLabel = UpdateAssocEntity(geomEntities, assocEntities, ref progressCounter, progressCounterIncrements, ref synchronizationProgressUpdate, removedUnmatched);
                this._MinLabelType = labelType;
            }
        }

        /// <summary>
        /// Returns the lowest label given to any entity in the list, or -1 when none received a
        /// label. Entities without a persistent reference are named "RENNETOR -1 -1" and do not
        /// count toward the result.
        /// </summary>
        private int UpdateAssocEntity(object[] geomEntityList, PersistentIdList<AssocEntity> assocEntityMap, ref double progressCounter, double progressCounterIncrements, ref BidirectionalHandler.SynchronizationProgressUpdateHandler synchronizationProgressUpdate, bool removeUnmatched = true)
        {
            int minLabel = int.MaxValue;

            // Initialization mode appends a fresh entry for each entity without looking for
            // existing ones. For example, with nextAvailableLabel at 10, three faces get labels
            // 11, 12 and 13, and 11 is returned.
            if (_InitializeAssocData)
            {
                foreach (IEntity geomEntity in geomEntityList)
                {
                    if (_IsOneWindowActive && synchronizationProgressUpdate != null)
                    {
                        progressCounter += progressCounterIncrements;
                        synchronizationProgressUpdate(progressCounter);
                    }
                    byte[] persistID = (byte[])_ModelDocExtension.GetPersistReference3(geomEntity);
                    if (persistID == null)
                    {
                        geomEntity.ModelName = string.Format("RENNETOR {0} {1}", -1, -1);
                    }
                    else
                    {
                        // The pre-increment means the counter always holds the last label used,
                        // never the next free one.
                        AssocEntity assocEntity = new AssocEntity(persistID, ++_AssocGlobalMap.nextAvailableLabel);
                        assocEntityMap.Add(assocEntity);

                        geomEntity.ModelName = string.Format("RENNETOR {0} {1}", assocEntity.Label, -1);

                        if (assocEntity.Label < minLabel)
                            minLabel = assocEntity.Label;
                    }
                }
            }
            else
            {
                // Maps each stored entry to the live entity its persistent ID resolves to, so the
                // geometry loop can find its old label by object lookup. Entries whose ID no
                // longer resolves are left out and so stay unmatched.
                var map = new Dictionary<object, AssocEntity>(geomEntityList.Length, new ReferenceComparer());
                foreach (AssocEntity assocEntity in assocEntityMap)
                {
                    int status;
                    object entity = _ModelDocExtension.GetObjectByPersistReference3(assocEntity.GetPersistentId(), out status);

                    if (entity != null)
                    {
                        if (!map.ContainsKey(entity))
                        {
                            map[entity] = assocEntity;
                        }

                        else if (AssocHelper.referenceMatches((byte[])_ModelDocExtension.GetPersistReference3(entity), assocEntity.GetPersistentId()))
                        {
                            map[entity] = assocEntity;
                        }

                    }

                }
                foreach (IEntity geomEntity in geomEntityList)
                {
                    if (_IsOneWindowActive && synchronizationProgressUpdate != null)
                    {
                        progressCounter += progressCounterIncrements;
                        synchronizationProgressUpdate(progressCounter);
                    }

                    // Compare entity against entities recorded in modelDocExtension
                    // if they match, communicate their match by referencing the same AssocEntity
                    byte[] persistID = (byte[])_ModelDocExtension.GetPersistReference3(geomEntity);
                    if (persistID == null)
                    {
                        geomEntity.ModelName = string.Format("RENNETOR {0} {1}", -1, -1);
                    }
                    else
                    {
                        int attribLabel = -1;
                        AssocEntity assocEntity = null;
                        map.TryGetValue(geomEntity, out assocEntity);

                        // A match reuses the old label and marks the entry matched. It also stores
                        // the entity's current reference, so the next resolution uses the fresh
                        // ID.
                        if (assocEntity != null)
                        {
                            attribLabel = assocEntity.Label;
                            assocEntity.SetIsMatched(true);
                            assocEntity.SetPersistentId(persistID);
                        }
                        else
                        {
                            // For an unmatched entity, a label from the attribute translator is
                            // preferred. A new label is drawn from the global counter only when
                            // the translator is absent or returns -1.
                            if ((_AssocAttribTranslator != null) && (_AssocAttribTranslator.GetAttribLabel(geomEntity) != -1))
                            {
                                attribLabel = _AssocAttribTranslator.GetAttribLabel(geomEntity);
                                assocEntity = new AssocEntity(persistID, attribLabel);
                            }
                            else
                            {
                                ++_AssocGlobalMap.nextAvailableLabel;
                                assocEntity = new AssocEntity(persistID, _AssocGlobalMap.nextAvailableLabel);
                            }

                            assocEntityMap.Add(assocEntity);
                        }
                        // The second number is the label that came from a match or the translator,
                        // and -1 for a newly counted label. For example, a match on 42 gives
                        // "RENNETOR 42 42", while a new label 57 gives "RENNETOR 57 -1".
                        geomEntity.ModelName = string.Format("RENNETOR {0} {1}", assocEntity.Label, attribLabel);

                        if (assocEntity.Label < minLabel)
                            minLabel = assocEntity.Label;
                    }

                }
            }

            // Callers pass false for components so that removal happens once, after all bodies, in
            // UpdateAssociativityOnBodies.
            if (removeUnmatched)
                assocEntityMap.RemoveUnMacthed();

            // int.MaxValue is only the start value for the minimum search; it is turned into -1 so
            // callers see "no label".
            if (minLabel == int.MaxValue)
                return -1;
            return minLabel;
        }

        /// <summary>
        /// An unchanged body keeps its labels: its entities count as matched in this pass, so the
        /// deferred removal of unmatched entities (components) does not drop them.
        /// </summary>
        private static void KeepEntitiesOfUnchangedBody(AssocBodyMap assocBodyMap)
        {
            // All three lists are marked regardless of the face, edge and vertex switches.
            foreach (PersistentIdList<AssocEntity> entities in new[] { assocBodyMap.Faces, assocBodyMap.Edges, assocBodyMap.Vertices })
                foreach (AssocEntity assocEntity in entities)
                    assocEntity.SetIsMatched(true);
        }

        /// <summary>
        /// Returns true as soon as one reason to relabel is found; the cheap comparisons come
        /// before the checks that resolve references. The final checks also refresh stored IDs as a
        /// side effect, so stopping early on faces leaves the edge and vertex IDs as they were.
        /// </summary>
        private bool CheckIfTheBodyNeedsAnUpdate(AssocBodyMap assocBodyMap, IBody2 geomBody, IComponent2 component)
        {
            int geomBodyTimeStamp = geomBody.GetUpdateStamp();
            if (geomBodyTimeStamp != assocBodyMap.ModelTimeStamp || assocBodyMap.VisibilityState == (int)(AssocVisibilityStateMachineStates.InitialValue))
                return true;

            if (component != null)
            {
                double[] prevComponentTransform = assocBodyMap.ComponentTransform;
                double[] newComponentTransform = component.Transform2.ArrayData;
                if (!AssocHelper.transformsMatches(prevComponentTransform, newComponentTransform))
                    return true;
            }

            // Only a switch from off to on forces an update here. Switching a kind off does not
            // trigger this check.
            if (_AssocFlagVertices != _AssocFlagVerticesOld && _AssocFlagVerticesOld == false)
                return true;

            if (_AssocFlagEdges != _AssocFlagEdgesOld && _AssocFlagEdgesOld == false)
                return true;

            if (_AssocFlagFaces != _AssocFlagFacesOld && _AssocFlagFacesOld == false)
                return true;

            if (_IsDocumentUnitChanged)
                return true;

            // The helper returns false when an update is needed, hence the negation.
            if (!CheckIfEntitiesExistAndNeedsAnUpdate(assocBodyMap.Faces, geomBody.GetFaceCount()))
                return true;

            if (!CheckIfEntitiesExistAndNeedsAnUpdate(assocBodyMap.Edges, geomBody.GetEdgeCount()))
                return true;

            if (!CheckIfEntitiesExistAndNeedsAnUpdate(assocBodyMap.Vertices, geomBody.GetVertexCount()))
                return true;
            return false;
        }

        /// <summary>
        /// Returns false as soon as a stored, non-null persistent ID no longer resolves to an
        /// object. Entries with a null ID are skipped.
        /// </summary>
        private bool CheckIfEntitiesExistAndNeedsAnUpdate(PersistentIdList<AssocEntity> assocEnities, int numOfEntitiesOnBody)
        {
            if (assocEnities != null && assocEnities.Count == numOfEntitiesOnBody) // if the assoc stored entities no longer match, we need an update.
            {
                foreach (AssocEntity asEnt in assocEnities)
                {
                    byte[] persistID = asEnt.GetPersistentId();
                    if (persistID != null)
                    {
                        int status;
                        object obj = _ModelDocExtension.GetObjectByPersistReference3(persistID, out status);
                        if (obj == null)
                        {
                            return false;
                        }

                        // This catches cases where new entities added keep the persistent ID (such as a face of an edited extrusion cut)
                        asEnt.SetPersistentId(_ModelDocExtension.GetPersistReference3(obj) as byte[]);
                    }
                }
            }
            return true;
        }

    }
}
