/*
 * Keeps a serializable map from SOLIDWORKS persistent references to labelled geometry, so labels
 * can be carried from one sync to the next. AssocGlobalMap holds one AssocBodyMap per body or
 * wireframe, and each AssocBodyMap holds AssocEntity lists for faces, edges and vertices. Entries
 * are found first by a byte match on the stored reference and then, where allowed, by resolving
 * each stored reference back to a live object. Every successful lookup marks its entry as matched.
 * _isMatched is not serialized, so entries loaded from storage start unmatched, and
 * removeUnMatchedBodyMaps drops every entry that no lookup has touched since loading.
 */
using Rennetor.LiveLink.Associativity;
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using score = Rennetor.LiveLink.Associativity;

namespace Rennetor.ComAddIn.ZalviTia
{
    [Serializable()]
    public class AssocGlobalMap
    {
        private PersistentIdList<AssocBodyMap> _assocBodyMaps;
        private Boolean _containsAssyFeatures;
        public int nextAvailableLabel { get; set; }

        public Boolean ContainsAssyFeatures { get => _containsAssyFeatures; set => _containsAssyFeatures = value; }

        public int getBodyMapCount()
        {
            return _assocBodyMaps.Count;
        }

        public AssocGlobalMap()
        {
            this.nextAvailableLabel = 0;
            ContainsAssyFeatures = false;
            _assocBodyMaps = new PersistentIdList<AssocBodyMap> { };
        }

        /// <summary>
        /// For a body, the order is: exact reference match, then (only when initializeAssocData is
        /// false) live-object resolution, and otherwise a new map. For a null body, wireframeId is
        /// the only key. Passing true skips the slower resolution, so a body whose reference bytes
        /// changed gets a new, empty map.
        /// </summary>
        public AssocBodyMap getBodyAssocMap(IBody2 ibody2, ModelDocExtension modelDocExtension, Byte[] wireframeId, bool initializeAssocData)
        {
            if (ibody2 != null)
            {
                byte[] bodyPersistId = modelDocExtension.GetPersistReference3(ibody2);
                AssocBodyMap assocBodyMap = this._assocBodyMaps.Retrieve(bodyPersistId);
                if (assocBodyMap != null)
                {
                    return assocBodyMap;
                }
                else if (!initializeAssocData)
                {
                    // On a hit this also overwrites the entry's stored reference with the body's
                    // current one, so the next byte match succeeds.
                    assocBodyMap = this._assocBodyMaps.Retrieve(ibody2, modelDocExtension);
                    if (assocBodyMap != null)
                    {
                        return assocBodyMap;
                    }
                }
                // A new map is added as matched and VisibleInCurrentSync, so it survives the next
                // removeUnMatchedBodyMaps.
                assocBodyMap = new AssocBodyMap(bodyPersistId);
                this._assocBodyMaps.Add(assocBodyMap);
                return assocBodyMap;
            }
            else
            {
                // Wireframe entries are matched only on their exact bytes; there is no live-object
                // fallback here.
                AssocBodyMap assocBodyMap = this._assocBodyMaps.Retrieve(wireframeId);
                if (assocBodyMap != null)
                {
                    return assocBodyMap;
                }
                assocBodyMap = new AssocBodyMap(wireframeId);
                this._assocBodyMaps.Add(assocBodyMap);
                return assocBodyMap;
            }
        }

        /// <summary>
        /// Unlike the other overload, this one always tries live-object resolution, and it records
        /// the component's transform on new maps.
        /// </summary>
        public AssocBodyMap getBodyAssocMap(IBody2 ibody2, ModelDocExtension modelDocExtension, IComponent2 component, Byte[] wireframeId)
        {
            if (ibody2 != null)
            {
                byte[] bodyPersistId = modelDocExtension.GetPersistReference3(ibody2);
                AssocBodyMap assocBodyMap = this._assocBodyMaps.Retrieve(bodyPersistId);
                if (assocBodyMap != null)
                {
                    return assocBodyMap;
                }
                assocBodyMap = this._assocBodyMaps.Retrieve(ibody2, modelDocExtension);
                if (assocBodyMap != null)
                {
                    return assocBodyMap;
                }

                assocBodyMap = new AssocBodyMap(bodyPersistId);
                if (component != null)
                {
                    // The transform is recorded only when the map is created; maps that are found
                    // again keep the transform they already have.
                    assocBodyMap.ComponentTransform = component.Transform2.ArrayData;
                }
                this._assocBodyMaps.Add(assocBodyMap);
                return assocBodyMap;
            }
            else
            {
                AssocBodyMap assocBodyMap = this._assocBodyMaps.Retrieve(wireframeId);
                if (assocBodyMap != null)
                {
                    return assocBodyMap;
                }
                assocBodyMap = new AssocBodyMap(wireframeId);
                this._assocBodyMaps.Add(assocBodyMap);
                return assocBodyMap;
            }
        }

        /// <summary>
        /// Call only after all lookups for the current sync, or maps that are still valid but have
        /// not been looked up yet are lost.
        /// </summary>
        public void removeUnMatchedBodyMaps()
        {
            this._assocBodyMaps.RemoveUnMacthed();
        }

        public int getBodyCount()
        {
            return this._assocBodyMaps.Count;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _assocBodyMaps.GetEnumerator();
        }
    }

    [Serializable()]
    public abstract class PersistentIdAssocBase : IKeyPersistentId
    {
        /// <summary>
        /// Not serialized, so after deserialization it holds its default false until a Retrieve
        /// sets it.
        /// </summary>
        [NonSerialized()]
        private Boolean _isMatched;
        private byte[] _persistentId;

