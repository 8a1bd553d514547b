/*
 * Gathers the live geometry of bodies, grouped by persistent reference. Each GeomBodyMap records
 * one body plus its faces, edges and vertices, and clears each entity's ModelName as it does so.
 * GeomComponentMap collects these for one component, or for none when Component is null. Adding a
 * map whose reference bytes match one already held merges its lists into that existing map, so the
 * count reflects distinct references rather than bodies.
 */
using Rennetor.LiveLink;
using Rennetor.LiveLink.Associativity;
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;

namespace Rennetor.ComAddIn.ZalviTia
{
    public class GeomComponentMap : IEnumerable<GeomBodyMap>
    {
        /// <summary>
        /// Holds one entry per distinct persistent reference, as enforced by Add.
        /// </summary>
        private List<GeomBodyMap> _geomBodyMaps;

        public IComponent2 Component
        {
            get;
            set;
        }

        public GeomComponentMap()
        {
            _geomBodyMaps = new List<GeomBodyMap>();
            Component = null;
        }

        public GeomComponentMap(IComponent2 comp)
        {
            _geomBodyMaps = new List<GeomBodyMap>();
            Component = comp;
        }

        /// <summary>
        /// The first existing map with a matching reference absorbs the new map's lists and the new
        /// map itself is dropped; otherwise the new map is appended. Each Add is linear in the
        /// number of maps.
        /// </summary>
        public void Add(GeomBodyMap geomBodyMap)
        {
            foreach (GeomBodyMap bodyMap in _geomBodyMaps)
            {
                if (AssocHelper.referenceMatches(geomBodyMap.PersistentId, bodyMap.PersistentId))
                {
                    bodyMap.Add(geomBodyMap);
                    return;
                }
            }
            _geomBodyMaps.Add(geomBodyMap);
        }

        public IEnumerator<GeomBodyMap> GetEnumerator()
        {
            return _geomBodyMaps.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public int getBodyCount()
        {
            return _geomBodyMaps.Count;
        }
    }

    public class GeomBodyMap
    {
        public byte[] PersistentId
        {
            get;
            set;
        }
        public List<Object> bodies
        {
            get;
            set;
        }
        public List<Object> face2s
        {
            get;
            set;
        }
        public List<Object> edges
        {
            get;
            set;
        }
        public List<Object> vertices
        {
            get;
            set;
        }

        /// <summary>
        /// The body is always the first item in bodies; faces, edges and vertices follow in the
        /// order SOLIDWORKS returns them.
        /// </summary>
        public GeomBodyMap(IBody2 iBody2, byte[] persistentId)
        {
            this.PersistentId = persistentId;
            bodies = new List<object>();
            face2s = new List<object>();
            edges = new List<object>();
            vertices = new List<object>();
            bodies.Add(iBody2);

            //The purpose of this reset otherwise a selected object Model property is left around with 
            //whatever it was last set. A typical case is : if the body was previously edited inside assembly context
            //it will have a set Model property that is the assembly , then since we know this is body based we don't
            //really care about assembly or component object these can be reset.
            Object[] swFaces = iBody2.GetFaces();
            // A null array leaves that list empty rather than failing.
            if (swFaces != null)
            {
                foreach (IEntity swFace in swFaces)
                {
                    swFace.ModelName = String.Empty;
                    face2s.Add(swFace);
                }
            }

            Object[] swEdges = iBody2.GetEdges();
            if (swEdges != null)
            {
                foreach (IEntity swEdge in swEdges)
                {
                    swEdge.ModelName = String.Empty;
                    edges.Add(swEdge);
                }
            }

            Object[] swVertices = iBody2.GetVertices();
            if (swVertices != null)
            {
                foreach (IEntity swVertex in swVertices)
                {
                    swVertex.ModelName = String.Empty;
                    vertices.Add(swVertex);
                }
            }
        }

        /// <summary>
        /// Appends in order without removing duplicates, so merging the same map twice repeats its
        /// entities.
        /// </summary>
        public void Add(GeomBodyMap geomBodyMap)
        {
            bodies.AddRange(geomBodyMap.bodies);
            face2s.AddRange(geomBodyMap.face2s);
            edges.AddRange(geomBodyMap.edges);
            vertices.AddRange(geomBodyMap.vertices);
        }
    }
}
