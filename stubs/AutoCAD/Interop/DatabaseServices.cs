// Stands in for AutoCAD's Autodesk.AutoCAD.DatabaseServices namespace: the drawing database held in
// memory (model space, block definitions, 3D solids, regions, bodies, surfaces with face and edge
// colours, block references), its transactions and Body.AcisOut.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }
    public enum MeasurementValue { English, Metric }
    public enum SubentityType { Face = 1, Edge = 2 }

    public sealed class SecurityParameters { }

    public struct Handle
    {
        private readonly long _value;
        internal Handle(long value) { _value = value; }
        public override string ToString() { return _value.ToString("X"); }
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject obj) { Object = obj; }
        internal DBObject Object { get; }
        public RXClass ObjectClass => RXObject.GetClass(Object.GetType());
    }

    /// <summary>IndexPtr counts from 1, faces and edges each on their own.</summary>
    public struct SubentityId
    {
        internal SubentityId(SubentityType type, IntPtr index) { Type = type; IndexPtr = index; }
        internal SubentityType Type { get; }
        public IntPtr IndexPtr { get; }
    }

    public class DBObject : RXObject
    {
        public Handle Handle { get; internal set; }
        public bool IsWriteEnabled { get; internal set; }
        public void UpgradeOpen() { IsWriteEnabled = true; }

        /// <summary>What a transaction keeps to put the object back when it is not committed.</summary>
        internal virtual object SaveState() { return null; }
        internal virtual void RestoreState(object state) { }
    }

    public class Entity : DBObject
    {
        internal List<Color> Faces = new List<Color>();
        internal List<Color> Edges = new List<Color>();

        /// <summary>
        /// Sets the colour whether or not the entity is open for write, unlike AutoCAD, which
        /// throws eNotOpenForWrite when a colour is set on an entity not open for write.
        /// </summary>
        public void SetSubentityColor(SubentityId subentityId, Color color) { Colors(subentityId)[(int)subentityId.IndexPtr - 1] = color; }
        public Color GetSubentityColor(SubentityId subentityId) { return Colors(subentityId)[(int)subentityId.IndexPtr - 1]; }
        private List<Color> Colors(SubentityId id) { return id.Type == SubentityType.Face ? Faces : Edges; }

        internal override object SaveState() { return new[] { new List<Color>(Faces), new List<Color>(Edges) }; }
        internal override void RestoreState(object state)
        {
            Faces = ((List<Color>[])state)[0];
            Edges = ((List<Color>[])state)[1];
        }
    }

    public class Solid3d : Entity { }
    public class Region : Entity { }
    public class Surface : Entity { }

    public class Body : Entity
    {
        /// <summary>
        /// No geometry kernel here: writes a plain text placeholder that lists the bodies given, one
        /// line each with kind, handle and face and edge counts.
        /// </summary>
        public static void AcisOut(string fileName, DBObjectCollection entities)
        {
            using (StreamWriter w = new StreamWriter(fileName))
            {
                w.WriteLine("# AutoCAD stand-in: placeholder for the ACIS (.sat) data of these bodies");
                foreach (DBObject o in entities)
                {
                    Entity e = (Entity)o;
                    w.WriteLine("{0} {1} faces {2} edges {3}", DrawingFile.KindOf(e), e.Handle, e.Faces.Count, e.Edges.Count);
                }
            }
        }
    }

    public class BlockReference : Entity
    {
        public ObjectId BlockTableRecord { get; internal set; }
        public Matrix3d BlockTransform { get; internal set; }
    }

    /// <summary>Model space or a block definition: its entities in order.</summary>
    public class BlockTableRecord : DBObject, IEnumerable
    {
        internal string Name;
        internal List<Entity> Entities = new List<Entity>();
        internal AssocNetwork Network;

        public IEnumerator GetEnumerator()
        {
            foreach (Entity e in Entities)
                yield return new ObjectId(e);
        }
    }

    public class DBObjectCollection : IEnumerable
    {
        private readonly List<DBObject> _items = new List<DBObject>();
        public void Add(DBObject value) { _items.Add(value); }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public sealed class Database
    {
        internal BlockTableRecord ModelSpace = new BlockTableRecord { Name = "*Model_Space" };
        internal List<BlockTableRecord> Blocks = new List<BlockTableRecord>();

        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public MeasurementValue Measurement { get; internal set; } = MeasurementValue.Metric;
        /// <summary>
        /// In this stub this is always model space, unlike AutoCAD, where it is the current space,
        /// which can be a paper space layout.
        /// </summary>
        public ObjectId CurrentSpaceId => new ObjectId(ModelSpace);

        /// <summary>
        /// This stub ignores the security parameters and writes its own plain text drawing format,
        /// whereas AutoCAD writes a DWG file.
        /// </summary>
        public void SaveAs(string fileName, SecurityParameters security) { DrawingFile.Write(this, fileName); }
    }

    public sealed class TransactionManager
    {
        internal readonly List<Transaction> Open = new List<Transaction>();

        public Transaction StartTransaction()
        {
            Transaction t = new Transaction(this);
            Open.Add(t);
            return t;
        }
    }

    /// <summary>
    /// Keeps the state of each object it opens; without Commit the objects are put back. A nested
    /// transaction's commit hands its kept states to the enclosing one, as in AutoCAD.
    /// </summary>
    public sealed class Transaction : IDisposable
    {
        private readonly TransactionManager _manager;
        private readonly List<KeyValuePair<DBObject, object>> _kept = new List<KeyValuePair<DBObject, object>>();
        private bool _ended;

        internal Transaction(TransactionManager manager) { _manager = manager; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            DBObject o = id.Object;
            if (!_kept.Exists(k => k.Key == o))
                _kept.Add(new KeyValuePair<DBObject, object>(o, o.SaveState()));
            if (mode == OpenMode.ForWrite)
                o.IsWriteEnabled = true;
            return o;
        }

        public void Commit() { End(true); }
        public void Abort() { End(false); }
        public void Dispose() { End(false); }

        private void End(bool commit)
        {
            if (_ended)
                return;
            _ended = true;
            _manager.Open.Remove(this);
            Transaction outer = _manager.Open.Count > 0 ? _manager.Open[_manager.Open.Count - 1] : null;
            for (int i = _kept.Count - 1; i >= 0; i--)
            {
                DBObject o = _kept[i].Key;
                o.IsWriteEnabled = false;
                if (!commit)
                    o.RestoreState(_kept[i].Value);
                else if (outer != null && !outer._kept.Exists(k => k.Key == o))
                    outer._kept.Add(_kept[i]);
            }
        }
    }
}
