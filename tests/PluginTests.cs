/*
 * Drives the plug-in end to end through its AutoCAD host: the static fields open drawing.txt as
 * the host document, then run the plug-in's Initialize once and keep what it printed. Every prompt
 * reads its answers from a string that Run puts on standard input, and Run returns what the action
 * printed. Offset picks a point inside an OFFSET command and returns the entity that pick yielded,
 * which shows how the plug-in replaced a nested object. The constructor and Dispose reset the
 * active document, the plug-in's counter and the stored layer choice, so the tests don't depend on
 * their order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using App.Strings;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using LoadSharedAssemblies;
using Microsoft.Win32;
using Xunit;
using XrefOffset;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

// The plug-in is loaded once, as AutoCAD loads it, on the example's sample drawings.
public class PluginTests : IDisposable
{
    private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Opened before Initialize runs, so the plug-in already finds a document; static initializers
    /// run top to bottom, so this order matters.
    /// </summary>
    private static readonly Document Host = Core.Application.DocumentManager.Open(Path.Combine(Folder, "drawing.txt"));
    private static readonly string Loaded = Run(() => ((IExtensionApplication)new StartUp()).Initialize(), "");

    public PluginTests()
    {
        // Opening another document may make it active, so each test points the manager back at
        // Host first.
        Core.Application.DocumentManager.MdiActiveDocument = Host;
        // Reset so the cloning cap checked in AnUnlicensedSessionStopsCloningAtTheCap counts from
        // zero, whatever earlier tests picked.
        XrefOffsetApplication.TTcounter = 0;
    }

    public void Dispose()
    {
        // CreateSubKey opens the key, making it if absent, and DeleteValue with false does nothing
        // when no choice is stored; xUnit calls this after each test, and one test also calls it
        // between steps.
        Registry.CurrentUser.CreateSubKey(StringTable.LookupString7()).DeleteValue(StringTable.LookupString8(), false);
    }

    // Runs the action with the given standard input and returns what it printed.
    private static string Run(Action action, string input)
    {
        // The old reader and writer are restored in finally, so a failing action doesn't leave
        // later tests printing into a dropped writer. Empty input means end of input at the first
        // prompt.
        TextWriter output = Console.Out;
        TextReader keyboard = Console.In;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        Console.SetIn(new StringReader(input));
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
            Console.SetIn(keyboard);
        }
        return printed.ToString();
    }

    // Runs OFFSET as the example does, with a pick at the point: the entity it received, if any.
    private static Entity Offset(string point, Document doc = null)
    {
        string printed;
        return Offset(point, out printed, doc);
    }

    private static Entity Offset(string point, out string printed, Document doc = null)
    {
        doc = doc ?? Host;
        Entity received = null;
        // RunCommand runs the callback as the body of an OFFSET command, so the plug-in's command
        // hooks see it. The pick comes from the input as the point plus a newline, and received
        // stays null whenever GetEntity doesn't answer OK.
        printed = Run(() => doc.RunCommand("OFFSET", () =>
        {
            PromptEntityResult result = doc.Editor.GetEntity("");
            if (result.Status == PromptStatus.OK)
            {
                received = (Entity)Open(result.ObjectId);
            }
        }), point + "\n");
        return received;
    }

    private static DBObject Open(ObjectId id)
    {
        return id.Database.TransactionManager.StartTransaction().GetObject(id, OpenMode.ForRead);
    }

    private static string SetLayerOption(string answers)
    {
        // Finds the command by the global name on its CommandMethod attribute; Single throws
        // unless exactly one method carries XOFFSETLAYER, and Invoke passes no instance and no
        // arguments.
        MethodInfo command = typeof(XrefOffsetApplication).GetMethods()
            .Single(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == "XOFFSETLAYER");
        return Run(() => Host.RunCommand("XOFFSETLAYER", () => command.Invoke(null, null)), answers);
    }

    private static object StoredLayerOption()
    {
        // Gives null when no choice is stored, which is how an unanswered prompt shows.
        return Registry.CurrentUser.OpenSubKey(StringTable.LookupString7()).GetValue(StringTable.LookupString8());
    }

    private static string Points(Line line)
    {
        // Point3d.ToString rounds to six decimals, so a rotated clone compares as exact text such
        // as (100,20,0).
        return line.StartPoint + " " + line.EndPoint;
    }

    private static int CurrentSpaceCount()
    {
        return ((BlockTableRecord)Open(Host.Database.CurrentSpaceId)).Cast<ObjectId>().Count();
    }

    [Fact]
    public void LoadPrintsTheUnlicensedStateAndHooksDocumentsOpenedLater()
    {
        Assert.Contains(StringTable.LookupString15(), Loaded);

        Document later = Core.Application.DocumentManager.Open(Path.Combine(Folder, "drawing.txt"));

        // A document opened after Initialize still gets its pick replaced by a Line in its own
        // current space.
        Entity received = Offset("5,0", later);
        Assert.IsType<Line>(received);
        Assert.Equal(later.Database.CurrentSpaceId, received.OwnerId);
    }

    [Fact]
    public void ADllBesideTheGivenAssemblyIsLoadedWhenTheRuntimeCantFindIt()
    {
        // A fresh folder off the probing path, so Beside can only be found through the patch.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        foreach (string name in new[] { "Given", "Beside" })
        {
            // Saves two empty assemblies, Given.dll and Beside.dll, side by side.
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, folder);
            builder.DefineDynamicModule(name, name + ".dll");
            builder.Save(name + ".dll");
        }

        LoadSharedDlls.Patch(AppDomain.CurrentDomain, Assembly.LoadFile(Path.Combine(folder, "Given.dll")));

        // Loading Beside by name alone succeeds only if the resolver looks in Given's folder.
        Assert.Equal(Path.Combine(folder, "Beside.dll"), Assembly.Load("Beside").Location);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ValidCadVersionAnswersForTheVersionAutoCadReports()
    {
        // The version variable and the culture are restored in finally, so later tests see the
        // original values.
        object version = Core.Application.GetSystemVariable(StringTable.LookupString9());
        Assert.True(XrefOffsetApplication.ValidCadVersion(25.1));
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // A culture whose decimal separator is a comma reads the same version.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.True(XrefOffsetApplication.ValidCadVersion(25.1));
            // With this version reported, the same check answers false.
            Core.Application.SetSystemVariable(StringTable.LookupString9(), "26.0s (LMS Tech)");
            Assert.False(XrefOffsetApplication.ValidCadVersion(25.1));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            Core.Application.SetSystemVariable(StringTable.LookupString9(), version);
        }
    }

    [Fact]
    public void XOffsetLayerStoresTheChoiceKeepsItOnEnterAndAsksAgainOnAWrongKeyword()
    {
        // Each call feeds scripted answer lines; Dispose clears the stored value so the next case
        // starts with none.
        SetLayerOption(StringTable.LookupString6() + "\n");
        Assert.Equal(0, StoredLayerOption());

        Dispose();
        // With nothing stored, pressing Enter still stores 0.
        SetLayerOption("\n");
        Assert.Equal(0, StoredLayerOption());

        Dispose();
        // End of input at the prompt stores nothing.
        SetLayerOption("");
        Assert.Null(StoredLayerOption());

        // The wrong keyword makes the message print again before the lowercased keyword is
        // accepted; two occurrences split the output into three pieces, so Length minus 1 is 2.
        string printed = SetLayerOption("-\n" + StringTable.LookupString5().ToLowerInvariant() + "\n");
        Assert.Equal(2, printed.Split(new[] { StringTable.LookupString4() }, StringSplitOptions.None).Length - 1);
        Assert.Equal(1, StoredLayerOption());
    }

    [Fact]
    public void OffsetInABlockClonesTheNestedObjectWhereItWasSeenUntilTheCommandEnds()
    {
        SetLayerOption(StringTable.LookupString5() + "\n");
        // Counted before the pick to show the clone leaves the space as it was.
        int before = CurrentSpaceCount();

        Line clone = (Line)Offset("100,25");

        // The clone sits where it was seen in the drawing, not in block coordinates, and with the
        // choice stored as 1 it goes on layer Current.
        Assert.Equal("(100,20,0) (100,30,0)", Points(clone));
        Assert.Equal(Host.Database.CurrentSpaceId, clone.OwnerId);
        Assert.Equal("Current", clone.Layer);
        // By the time Offset returns the command has ended, and the clone is already erased.
        Assert.True(clone.IsErased);
        Assert.Equal(before, CurrentSpaceCount());
    }

    [Fact]
    public void OffsetInABlockWithTheSourceOptionTakesTheLayerAndRefusesText()
    {
        // With the choice stored as 0, each clone keeps its source object's layer.
        SetLayerOption(StringTable.LookupString6() + "\n");

        Assert.Equal("Walls", Offset("5,0").Layer);
        Polyline3d polyline = Assert.IsType<Polyline3d>(Offset("10,7"));
        Assert.Equal("Frame", polyline.Layer);
        Assert.Equal(3, polyline.Cast<ObjectId>().Count());
        // At a text pick the block reference itself comes back rather than a clone.
        Assert.IsType<BlockReference>(Offset("0,2"));
        Assert.Null(Offset("50,50"));
    }

    [Fact]
    public void OffsetInADimensionClonesThePickedGraphics()
    {
        // The Line is cloned from the dimension's graphics, placed in the drawing's coordinates.
        Line clone = (Line)Offset("5,-20");

        Assert.Equal("(0,-20,0) (10,-20,0)", Points(clone));
        Assert.Equal(Host.Database.CurrentSpaceId, clone.OwnerId);
    }

    [Fact]
    public void OffsetInAnXrefReadsTheXrefAgainAndBringsItsLayerAcross()
    {
        SetLayerOption(StringTable.LookupString6() + "\n");
        LayerTable layers = (LayerTable)Open(Host.Database.LayerTableId);
        // The databases that the plug-in used, as they stand when the command ends.
        List<Database> read = new List<Database>();
        // Copies the plug-in's private openDatabases at each CommandEnded, keeping the Database
        // objects so their disposal can be checked afterwards.
        CommandEventHandler collect = (sender, e) => read.AddRange(((Dictionary<string, Database>)typeof(XrefOffsetApplication)
            .GetField("openDatabases", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Values);
        Host.CommandEnded += collect;

        Line road = (Line)Offset("5,50");
        Assert.Equal("(0,50,0) (10,50,0)", Points(road));
        Assert.Equal("Roads", road.Layer);
        // The xref's layer is created in the host drawing as well.
        Assert.True(layers.Has("Roads"));
        Assert.Equal(new[] { "Surveyor" }, road.XData.Cast<TypedValue>().Select(v => v.Value));
        Assert.True(road.IsErased);
        // The one database read from the xref file is disposed once the command ends.
        Assert.True(read.Single().IsDisposed);

        Line tree = (Line)Offset("20,52");
        Assert.Equal("(20,50,0) (20,55,0)", Points(tree));
        Assert.Equal("Trees", tree.Layer);
        Assert.Equal("Pipes", Offset("40,52").Layer);

        // With the xref also open as a document, the plug-in uses that document's database instead
        // of reading the file, and doesn't dispose it.
        Document xref = Core.Application.DocumentManager.Open(Path.Combine(Folder, "xref.txt"));
        Core.Application.DocumentManager.MdiActiveDocument = Host;
        read.Clear();
        Offset("5,50");
        Assert.Same(xref.Database, read.Single());
        Assert.False(xref.Database.IsDisposed);
        Host.CommandEnded -= collect;
    }

    [Fact]
    public void AnUnlicensedSessionStopsCloningAtTheCap()
    {
        // The constructor reset the counter, so all six of these picks give clones.
        for (int i = 0; i < 6; i++)
        {
            Assert.IsType<Line>(Offset("5,0"));
        }

        string printed;
        // The seventh pick gets the block reference back, and the printed text carries the message
        // from LookupString19.
        Assert.IsType<BlockReference>(Offset("5,0", out printed));
        Assert.Contains(StringTable.LookupString19(), printed);
    }
}
