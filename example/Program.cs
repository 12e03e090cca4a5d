// The host's part: does for the plug-in what AutoCAD does, on the AutoCAD stand-in.
// Usage: mono Host.exe <drawing> [<drawing>...], then commands on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

/// <summary>
/// Opens the drawings named on the command line, registers the plug-in's commands beside four
/// built-in ones, then runs each command name read from standard input on the active document until
/// input ends.
/// </summary>
internal static class Host
{
    private static DocumentCollection Documents
    {
        get { return Core.Application.DocumentManager; }
    }

    private static void Main(string[] args)
    {
        // At least one drawing must be named: commands run on MdiActiveDocument, which stays unset
        // until a drawing opens, and each Open makes its drawing active, so the last one named
        // comes first.
        foreach (string fileName in args)
        {
            Documents.Open(fileName);
        }

        // Names match in any case; a plug-in command with the same global name later replaces
        // OFFSET or XLINE, which here only report a pick.
        Dictionary<string, Action> commands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
        {
            { "OFFSET", () => PickObject("\nSelect object to offset: ") },
            { "XLINE", () => PickObject("\nSelect a line object: ") },
            { "OPEN", Open },
            { "LIST", List }
        };

        // NETLOAD: each IExtensionApplication is initialized and each CommandMethod registered.
        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XrefOffset.dll"));
        List<IExtensionApplication> applications = new List<IExtensionApplication>();
        foreach (Type type in plugin.GetTypes())
        {
            if (typeof(IExtensionApplication).IsAssignableFrom(type))
            {
                applications.Add((IExtensionApplication)Activator.CreateInstance(type));
                applications.Last().Initialize();
            }
            // Only public static methods are scanned, so a CommandMethod on an instance method is
            // never registered.
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                CommandMethodAttribute command = method.GetCustomAttribute<CommandMethodAttribute>();
                if (command != null)
                {
                    // Each foreach iteration has its own method variable, so each lambda invokes
                    // the method it was made for.
                    commands[command.GlobalName] = () => method.Invoke(null, null);
                }
            }
        }

        string name;
        while ((name = Prompt()) != null)
        {
            Action command;
            if (name.Length == 0)
            {
                continue;
            }
            if (commands.TryGetValue(name, out command))
            {
                // The document's command events carry the uppercased name, so "list" typed in runs
                // as LIST.
                Documents.MdiActiveDocument.RunCommand(name.ToUpperInvariant(), command);
            }
            else
            {
                Console.WriteLine("Unknown command \"" + name + "\".");
            }
        }

        applications.ForEach(a => a.Terminate());
    }

    private static string Prompt()
    {
        Console.Write("\nCommand: ");
        string line = Console.ReadLine();
        return line == null ? null : line.Trim();
    }

    private static void PickObject(string message)
    {
        PromptEntityResult result = Documents.MdiActiveDocument.Editor.GetEntity(message);
        // Error means the answer was no point or hit nothing, and Cancel means input ended; the
        // status is printed instead of a description.
        Console.WriteLine(result.Status == PromptStatus.OK ? Describe(result.ObjectId) : "Nothing selected (" + result.Status + ").");
    }

    private static void Open()
    {
        // The line after OPEN on standard input is taken as the file; at end of input nothing
        // opens.
        Console.Write("\nDrawing to open: ");
        string fileName = Console.ReadLine();
        if (fileName != null)
        {
            Documents.Open(fileName.Trim());
        }
    }

    private static void List()
    {
        Database db = Documents.MdiActiveDocument.Database;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Enumerating the current space yields the ids of its entities that are not erased.
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead))
            {
                Console.WriteLine(Describe(id));
            }
        }
    }

    // Type, layer and points of an entity.
    private static string Describe(ObjectId id)
    {
        // A transaction of its own lets Describe work from PickObject, which has none open, and
        // inside List's.
        using (Transaction tr = id.Database.TransactionManager.StartTransaction())
        {
            Entity entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
            // Entities of other types get no points, so only their type and layer are printed.
            IEnumerable<object> points = new object[0];
            if (entity is Line)
            {
                points = new object[] { ((Line)entity).StartPoint, ((Line)entity).EndPoint };
            }
            else if (entity is Polyline3d)
            {
                // Select is lazy, but string.Join consumes it inside the using block, so each
                // vertex is opened while the transaction is still live.
                points = ((Polyline3d)entity).Cast<ObjectId>().Select(v => (object)((PolylineVertex3d)tr.GetObject(v, OpenMode.ForRead)).Position);
            }
            else if (entity is BlockReference)
            {
                points = new object[] { ((BlockReference)entity).Position };
            }
            else if (entity is DBText)
            {
                points = new object[] { ((DBText)entity).Position };
            }
            return entity.GetType().Name + " on layer " + entity.Layer + " " + string.Join(" ", points);
        }
    }
}
