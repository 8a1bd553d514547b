// Stands in for AutoCAD's Autodesk.AutoCAD.EditorInput namespace: selecting the drawing's entities
// and writing to the command line (the console).
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { Error = -5001, OK = 5100 }

    public sealed class Editor
    {
        private readonly Database _db;

        internal Editor(Database db) { _db = db; }

        /// <summary>All entities of model space; an empty drawing gives Error, as AutoCAD does.</summary>
        public PromptSelectionResult SelectAll()
        {
            ObjectId[] ids = _db.ModelSpace.Cast<ObjectId>().ToArray();
            return ids.Length > 0 ? new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids)) : new PromptSelectionResult(PromptStatus.Error, null);
        }

        public void WriteMessage(string message, params object[] parameter) { Console.Write(message, parameter); }
    }

    public sealed class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public sealed class SelectionSet
    {
        private readonly ObjectId[] _ids;
        internal SelectionSet(ObjectId[] ids) { _ids = ids; }
        public ObjectId[] GetObjectIds() { return (ObjectId[])_ids.Clone(); }
    }
}
