// Stands in for AutoCAD's Autodesk.AutoCAD.ApplicationServices namespace: the application with its
// open documents (drawings read from the stand-in's text format) and its quit event.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static event EventHandler BeginQuit;

        /// <summary>Raises BeginQuit; the host program then terminates the plug-ins and ends.</summary>
        public static void Quit() { BeginQuit?.Invoke(null, EventArgs.Empty); }
    }

    public sealed class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _docs = new List<Document>();

        public Document MdiActiveDocument { get; private set; }

        /// <summary>Reads the drawing file and makes it the active document.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            Document doc = new Document(this, DrawingFile.Read(fileName));
            _docs.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Remove(Document doc)
        {
            _docs.Remove(doc);
            if (MdiActiveDocument == doc)
                MdiActiveDocument = _docs.Count > 0 ? _docs[_docs.Count - 1] : null;
        }

        /// <summary>Walks a copy, so documents may close during the walk.</summary>
        public IEnumerator GetEnumerator() { return _docs.ToArray().GetEnumerator(); }
    }

    public sealed class Document
    {
        private readonly DocumentCollection _owner;

        internal Document(DocumentCollection owner, Database db)
        {
            _owner = owner;
            Database = db;
            Editor = new Editor(db);
        }

        public Database Database { get; }
        public Editor Editor { get; }

        /// <summary>One process, one thread: there is nothing to lock.</summary>
        public void LockMode() { }
        public DocumentLock LockDocument() { return new DocumentLock(); }

        /// <summary>
        /// AutoCAD runs the string as typed input after the current command; the stand-in has no
        /// commands of its own (no UNDO), so it only reports the string.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Console.WriteLine("(queued input \"" + command.Replace("\n", "\\n") + "\" not run: the stand-in has no such command)");
        }

        /// <summary>Closes without saving.</summary>
        public void CloseAndDiscard() { _owner.Remove(this); }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}
