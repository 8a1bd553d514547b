using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// An object which handles the mapping of SelectionEntity tuples to Geometry-specific objects
    ///   Example:
    ///     { (0, 1) -> Solid Body }, { (0, 2) -> Sheet Body }, { (1, 1) -> Face }, { (2, 2) -> Edge }, {(3, 1) -> Vertex }
    /// </summary>
    class SelectionEntityMap
    {
        /// <summary>
        /// Represents a single feature inserted by import
        /// </summary>
        class ImportObject
        {
            public string ObjectType { get; set; }

            /// <summary>
            /// Both arrays are indexed by dimension: 0 vertices, 1 edges, 2 faces, 3 bodies. For
            /// each dimension, ObjectIds[d][i] is the number of GeometryObjects[d][i], so the two
            /// lists must always grow together.
            /// </summary>
            public List<object>[] GeometryObjects;
            public List<int>[] ObjectIds;

            public ImportObject()
            {
                GeometryObjects = new List<object>[] { new List<object>(), new List<object>(), new List<object>(), new List<object>() };
                ObjectIds = new List<int>[] { new List<int>(), new List<int>(), new List<int>(), new List<int>() };
            }
        }

        private List<ImportObject> _importObjectList;
        private Dictionary<Tuple<int, int>, Object> _geometryMapping;
        private Dictionary<Object, Tuple<int, int>> _reversedGeometryMapping;

        private bool _mapCalculated = false;

        public HashSet<IVertex> CurveVertices { get; private set; }
        public IBody2 CurveBody { get; private set; }
        public bool isNewFeatureCurve { get; private set; }

        public SelectionEntityMap()
        {
            Clear();
        }

        public Object GetObject(Tuple<int, int> key)
        {
            if (!_mapCalculated)
            {
                CalculateSelectionMap();
            }
            // The dictionary indexer throws KeyNotFoundException for a number that was never
            // mapped.
            return _geometryMapping[key];
        }

        public Tuple<int, int> GetKey(Object entity)
        {
            if (!_mapCalculated)
            {
                CalculateSelectionMap();
            }
            return _reversedGeometryMapping[entity];
        }

        public void Clear()
        {
            _importObjectList = new List<ImportObject>();
            _geometryMapping = new Dictionary<Tuple<int, int>, Object>();
            _reversedGeometryMapping = new Dictionary<Object, Tuple<int, int>>();
            _mapCalculated = false;
        }
        
        public void CalculateSelectionMap()
        {
            // With no imports the map stays uncalculated, and each lookup retries and then throws
            // KeyNotFoundException.
            if (_importObjectList.Count == 0)
            {
                return;
            }

            // Offsets are only applied when every import numbers its faces, edges and vertices
            // from 1. Otherwise the ids are taken as already distinct and used unchanged.
            bool CheckForConflicts = DetectConflicts(_importObjectList);

            Tuple<int, int> Key;

            // Offsets grow by each object's entity count, not its highest id. With conflicts, if
            // the first import has faces 1..6 and the second has faces 1..4, the second's faces
            // get keys (2,7)..(2,10).
            int[] CurrentOffset = { 0, 0, 0, 0 };

            foreach (ImportObject importObj in _importObjectList)
            {
                for(int entDim = 0; entDim < 4; entDim++)
                {
                    for (int entIndex = 0; entIndex < importObj.ObjectIds[entDim].Count; entIndex++)
                    {
                        Key = new Tuple<int, int>(entDim, importObj.ObjectIds[entDim][entIndex] + CurrentOffset[entDim]);
                        // If a key or an object is already mapped, the earlier import keeps it and
                        // the later entry is dropped, so both dictionaries stay exact inverses.
                        if (_geometryMapping.ContainsKey(Key))
                        {
                            continue;
                        }
                        if (_reversedGeometryMapping.ContainsKey(importObj.GeometryObjects[entDim][entIndex]))
                        {
                            continue;
                        }

                        _geometryMapping.Add(Key, importObj.GeometryObjects[entDim][entIndex]);
                        _reversedGeometryMapping.Add(importObj.GeometryObjects[entDim][entIndex], Key);
                    }
                    // add to the offset after finishing object's entity map
                    if(CheckForConflicts)
                        CurrentOffset[entDim] += importObj.ObjectIds[entDim].Count;
                }
            }
            _mapCalculated = true;
        }


        // There cannot be any conflicts between the imported solid and sheet bodies if there aren't any curve objects in the import list.
        // All the curves are imported as a single object, so conflicts can only occur between objects of the same dimension if there is at least one curve (i.e. if there is more than one object).
        private bool DetectConflicts(List<ImportObject> objList)
        {

            if (objList.Count <= 1)
            {
                return false;
            }

            foreach (ImportObject importObj in objList)
            {
                // Dimension 3, the bodies, is not checked. A single non-empty list whose smallest
                // id is not 1 turns offsetting off for every import.
                if (importObj.ObjectIds[2].Count > 0 && importObj.ObjectIds[2].Min() != 1)
                {
                    return false;
                }
                if (importObj.ObjectIds[1].Count > 0 && importObj.ObjectIds[1].Min() != 1)
                {
                    return false;
                }
                if (importObj.ObjectIds[0].Count > 0 && importObj.ObjectIds[0].Min() != 1)
                {
                    return false;
                }
            }
            return true;
        }

        public void AddFeature(IFeature ImportedFeat)
        {
            IBody2 bodyEnt = (IBody2)ImportedFeat.GetBody();

            ImportObject newEnt = new ImportObject();

            // A feature without a body is treated as a reference curve. The cast throws if the
            // specific feature is something else.
            if (bodyEnt == null)
            {
                newEnt.ObjectType = "curve";
                // This flag describes only the most recently added feature.
                isNewFeatureCurve = true;

                // This is reset for each curve feature, so deduplication never spans two curve
                // imports.
                CurveVertices = new HashSet<IVertex>();

                object[] CurveSegments = (object[])((IReferenceCurve)ImportedFeat.GetSpecificFeature2()).GetSegments();

                // The Logic for this might seem a bit odd. All curves in the 3DSketch are imported as one object
                // so there is just one wire body per each (unsuppressed) 3DSketch feature. Because of this whatever
                // curves are in the sketch are actually annonymous edges of this body. To try to enter them in the 
                // same way as they appear in the client, start by converting the object to a wirebody and iterate
                // through the edges of this particular body and all the edges of this object.
                // Each entity is added to the list of geometry objects and the model names (which only exist when a part
                // is in a file so we need both) are added to the list of object ids.
                // The model name string is always of the format "i E", where i corresponds to the index of the edge (or face, vertex, etc),
                // and E is the single character identifier of that entity, so split the string at the space and add the correct values
                // to the lists. Because these are all actually the same edge just with different WireBodies, the starting/ending vertices
                // will aslo include these attributes (their ModelNames), so we need to check that they don't already exist in the list.
                // The trick here is to use the ending vertices hashtable as indication to whether or not we've already added a given vertex to 
                // the underlying lists. As they are all actual IVertex objects, there's no duplicates in the Hashtable.

                foreach (IEdge edge in CurveSegments)
                {
                    // After the loop this holds only the wire body of the last segment.
                    this.CurveBody = edge.CreateWireBody();

                    object[] ImportedElements = (object[])this.CurveBody.GetEdges();

                    string[] ModelNameSegments = (edge as IEntity).ModelName.Split(' ');
                    // Only the index before the space is kept. Int32.Parse throws if it is not
                    // numeric.
                    newEnt.ObjectIds[1].Add(Int32.Parse(ModelNameSegments[0]));
                    // The stored edge comes from the new wire body, not from the sketch edge. Its
                    // model name is still taken from the sketch edge.
                    newEnt.GeometryObjects[1].Add(ImportedElements[0]);

                    object StartVert = (IVertex)edge.GetStartVertex();
                    // Vertices are deduplicated by the sketch vertex, so a vertex shared by two
                    // segments is recorded once, taken from the first segment's wire edge.
                    if (CurveVertices.Add((IVertex)StartVert))
                    {
                        ModelNameSegments = (StartVert as IEntity).ModelName.Split(' ');
                        object VertEnt = (ImportedElements[0] as Edge).GetStartVertex();
                        newEnt.ObjectIds[0].Add(Int32.Parse(ModelNameSegments[0]));
                        newEnt.GeometryObjects[0].Add(VertEnt);
                    }
                    object EndVert = (IVertex)edge.GetEndVertex();
                    if (CurveVertices.Add((IVertex)EndVert))
                    {
                        ModelNameSegments = (EndVert as IEntity).ModelName.Split(' ');
                        object VertEnt = (ImportedElements[0] as Edge).GetEndVertex();
                        newEnt.ObjectIds[0].Add(Int32.Parse(ModelNameSegments[0]));
                        newEnt.GeometryObjects[0].Add(VertEnt);
                    }
                }
                // The curve feature is suppressed only after all its segments are recorded.
                ImportedFeat.SetSuppression((int)swFeatureSuppressionAction_e.swSuppressFeature);
            }
            else
            {
                isNewFeatureCurve = false;

                IEntity firstFace = bodyEnt.GetFirstFace() as IEntity;

                string[] ModelNameSegments = firstFace.ModelName.Split(' ');

                if (bodyEnt.GetType() == (int)swBodyType_e.swSheetBody)
                {
                    newEnt.ObjectType = "sheet";
                }
                else
                {
                    newEnt.ObjectType = "solid";

                    // The body number is the second part of the first face's model name. Sheet
                    // bodies get no dimension-3 entry.
                    newEnt.ObjectIds[3].Add(Int32.Parse(ModelNameSegments[1]));
                    newEnt.GeometryObjects[3].Add(bodyEnt);
                }
                foreach (IFace2 face in (object[])bodyEnt.GetFaces())
                {
                    ModelNameSegments = (face as IEntity).ModelName.Split(' ');
                    newEnt.ObjectIds[2].Add(Int32.Parse(ModelNameSegments[0]));
                    newEnt.GeometryObjects[2].Add(face);
                }

                foreach (IEdge edge in (object[])bodyEnt.GetEdges())
                {
                    ModelNameSegments = (edge as IEntity).ModelName.Split(' ');
                    newEnt.ObjectIds[1].Add(Int32.Parse(ModelNameSegments[0]));
                    newEnt.GeometryObjects[1].Add(edge);
                }

                object[] Vertices = (object[])bodyEnt.GetVertices();

                if (Vertices != null) // For some reason, imports of wire bodies create vertices objects which GetVertices() can't pick up.
                {
                    foreach (IVertex vert in Vertices)
                    {
                        ModelNameSegments = (vert as IEntity).ModelName.Split(' ');
                        newEnt.ObjectIds[0].Add(Int32.Parse(ModelNameSegments[0]));
                        newEnt.GeometryObjects[0].Add(vert);
                    }
                }
            }
            _importObjectList.Add(newEnt);
            _mapCalculated = false;
        }
    }
}
