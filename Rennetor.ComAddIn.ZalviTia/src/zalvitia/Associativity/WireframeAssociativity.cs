/*
 * Tracks SOLIDWORKS curve features (imported, composite, helix, 3D spline, curve-in-file and
 * reference curves) as wire bodies and keeps the labels of their edges and vertices stable between
 * updates. ProcessGeometryCurveFeatureEdges walks the feature chain, keys each curve feature's
 * edges by its persistent reference and records its update stamp.
 * ProcessGeometryCurveFeatureVertices then derives each key's vertices from those edges.
 * ProcessGeometryCurveFeatureAssociativity takes both dictionaries and the stamps, compares each
 * wire body with its stored AssocBodyMap, and renames edges and vertices with labels from the
 * shared AssocGlobalMap counter. The stamp dictionary must hold every key of the edge dictionary,
 * which is the case when both come from the same ProcessGeometryCurveFeatureEdges call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Rennetor.Bidirectional.Base;
using Rennetor.ComAddIn.AddIn;
using zalvitia;
using System.Windows.Forms;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.ActiveX;
using System.Xml.Serialization;
using SolidWorksTools;
using Rennetor.LiveLink.Core;
using Rennetor.ComAddIn.ZalviTia.Common;
using Rennetor.LiveLink.SOLIDWORKS.Shared;

namespace zalvitia.Associativity
{
    /// <summary>
    /// Holds no state of its own; all state lives in the AssocGlobalMap, body maps and model
    /// entities passed in.
    /// </summary>
    class WireframeAssociativity
    {
        /// <summary>
        /// Walks forward from the given feature with GetNextFeature and returns true at the first
        /// curve feature of the six listed types that is neither suppressed nor hidden. It returns
        /// false once the chain runs out, including when the start is null, since null fails the
        /// IFeature test.
        /// </summary>
        public static bool CheckGeometryForCurveFeatures(Feature feature)
        {
            while (feature is IFeature)
            {
                // Both states are read before the type test, so every feature in the chain is
                // queried even when it is not a curve.
                int visibilityState = feature.Visible;                
                bool isSuppressed = feature.IsSuppressed();

                string featTypeName = feature.GetTypeName2();
                if (featTypeName == "ImportedCurve" || featTypeName == "CompositeCurve" || featTypeName == "Helix" || featTypeName == "3DSplineCurve" ||
                    featTypeName == "CurveInFile" || featTypeName == "RefCurve")
                {
                    // A suppressed or hidden curve does not count, and the walk goes on to later
                    // features.
                    if (!isSuppressed && visibilityState == (int)swVisibilityState_e.swVisibilityStateShown)
                    {
                        return true;
                    }
                }
                feature = feature.GetNextFeature();
            }
            return false;
        }
        /// <summary>
        /// Returns one entry per curve feature, keyed by its persistent reference, with the
        /// feature's edges as the value; the out dictionary gets the update stamp under the same
        /// key. Features of any other type are passed over.
        /// </summary>
        public static Dictionary<byte[],List<Object>> ProcessGeometryCurveFeatureEdges(Feature feature, ModelDocExtension modelDocExtension, out Dictionary<byte[],int> virtualWireBodyUpdateStamp )
        {
            // Both dictionaries use the same comparer for their byte-array keys; Add throws if two
            // features yield keys that the comparer treats as equal.
            Dictionary<byte[], List<Object>> wirebodyEdgeDictionary = new Dictionary<byte[], List<Object>>(new SwUtils.CustomComparer());
            virtualWireBodyUpdateStamp = new Dictionary<byte[], int>(new SwUtils.CustomComparer());
            

            while (feature is IFeature)
            {
                switch (feature.GetTypeName2())
                {
                    case "3DSplineCurve":
                    case "Helix":
                    case "CurveInFile":
                    case "RefCurve":
                    case "ImportedCurve":
                        // The persistent reference of the feature itself, not of an edge, becomes
                        // the wire body key.
                        byte[] bytarr = (byte[])modelDocExtension.GetPersistReference3(feature);
                        List<Object> temp3DSplineEdges = Add3DSplineCurveAndHelixEdges(feature);
                        // A spline, helix or similar feature whose child is a composite curve
                        // comes back empty and is skipped here, so its edges are recorded only
                        // under the composite feature and it gets no stamp.
                        if(temp3DSplineEdges.Count > 0)
                        {
                            wirebodyEdgeDictionary.Add(bytarr, temp3DSplineEdges);           
                            virtualWireBodyUpdateStamp.Add(bytarr, feature.GetUpdateStamp());
                        }
                        break;
                    // A composite curve is added even when it has no segments, so its key always
                    // gets a stamp and reaches the associativity pass.
                    case "CompositeCurve":
                        bytarr = (byte[])modelDocExtension.GetPersistReference3(feature);
                        wirebodyEdgeDictionary.Add(bytarr, AddCompositeCurveFeatureEdges(feature));
                        virtualWireBodyUpdateStamp.Add(bytarr, feature.GetUpdateStamp());                        
                        break;
                }                
                feature = feature.GetNextFeature();
            }
            return wirebodyEdgeDictionary;
        }
        /// <summary>
        /// Casts each segment of the reference curve to Edge and keeps the first occurrence of
        /// each, in segment order; a segment that is not an Edge makes the cast throw.
        /// </summary>
        private static List<Object> AddCompositeCurveFeatureEdges(Feature feature)
        {
            List<Object> compositeCurvesedgList = new List<Object>();
            
            IReferenceCurve refCrv = (IReferenceCurve)feature.GetSpecificFeature2();                
            foreach(object sgmt in refCrv.GetSegments())
            {
                Edge virtualWireEdge = (Edge)sgmt;
                if (!compositeCurvesedgList.Contains(virtualWireEdge))
                {
                    compositeCurvesedgList.Add(virtualWireEdge);
                }
            }
            return compositeCurvesedgList;
        }
        /// <summary>
        /// Returns an empty list when the child returned by IGetChildren is a composite curve,
        /// which leaves those edges to AddCompositeCurveFeatureEdges. Otherwise it collects the
        /// feature's own segments as in the composite case, and also returns empty when GetSegments
        /// yields null.
        /// </summary>
        private static List<Object> Add3DSplineCurveAndHelixEdges(Feature feature)
        {
            List<Object> CurvesEdgList = new List<Object>();
           
            IFeature child = feature.IGetChildren();
            if (child == null || child.GetTypeName2() != "CompositeCurve")
            {
                IReferenceCurve crv = (IReferenceCurve)feature.GetSpecificFeature2();
                if (crv.GetSegments() != null)
                {
                    foreach(object crvSegs in crv.GetSegments())
                    {
                        Edge virtualWireEdge = (Edge)crvSegs;
                        if (!CurvesEdgList.Contains(virtualWireEdge))
                        {
                            CurvesEdgList.Add(virtualWireEdge);
                        }
                    }
                }
            }
            return CurvesEdgList;
        }
        /// <summary>
        /// Builds, for each wire body key, the distinct start and end vertices of its edges in edge
        /// order. For two edges that share a point, A-B and B-C, the list is A, B, C. Every value
        /// in the input lists is cast to Edge, so those lists must hold only edges.
        /// </summary>
        public static Dictionary<byte[], List<Object>> ProcessGeometryCurveFeatureVertices(Dictionary<byte[], List<Object>> wirebodyEdgeDictionary)
        {
            Dictionary<byte[], List<Object>> wirebodyVertexDictionary = new Dictionary<byte[], List<Object>>(new SwUtils.CustomComparer());

            List<Object> virtualWireVerticesList = null;
            foreach (byte[] wirebody in wirebodyEdgeDictionary.Keys)
            {
                virtualWireVerticesList = new List<object>();                
                foreach (Edge vWEdge in wirebodyEdgeDictionary[wirebody])
                {
                    Vertex vWVtx = vWEdge.GetStartVertex();
                    if (!virtualWireVerticesList.Contains(vWVtx))
                    {
                        virtualWireVerticesList.Add(vWVtx);
                    }
                    vWVtx = (Vertex)vWEdge.GetEndVertex();
                    if (!virtualWireVerticesList.Contains(vWVtx))
                    {
                        virtualWireVerticesList.Add(vWVtx);
                    }
                }
                // When the key is already present, the new vertices are merged in without
                // duplicates instead of replacing the earlier list.
                if(!wirebodyVertexDictionary.ContainsKey(wirebody))
                {
                    wirebodyVertexDictionary.Add(wirebody, virtualWireVerticesList);
                }
                else
                {
                    foreach (Vertex vec in virtualWireVerticesList)
                    {
                        if(!wirebodyVertexDictionary[wirebody].Contains(vec))
                        {
                            wirebodyVertexDictionary[wirebody].Add(vec);
                        }
                    }
                }
            }
            return wirebodyVertexDictionary;
        }
        /// <summary>
        /// For each wire body, finds its stored AssocBodyMap and decides whether to relabel its
        /// edges and vertices. A body is reprocessed when curveTypefilter is true and a stored edge
        /// no longer resolves, its update stamp has changed, or it was last marked NOT_SHOWN. With
        /// curveTypefilter false, the body is only marked NOT_SHOWN. visibleBodiesCount grows by
        /// one for each body when the filter is true.
        /// </summary>
        public static List<AssocBodyMap> ProcessGeometryCurveFeatureAssociativity( Dictionary<byte[], List<Object>> wirebodyEdgeDictionary, Dictionary<byte[], List<Object>> wirebodyVertexDictionary, AssocGlobalMap assocGlobalMap, ModelDocExtension modelDocExtension, ref int visibleBodiesCount, IComponent2 component, Dictionary<byte[], int> virtualWireBodyUpdateStampDictionary, bool curveTypefilter)
        {            
            bool virtualWireProcessingDone = true;       

            List<AssocBodyMap> modifiedBodyMaps = new List<AssocBodyMap>();

            foreach (byte[] wirebody in wirebodyEdgeDictionary.Keys)
            {              
                AssocBodyMap assocBdyMap = null;
                virtualWireProcessingDone = true;
                // Looks the body up by its key alone, or together with the component when one is
                // given.
                if (component == null)
                {
                    assocBdyMap = assocGlobalMap.getBodyAssocMap(null, null, wirebody, false);
                }
                else
                {
                    assocBdyMap = assocGlobalMap.getBodyAssocMap(null, null, component, wirebody);
                }

                //Matched x persistant id checks
                List<Edge> edgeList = new List<Edge>();                
                List<Vertex> vertexList = new List<Vertex>();
                // Resolves each stored edge's persistent id in the component's document or in the
                // given one. The first id that resolves to null stops the scan and forces
                // reprocessing; entries without an id are skipped.
                PersistentIdList<AssocEntity> perviousEdgeList = assocBdyMap.Edges;
                bool matched = true;
                
                foreach ( AssocEntity x in perviousEdgeList)
                {
                    byte[] pid = x.GetPersistentId();
                    if (pid != null)
                    {
                        IEdge obj = null;
                        int cmd = 0;
                        if (component != null)
                        {
                            obj = ((IModelDoc2)component.GetModelDoc2()).Extension.GetObjectByPersistReference3(pid, out cmd);
                        }
                        else
                        {
                            obj = modelDocExtension.GetObjectByPersistReference3(pid, out cmd);
                        }
                        if (obj == null)
                        {                                                                                        
                            matched = false;
                            break;
                        }
                    }
                }

                //check for edges macthed
                //check that the body timestamp has changed in comparison with virtual wire body
                // also check if the visibility state is not shown (to handel the case in which first geometry has shown several curevs and normal face feature and second geoemtry has what is being unselected)
                // compare the assoc body map timestamp with the new one only in case matched boolean is true.
                if (((matched == false || assocBdyMap.ModelTimeStamp != virtualWireBodyUpdateStampDictionary[wirebody] || assocBdyMap.VisibilityState == (int) VISIBILITY_STATE.NOT_SHOWN )) && curveTypefilter == true)
                {

                        // The stamp indexer throws if the key is missing from
                        // virtualWireBodyUpdateStampDictionary; saving the stamp here lets the
                        // next call compare against it.
                        assocBdyMap.ModelTimeStamp = virtualWireBodyUpdateStampDictionary[wirebody];

                       //Stuff to sync Edge numbers in transient importer and client
                        Dictionary<byte[], int> assocEdgeDict = new Dictionary<byte[], int>(new ByteArrayComparer());
                        Dictionary<byte[], int> assocVexDict = new Dictionary<byte[], int>(new ByteArrayComparer());

                        // A "Dummy" body map contributes no prior labels, so all of its edges and
                        // vertices are treated as new and get fresh labels. Otherwise the helpers
                        // also clear the matched flag of every stored entry, so only entries seen
                        // again in this pass get flagged again.
                        if (assocBdyMap.BodyMinLabelType != "Dummy")
                        {
                            GetWirebodyEdgeIdsAndLabels(assocBdyMap, assocEdgeDict);
                            GetWirebodyVertexIdsAndLabels(assocBdyMap, assocVexDict);
                        }

                        // Reassigns the parameter, so later bodies in this same call also use the
                        // component's document extension.
                        if (component != null)
                        {
                            modelDocExtension = component.GetModelDoc2().Extension;
                        }
                       
                        if (wirebodyEdgeDictionary[wirebody] != null && wirebodyEdgeDictionary[wirebody].Count > 0)
                        {
                            foreach (Object wireedge in wirebodyEdgeDictionary[wirebody])
                            {
                                if (wireedge is Edge)
                                {
                                    edgeList.Add((Edge)(wireedge));
                                    // Only the last helper result survives. Both helpers always
                                    // return false, so any edge or vertex handled here keeps this
                                    // body out of the returned list.
                                    virtualWireProcessingDone = ProcessEdgeAssociativity(assocGlobalMap, modelDocExtension, assocBdyMap, assocEdgeDict, (Edge)(wireedge));
                                }
                            }
                            vertexList = new List<Vertex>();
                            if (wirebodyVertexDictionary[wirebody] != null && wirebodyVertexDictionary[wirebody].Count > 0)
                            {
                                foreach (Object wirevex in wirebodyVertexDictionary[wirebody])
                                {
                                    if (wirevex is Vertex)
                                    {
                                        vertexList.Add((Vertex)wirevex);
                                        virtualWireProcessingDone = ProcessVertexAssociativity( assocGlobalMap, modelDocExtension, assocBdyMap, assocVexDict, (Vertex)wirevex);
                                    }
                                }
                            }
                        }
                        // A reprocessed body ends as HIDDEN, which the NOT_SHOWN test above does
                        // not trigger on.
                        assocBdyMap.VisibilityState = (int)VISIBILITY_STATE.HIDDEN;
                    }                
                else if (curveTypefilter == false)
                {
                    assocBdyMap.VisibilityState = (int)VISIBILITY_STATE.NOT_SHOWN;
                }

                // virtualWireProcessingDone is still true only when the body was not reprocessed
                // or had no edges or vertices to process. In that case every stored edge and
                // vertex is flagged matched before RemoveUnMacthed runs.
                if (virtualWireProcessingDone == true && curveTypefilter == true)
                {
                    if (component == null)
                    {
                        // The body map is fetched again with the same arguments used at the top of
                        // the loop.
                        modifiedBodyMaps.Add(assocGlobalMap.getBodyAssocMap(null, null, wirebody, false));
                    }
                    else
                    {
                        modifiedBodyMaps.Add(assocGlobalMap.getBodyAssocMap(null, null, component, wirebody));
                    }
                    //Set isMatched True for edges and vertices which are processed
                    foreach (AssocEntity vec in assocBdyMap.Edges)
                    {
                        vec.SetIsMatched(true);
                    }
                    foreach (AssocEntity vec in assocBdyMap.Vertices)
                    {
                        vec.SetIsMatched(true);
                    }
                }
                //Remove edges/vertices that have not been touched and if we have a face selection, remove edges that are not in current face
                if (curveTypefilter == true )
                {
                    // Runs for every body when the filter is true, after this pass has set the
                    // matched flags, and then recomputes the body's minimum label.
                    if (assocBdyMap.Edges != null)
                    {
                        assocBdyMap.Edges.RemoveUnMacthed();
                    }

                    if (assocBdyMap.Vertices != null)
                    {
                        assocBdyMap.Vertices.RemoveUnMacthed();
                    }
                    AddBodyMinTypeAndLabelForWirebodies(assocBdyMap);
                    visibleBodiesCount++;
                }                
            }
            return modifiedBodyMaps;
        }
        /// <summary>
        /// Clears the matched flag of each stored vertex and records its label by persistent id; if
        /// two entries share an id, the first label wins.
        /// </summary>
        private static void GetWirebodyVertexIdsAndLabels(AssocBodyMap assocBdyMap, Dictionary<byte[],int> assocVertexDict)
        {
            PersistentIdList<AssocEntity> pervVertices = assocBdyMap.Vertices;
            if (pervVertices != null && pervVertices.Count != 0)
            {
                foreach (AssocEntity assEnty in assocBdyMap.Vertices)
                {
                    assEnty.SetIsMatched(false);
                    if (!assocVertexDict.ContainsKey(assEnty.GetPersistentId()))
                    {
                        assocVertexDict.Add(assEnty.GetPersistentId(), assEnty.Label);
                    }
                }
            }
        }
        /// <summary>
        /// Edge counterpart of GetWirebodyVertexIdsAndLabels, with the same first-wins rule for
        /// repeated ids and the same clearing of matched flags.
        /// </summary>
        private static void GetWirebodyEdgeIdsAndLabels(AssocBodyMap assocBdyMap, Dictionary<byte[], int> assocEdgeDict)
        {
            PersistentIdList<AssocEntity> pervEdges = assocBdyMap.Edges;
            if (pervEdges != null && pervEdges.Count != 0)
            {
                foreach (AssocEntity assEnty in assocBdyMap.Edges)
                {
                    assEnty.SetIsMatched(false);
                    if (!assocEdgeDict.ContainsKey(assEnty.GetPersistentId()))
                    {
                        assocEdgeDict.Add(assEnty.GetPersistentId(), assEnty.Label);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the body's minimum-label type and value from its vertices when it has any, else
        /// from its edges. Vertex labels 12, 7 and 9 give type "Vertex" and label 7. With no
        /// vertices and no edges, the type becomes "Edge" and BodyMinLabel keeps its old value.
        /// </summary>
        private static void AddBodyMinTypeAndLabelForWirebodies(AssocBodyMap assocBdyMap)
        {
            List<int> visibleCurvesList = new List<int>();
            if (assocBdyMap.Vertices.Count != 0)
            {
                assocBdyMap.BodyMinLabelType = "Vertex";

                foreach (AssocEntity assEnty in assocBdyMap.Vertices)
                {
                    visibleCurvesList.Add(assEnty.Label);
                }
                if (visibleCurvesList.Count() > 0)
                {
                    assocBdyMap.BodyMinLabel = visibleCurvesList.Min();
                }

            }
            else
            {
                assocBdyMap.BodyMinLabelType = "Edge";

                foreach (AssocEntity assEnty in assocBdyMap.Edges)
                {
                    visibleCurvesList.Add(assEnty.Label);
                }
                if (visibleCurvesList.Count() > 0)
                {
                    assocBdyMap.BodyMinLabel = visibleCurvesList.Min();
                }
            }
        }
        /// <summary>
        /// Names a vertex either from the shared label counter or from its stored label, and flags
        /// the matching entry; it returns false on both paths.
        /// </summary>
        private static bool ProcessVertexAssociativity( AssocGlobalMap assocGlobalMap, ModelDocExtension modelDocExtension, AssocBodyMap assocBdyMap, Dictionary<byte[],int> assocVertexDict, Vertex vertex)
        {
            bool virtualWireProcessingDone = true;
            byte[] virtualWireVertexPersistId = modelDocExtension.GetPersistReference3((IEntity)vertex);
            // The counter advances on every call, even for a known vertex whose new entity is then
            // discarded. With nextAvailableLabel at 40, a known vertex still moves it to 41, and
            // the next new vertex gets label 42.
            AssocEntity sketchPointEntity = new AssocEntity( virtualWireVertexPersistId, ++assocGlobalMap.nextAvailableLabel);              
            // A new vertex is named "RENNETOR <new label> -1". A known vertex is named with its
            // stored label twice, for example "RENNETOR 12 12", so the second number shows whether
            // the label was carried over.
            if (!assocVertexDict.ContainsKey(virtualWireVertexPersistId))
            {
                ((IEntity)vertex).ModelName = String.Format("RENNETOR {0} {1}", sketchPointEntity.Label, -1);
                // The new entry is stored already flagged matched, so it counts as seen in this
                // pass.
                sketchPointEntity.SetIsMatched(true);
                assocBdyMap.Vertices.Add(sketchPointEntity);
                virtualWireProcessingDone = false;
            }
            else
            {
                ((IEntity)vertex).ModelName = String.Format("RENNETOR {0} {1}", assocVertexDict[virtualWireVertexPersistId], assocVertexDict[virtualWireVertexPersistId]);                
                // Retrieve looks the entry up by the id found in assocVertexDict, so that id must
                // still be in the body's vertex list.
                assocBdyMap.Vertices.Retrieve(virtualWireVertexPersistId).SetIsMatched(true);
                virtualWireProcessingDone = false;
            }
            return virtualWireProcessingDone;
        }
        /// <summary>
        /// Applies the steps of ProcessVertexAssociativity to an edge and the body's edge list. It
        /// also advances the label counter on every call and returns false on both paths.
        /// </summary>
        private static bool ProcessEdgeAssociativity(AssocGlobalMap assocGlobalMap, ModelDocExtension modelDocExtension, AssocBodyMap assocBdyMap, Dictionary<byte[], int> assocEdgeDict, Edge edge)
        {
            bool virtualWireProcessingDone = true;

            byte[] virtualWireEdgePersistId = modelDocExtension.GetPersistReference3((IEntity)edge);
            AssocEntity virtualWireEdgeEntity = new AssocEntity( virtualWireEdgePersistId, ++assocGlobalMap.nextAvailableLabel);              
            // A persistent id absent from the stored labels means a new edge, which gets the
            // freshly drawn label and -1 as its second number.
            if (!assocEdgeDict.ContainsKey(virtualWireEdgePersistId))
            {
                ((IEntity)edge).ModelName = String.Format("RENNETOR {0} {1}", virtualWireEdgeEntity.Label, -1);
                virtualWireEdgeEntity.SetIsMatched(true);
                assocBdyMap.Edges.Add(virtualWireEdgeEntity);
                virtualWireProcessingDone = false;
            }
            else
            {
                ((IEntity)edge).ModelName = String.Format("RENNETOR {0} {1}", assocEdgeDict[virtualWireEdgePersistId], assocEdgeDict[virtualWireEdgePersistId]);
                // A known edge keeps its stored label; the entity built above with the fresh label
                // is not used.
                assocBdyMap.Edges.Retrieve(virtualWireEdgePersistId).SetIsMatched(true);
                virtualWireProcessingDone = false;
            }
            return virtualWireProcessingDone;
        }
    }
}
