using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Rhino;
using Rhino.Geometry;

public class HostTests
{
    [Fact]
    public void LoadsPlugInsAndRunsTypedCommands()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var square = Path.Combine(folder, "square.obj");
        var copy = Path.Combine(folder, "copy.obj");
        File.WriteAllText(square, "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nf 1 2 3 4\n");
        // The host makes its document, then reads typed lines; a block instance is put in it to edit.
        EventHandler<DocumentEventArgs> newDocument = (sender, e) =>
        {
            var index = e.Document.InstanceDefinitions.Add("Box", "", Point3d.Origin, new GeometryBase[] { new Point(new Point3d(1, 2, 3)) }, null);
            var block = e.Document.Objects.AddInstanceObject(index, Transform.Identity);
            Console.SetIn(new StringReader($"-BlockEdit Open {block}\n-BlockEdit\nOpen\n-Import !NoSuchCommand\n-BlockEdit DiscardAndCancel\nImport \"{square}\" Export \"{copy}\" Export \"!copy.obj\"\n"));
        };
        RhinoDoc.NewDocument += newDocument;
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Host.Program.Main(Array.Empty<string>());
        }
        finally
        {
            Console.SetOut(console);
            RhinoDoc.NewDocument -= newDocument;
        }
        var text = output.ToString();
        Assert.Contains("Loaded plug-in BlockEdit (commands: ", text);
        Assert.Contains("BlockEdit already running.", text);
        // "!" at a prompt cancels the running command; the name after it runs next.
        Assert.Contains("Import: Cancel" + Environment.NewLine + "Unknown command: NoSuchCommand", text);
        Assert.Contains("BlockEdit: Success" + Environment.NewLine + "Command: Import", text);
        // Input ends at the next prompt; then the host shuts the plug-ins down (part 038's update query at
        // shutdown reads the Windows registry, which is not here, and the host reports that).
        // A quoted word that begins with "!" is text: the file's name.
        Assert.Contains("Export: Success" + Environment.NewLine + "Export: Success" + Environment.NewLine + "Command: " + Environment.NewLine, text);
        Assert.Contains("\nf ", File.ReadAllText("!copy.obj"));
        File.Delete("!copy.obj");
    }

    [Fact]
    public void StartWithASkinShowsItsStartScreenWhilePlugInsLoadAndClosesItAtThePrompt()
    {
        // Part 007's start screen; the news it asks the vendor's sites for goes to a port of this machine that refuses.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9", true);
        int shown = 0, closed = 0;
        object model = null;
        Eto.Style.Add<Eto.Forms.Dialog>(null, d =>
        {
            if (d.GetType().FullName != "RhinoGreet.RhinoGreet")
                return;
            d.Shown += (sender, e) => { model = d.DataContext; Interlocked.Increment(ref shown); };
            d.Closed += (sender, e) => Interlocked.Increment(ref closed);
        });
        // A quick start (one plug-in): the splash, licence check and prompt come one after the other.
        RunHost("", "--skin", Path.Combine(AppContext.BaseDirectory, "RhinoGreet.dll"));

        // One start screen, shown while the plug-ins load.
        Assert.Equal(1, shown);
        // The plug-ins' loads moved its progress up to the count the host expected; the host's prompt closed it.
        Assert.Equal(100, model.GetType().GetProperty("LoadProgress").GetValue(model));
        Assert.Equal(1, closed);
    }

    [Fact]
    public void OpenMakesTheFilesDocumentActiveAndAMissingFileFails()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "model.3dm");
        File.WriteAllText(file, "");
        var text = RunHost($"Open \"{file}\"\nOpen missing.3dm\nNew missing.3dm\n");

        Assert.Equal(file, RhinoDoc.ActiveDoc.Path);
        Assert.Contains("File not found: missing.3dm" + Environment.NewLine + "Open: Failure", text);
        Assert.Contains("File not found: missing.3dm" + Environment.NewLine + "New: Failure", text);
    }

    [Fact]
    public void AboutNewAndRecentShowTheSkinsHelpAndChoosers()
    {
        RecordingSkin.Shown.Clear();
        RunHost("About\nNew\n\nRecent\n", "--skin", typeof(RecordingSkin).Assembly.Location);

        Assert.Equal(new[] { "Help", "ChooseTemplate", "ChooseRecent" }, RecordingSkin.Shown);
    }

    /// <summary>A skin (the one of this assembly) that notes which of its pages the host shows.</summary>
    public class RecordingSkin : Rhino.Runtime.Skin
    {
        public static readonly List<string> Shown = new List<string>();
        protected override void ShowHelp() => Shown.Add("Help");
        protected override void ShowChooseTemplate() => Shown.Add("ChooseTemplate");
        protected override void ShowChooseRecent() => Shown.Add("ChooseRecent");
    }

    /// <summary>The host example with one plug-in, the lines typed at its prompt; what it printed.</summary>
    static string RunHost(string input, params string[] args)
    {
        Console.SetIn(new StringReader(input));
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Host.Program.Main(args.Concat(new[] { "--plugins", Path.Combine(AppContext.BaseDirectory, "ImportOBJ.dll") }).ToArray());
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void BlockEditOpenAddAndSaveKeepsTheBlocksPiecesAndTheNewOne()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "pair.svg"), "<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs><g id=\"pair\">" +
            "<rect x=\"0\" y=\"0\" width=\"10\" height=\"10\"/><circle cx=\"20\" cy=\"5\" r=\"5\"/></g></defs><use xlink:href=\"#pair\" x=\"30\"/></svg>");
        File.WriteAllText(Path.Combine(folder, "square.obj"), "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nf 1 2 3 4\n");
        using var host = new HostSession(folder);

        // The host prints the type and id of each object a command adds: the block instance is edited by its id.
        var block = Regex.Match(host.Type("Import pair.svg"), @"^Added InstanceReference (\S+)$", RegexOptions.Multiline).Groups[1].Value;
        Assert.Equal(new[] { "Curve", "Curve" }, Added(host.Type("-BlockEdit Open " + block)));
        Assert.Equal(new[] { "Mesh" }, Added(host.Type("Import square.obj")));
        // Saving applies the edit through the macro "_NoEcho _BlockEditApplyInPlaceEditItemChanges".
        Assert.Contains("BlockEditApplyInPlaceEditItemChanges: Success", host.Type("-BlockEdit SaveAndClose"));

        Assert.Equal(new[] { "Curve", "Curve", "Mesh" }, Added(host.Type("-BlockEdit Open " + block)).OrderBy(type => type));
    }

    static string[] Added(string output) => Regex.Matches(output, @"^Added (\w+) ", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

    [Fact]
    public void GH2LoadsEveryDeployedComponentPlugInAndOpensADocumentOfSeveralPartsWhole()
    {
        StartNodeEditor();
        var deployed = Directory.GetFiles(Folders.CoreComponentsFolder, "*.rhp");
        var plugins = PluginServer.State.LoadedPlugins.Where(p => deployed.Contains(p.Location)).ToArray();
        Assert.Equal(deployed.Length, plugins.Length);
        var folder = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(folder, "several.ghz");
        var document = Document.NewInactiveDocument();
        foreach (var plugin in plugins)
            document.Objects.Add(ObjectProxies.Proxies.First(p => p.Plugin == plugin && !p.Obsolete).Emit());
        Assert.True(new DocumentIO(document, false, false).Save(file));
        // Off the host's display again: this process runs the host's commands in another test.
        document.Display.Enabled = false;

        using var host = new HostSession(folder);
        Assert.Contains("GH2: Success", host.Type("-GH2 Open " + file));
        var log = host.Type("-GH2Log Output Current");

        Assert.DoesNotContain("placeholder", log);
        Assert.All(document.Objects.Forwards, o => Assert.Contains($"Object '{o.Nomen.Name}' successfully added to document.", log));
    }

    [Fact]
    public void ACommandThatRedrawsSucceedsWhileANodeEditorDocumentIsOpen()
    {
        StartNodeEditor();
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "one.svg"), "<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs><g id=\"one\">" +
            "<rect x=\"0\" y=\"0\" width=\"10\" height=\"10\"/></g></defs><use xlink:href=\"#one\" x=\"30\"/></svg>");
        // Part 027's Mesh From Box previews a mesh, which every view redraw hands to part 006's display (the host's native core).
        var document = Document.NewInactiveDocument();
        document.Objects.Add(ObjectProxies.TryEmit<Component>(new Guid("00000000-bf89-4757-920e-250e22d126c2")));
        document.Objects.Add(ObjectProxies.Proxies.First(p => p.Plugin.Name == "CurveComponents" && !p.Obsolete).Emit());
        Assert.True(new DocumentIO(document, false, false).Save(Path.Combine(folder, "two.ghz")));
        document.Display.Enabled = false;

        using var host = new HostSession(folder);
        Assert.Contains("GH2: Success", host.Type("-GH2 Open two.ghz"));
        var block = Regex.Match(host.Type("Import one.svg"), @"^Added InstanceReference (\S+)$", RegexOptions.Multiline).Groups[1].Value;

        Assert.Contains("BlockEdit: Success", host.Type("-BlockEdit Open " + block));
    }

    [Fact]
    public void EveryProxyOfEveryLoadedPlugInEmitsItsObject()
    {
        StartNodeEditor();
        var failures = new List<string>();
        foreach (var proxy in ObjectProxies.Proxies)
        {
            try
            {
                if (proxy.Emit() == null)
                    failures.Add($"{proxy.Plugin.Name} {proxy.Nomen.Name}: null");
            }
            catch (Exception e)
            {
                failures.Add($"{proxy.Plugin.Name} {proxy.Nomen.Name}: {e.GetBaseException().Message}");
            }
        }
        Assert.Empty(failures);
    }

    static readonly object gate = new object();
    static bool started;

    /// <summary>Loads the node editor's plug-ins as the host's GH2 plug-in and command do: the core, then the standard plug-ins deployed beside it.</summary>
    static void StartNodeEditor()
    {
        lock (gate)
        {
            if (started)
                return;
            started = true;
            Eto.Headless.Platform.Start();
            GrasshopperCorePlugin.RegisterAllIoIdTypes();
            PluginServer.ScopeStandardPlugins();
            PluginServer.LoadAllScopedPlugins();
        }
    }
}
