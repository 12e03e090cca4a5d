// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.ApplicationServices): the documents, the
// system variables, and a command runner for the host's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        // There is no COM here: a plain object stands for the application.
        public static object AcadApplication { get; } = new object();
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public delegate void DocumentLockModeWillChangeEventHandler(object sender, DocumentLockModeWillChangeEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentLockModeWillChangeEventArgs : EventArgs
    {
        internal DocumentLockModeWillChangeEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }

        public TransactionManager TransactionManager
        {
            get { return Database.TransactionManager; }
        }

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event CommandEventHandler CommandFailed;

        // Host side: runs a command as AutoCAD does, between two lock mode changes.
        public void RunCommand(string globalName, Action command)
        {
            CommandEventArgs e = new CommandEventArgs(globalName);
            Core.Application.DocumentManager.OnLockModeWillChange(this);
            CommandWillStart?.Invoke(this, e);
            Editor.Cancelled = false;
            try
            {
                command();
                (Editor.Cancelled ? CommandCancelled : CommandEnded)?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Console.WriteLine("\n" + ex.GetBaseException().Message);
                CommandFailed?.Invoke(this, e);
            }
            Core.Application.DocumentManager.OnLockModeWillChange(this);
        }
    }

    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> documents = new List<Document>();

        public Document MdiActiveDocument { get; set; }

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentLockModeWillChangeEventHandler DocumentLockModeWillChange;

        public Document Open(string fileName)
        {
            Database database = new Database(false, false);
            database.ReadDwgFile(fileName, FileShare.ReadWrite, true, null);
            Document document = new Document(database);
            documents.Add(document);
            MdiActiveDocument = document;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
            return document;
        }

        public IEnumerator GetEnumerator()
        {
            return documents.GetEnumerator();
        }

        internal void OnLockModeWillChange(Document document)
        {
            DocumentLockModeWillChange?.Invoke(this, new DocumentLockModeWillChangeEventArgs(document));
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>
        /// Only ACADVER is known, so reading any other name throws KeyNotFoundException, and any
        /// name or value can be set, ACADVER included; AutoCAD has its full set of variables and
        /// rejects unknown names and read-only ones such as ACADVER.
        /// </summary>
        private static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "ACADVER", Environment.GetEnvironmentVariable("ACADVER") ?? "25.0s (LMS Tech)" }
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static object GetSystemVariable(string name)
        {
            return variables[name];
        }

        public static void SetSystemVariable(string name, object value)
        {
            variables[name] = value;
        }
    }
}