        protected PersistentIdAssocBase(Byte[] persistentId)
        {
            _persistentId = persistentId;
            // Entries created in the running session count as matched at once.
            _isMatched = true;
        }

        public byte[] GetPersistentId()
        {
            return _persistentId;
        }

        public void SetPersistentId(byte[] persistentId)
        {
            _persistentId = persistentId;
        }

        public Boolean GetIsMatched()
        {
            return _isMatched;
        }

        public void SetIsMatched(bool isMatched)
        {
            _isMatched = isMatched;
        }
    }

    [Serializable()]
    public class AssocEntity : PersistentIdAssocBase
    {
        public int Label { get; set; }

        public AssocEntity(Byte[] persistentId, int label) : base(persistentId)
        {
            Label = label;
        }
    }

    [Serializable()]
    public class AssocBodyMap : PersistentIdAssocBase
    {
        /// <summary>
        /// Starts at Int32.MinValue, so any stored timestamp compares greater than an unset one.
        /// </summary>
        private int _modelTimeStamp;
        /// <summary>
        /// Holds a VisibilityTypes value as an int.
        /// </summary>
        private int _visibilityState;

        public enum VisibilityTypes { NotVisibleInLastSync, VisibleInLastSync, VisibleInCurrentSync };

        public PersistentIdList<AssocEntity> Faces { get; set; }
        public PersistentIdList<AssocEntity> Edges { get; set; }
        public PersistentIdList<AssocEntity> Vertices { get; set; }
        public int BodyMinLabel { get; set; }
        public string BodyMinLabelType { get; set; }
        public double[] ComponentTransform { get; set; }

        public int ModelTimeStamp { get => _modelTimeStamp; set => _modelTimeStamp = value; }

        public int VisibilityState { get => _visibilityState; set => _visibilityState = value; }

        /// <summary>
        /// Runs as the object is being saved and changes the live object: VisibleInCurrentSync
        /// becomes VisibleInLastSync, and every other state becomes NotVisibleInLastSync. A map
        /// saved twice without being set visible again therefore ends up NotVisibleInLastSync.
        /// </summary>
        [OnSerializing]
        private void updateVisibilityState(StreamingContext context)
        {
            if (this._visibilityState == (int)VisibilityTypes.VisibleInCurrentSync)
            {
                this._visibilityState = (int)VisibilityTypes.VisibleInLastSync;
                return;
            }
            this._visibilityState = (int)VisibilityTypes.NotVisibleInLastSync;
        }

        public int getVisibilityState()
        {
            return VisibilityState;
        }

        public void setVisibility(int visibility)
        {
            VisibilityState = visibility;
        }

        public AssocBodyMap(Byte[] persistentId) : base(persistentId)
        {
            Faces = new PersistentIdList<AssocEntity> { };
            Edges = new PersistentIdList<AssocEntity> { };
            Vertices = new PersistentIdList<AssocEntity> { };
            BodyMinLabel = 0;
            this.ModelTimeStamp = Int32.MinValue;
            // Placeholder type until a real minimum label is assigned.
            BodyMinLabelType = "Dummy";
            ComponentTransform = null;
            this._visibilityState = (int)VisibilityTypes.VisibleInCurrentSync;
        }
    }

    [Serializable()]
    public class PersistentIdList<T>
    {
        private List<T> _refList;

        public PersistentIdList()
        {
            _refList = new List<T>();
        }

        public int Count
        {
            get { return this._refList.Count; }
        }

        /// <summary>
        /// Linear search in which the first match wins; on a miss it returns default(T), which is
        /// null for these classes. T must implement IKeyPersistentId, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public T Retrieve(byte[] persistentId)
        {
            foreach (T curFeature in _refList)
            {
                IKeyPersistentId curRef = (IKeyPersistentId)curFeature;
                if (AssocHelper.referenceMatches(persistentId, curRef.GetPersistentId()))
                {
                    curRef.SetIsMatched(true);
                    return (T)curRef;
                }
            }
            return default(T);
        }

        public T Retrieve(Object geomObject, ModelDocExtension modelDocExtension)
        {
            int pErrors;
            foreach (T curFeature in _refList)
            {
                IKeyPersistentId curRef = (IKeyPersistentId)curFeature;
                // Makes one SOLIDWORKS call per stored entry; the error code is not checked, and a
                // null result just moves on to the next entry.
                Object swObject2 = modelDocExtension.GetObjectByPersistReference3(curRef.GetPersistentId(), out pErrors);
                if (swObject2 != null && swObject2.Equals(geomObject))
                {
                    // The reference is taken from the live object, so the stored bytes are
                    // refreshed to their current form.
                    byte[] persistReference3 = modelDocExtension.GetPersistReference3(geomObject);
                    curRef.SetPersistentId(persistReference3);
                    curRef.SetIsMatched(true);
                    return (T)curRef;
                }
            }
            return default(T);
        }

        public int RemoveUnMacthed()
        {
            // Unmatched entries are collected first, because removing from _refList while
            // enumerating it would throw InvalidOperationException.
            List<T> unmatchedRefs = new List<T> { };

            foreach (T currAssocFeature in this._refList)
            {
                if (!((IKeyPersistentId)currAssocFeature).GetIsMatched())
                {
                    unmatchedRefs.Add(currAssocFeature);
                }
            }

            if (unmatchedRefs.Count > 0)
            {
                foreach (T unMatchRef in unmatchedRefs)
                {
                    this._refList.Remove(unMatchRef);
                }
            }
            // Returns how many entries were removed; 0 when everything was matched.
            return unmatchedRefs.Count;
        }

        public void Add(T refToAdd)
        {
            this._refList.Add(refToAdd);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _refList.GetEnumerator();
        }
    }
}
