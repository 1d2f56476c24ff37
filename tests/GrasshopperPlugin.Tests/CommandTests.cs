/*
 * Runs each plug-in command the way the host does and checks what it visibly does: windows it
 * opens, files it writes, objects it adds or selects and text it prints. The constructor does the
 * setup once per process, guarded by a static lock and flag; other test classes reuse it by
 * holding an instance. Run queues prompt answers in HostInput, captures console output around the
 * command, and fails with that output unless the result is Success. Parallel runs are off for the
 * assembly, because the active document, console and dialog answer are process-wide.
 */
using System;
using System.IO;
using System.Linq;
using Eto.Forms;
using Grasshopper2.Bake;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Extensions;
using GrasshopperPlugin;
using GrasshopperPlugin.IconTools;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.PlugIns;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test per command group, run the way the host runs them: the plug-in loaded with
/// PlugIn.HostLoad, a command found by name and executed, its prompts answered from HostInput and its
/// file and folder dialogs from the headless platform.</summary>
public class CommandTests : IDisposable
{
  /// <summary>
  /// Guards the one-time setup. The first constructor to take the lock starts the headless
  /// platform, makes the active document and loads the plug-in. Later constructors return at once.
  /// </summary>
  static readonly object gate = new object();
  static bool loaded;
  readonly string _dir = Directory.CreateTempSubdirectory("gh2plugin-").FullName;

  public CommandTests()
  {
    lock (gate)
    {
      if (loaded)
        return;
      loaded = true;
      Eto.Headless.Platform.Start();
      RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
      // The load is asserted, so a failed load fails whichever test first constructs this class.
      Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(Grasshopper2RhinoPlugIn).Assembly, out _, out var message));
    }
  }

  public void Dispose()
  {
    // Clearing the answer keeps a later test from getting this test's file or folder from a
    // dialog.
    Eto.Headless.Platform.DialogAnswer = null;
    Directory.Delete(_dir, true);
  }

  /// <summary>Runs the command with these answers to its prompts; returns what it printed.</summary>
  static string Run(string name, RunMode mode, params string[] answers)
  {
    foreach (var answer in answers)
      HostInput.Enqueue(answer);
    // The previous writer is kept and put back in finally, so output returns to the console even
    // if Execute throws.
    var console = Console.Out;
    var output = new StringWriter();
    Console.SetOut(output);
    Result result;
    try
    {
      result = Rhino.Commands.Command.Find(name).Execute(RhinoDoc.ActiveDoc, mode);
    }
    finally
    {
      Console.SetOut(console);
    }
    // The failure message carries the command name, its result and everything it printed.
    Assert.True(result == Result.Success, $"{name}: {result}{Environment.NewLine}{output}");
    return output.ToString();
  }

  /// <summary>
  /// Picks the last matching window in the application's window list.
  /// </summary>
  static Window LastWindow(Func<Window, bool> match) => Application.Instance.Windows.Last(match);

  [Fact]
  public void GH2OpensTheEditorWithTheStandardPlugIns()
  {
    Run("GH2", RunMode.Interactive);

    Assert.True(Grasshopper2RhinoPlugIn.IsValid);
    Assert.True(Editor.Instance.Visible);
    Assert.True(ObjectProxies.Count > 0);
  }

  [Fact]
  public void ExamineFileShowsTheArchiveOfASavedDocument()
  {
    var file = Path.Combine(_dir, "sample.ghz");
    var document = Document.NewInactiveDocument();
    document.Objects.Add(new NumberParameter());
    // Saved to a real file so the command can open it through the dialog answer.
    Assert.True(new DocumentIO(document, false, false).Save(file));
    Eto.Headless.Platform.DialogAnswer = title => file;

    Run("GH2ExamineFile", RunMode.Interactive);

    // The window's title is "Archive: " followed by the file path.
    var tree = (TreeGridView)LastWindow(w => w.Title == "Archive: " + file).Content;
    var store = (IDataStore<TreeGridItem>)tree.DataStore;
    // Some row's first column must read Document.root.
    Assert.Contains(Enumerable.Range(0, store.Count), i => (string)store[i].Values[0] == "Document.root");
  }

  [Fact]
  public void PluginsAndLogReportTheSession()
  {
    Run("GH2Plugins", RunMode.Interactive);
    var viewer = (StackLayout)LastWindow(w => w.Title == "Grasshopper 2.0 plugin Viewer").Content;
    Assert.IsType<PluginServerGridView>(viewer.Items[1].Control);

    // Scripted mode, with "Output" and "Current" answering the command's prompts.
    var log = Run("GH2Log", RunMode.Scripted, "Output", "Current");
    // Entries print as "[time:kind] message"; the newest ones may still be queued for the log file.
    Assert.Contains(":Info] Beginning of Grasshopper log", log);
  }

  [Fact]
  public void DocsSiteExportWritesTheSite()
  {
    var site = Path.Combine(_dir, "site");

    // "live" and the target folder answer the two prompts in order.
    var output = Run("GH2DocsSiteExport", RunMode.Interactive, "live", site);

    Assert.Contains("Done in", output);
    Assert.True(File.Exists(Path.Combine(site, "index.html")));
    Assert.True(File.Exists(Path.Combine(site, "assets", "site.css")));
  }

  [Fact]
  public void ObjectDumpListsEveryComponent()
  {
    Run("GH2", RunMode.Interactive);
    // Every dialog of the dump returns the test folder, where _infos.txt is written.
    Eto.Headless.Platform.DialogAnswer = title => _dir;

    Run("GH2ObjectDump", RunMode.Interactive);

    var infos = File.ReadAllText(Path.Combine(_dir, "_infos.txt"));
    // Each proxy's name must appear in the dump followed by a colon.
    Assert.All(ObjectProxies.Proxies, proxy => Assert.Contains(proxy.Nomen.Name + ":", infos));
  }

  [Fact]
  public void IconSymbolAddsAStyledDot()
  {
    // The two answers go to the command's prompts in order.
    Run("GH2IconSymbol", RunMode.Interactive, "Dot", "3,4,0");

    var dot = RhinoDoc.ActiveDoc.Objects.Last(o => o.Geometry is TextDot);
    var icon = new RhinoIconObject(dot);
    Assert.True(icon.HasData);
    Assert.Equal(RhinoIconObject.RhinoFillType.Pattern, icon.FillType);
    Assert.Equal(SpecialColour.InputEdge.ToEto(), icon.EdgeColour);
  }

  [Fact]
  public void IconCoderCompilesItsTemplateIntoAnIcon()
  {
    Run("GH2IconCoder", RunMode.Interactive);

    // The code compiles on a thread of its own; the icon and the compiler's messages come back on the UI thread.
    var coder = (IconCodeEditorControl)LastWindow(w => w.Content is IconCodeEditorControl).Content;
    var preview = coder.Children.OfType<Grasshopper2.UI.Icon.Vector.IconVectorPreviewControl>().Single();
    var feedback = coder.Children.OfType<RichTextArea>().Single();
    // Polls every 100 ms for at most 600 tries, about a minute. It stops early once an icon
    // arrives or the feedback shows an error.
    for (int wait = 0; wait < 600 && preview.Icon is null && !feedback.Text.Contains("Error"); wait++)
      System.Threading.Thread.Sleep(100);
    Assert.DoesNotContain("Error", feedback.Text);
    // The ?. keeps a missing icon from throwing here, so the assert reports a null type name
    // instead.
    Assert.Equal("MyIcon", preview.Icon?.GetType().Name);
    Assert.Equal(IconType.Code, preview.Icon.Type);
  }

  [Fact]
  public void IconCoderReportsAnErrorOnTheLineWhereItIs()
  {
    Run("GH2IconCoder", RunMode.Interactive);
    var coder = (IconCodeEditorControl)LastWindow(w => w.Content is IconCodeEditorControl).Content;
    var feedback = coder.Children.OfType<RichTextArea>().Single();

    coder.Code = "using System;\nclass A { int F() { return \"x\"; } }\n";
    for (int wait = 0; wait < 600 && !feedback.Text.Contains("Error"); wait++)
      System.Threading.Thread.Sleep(100);
    Assert.Contains("Error on line 2:", feedback.Text);
  }

  [Fact]
  public void AssetColourIsExportedWithTheMesh()
  {
    var mesh = Mesh.CreateFromBox(new BoundingBox(0, 0, 0, 1, 1, 1), 1, 1, 1);
    var id = RhinoDoc.ActiveDoc.Objects.AddMesh(mesh);
    var file = Path.Combine(_dir, "box.ghasset");
    Eto.Headless.Platform.DialogAnswer = title => file;

    RhinoDoc.ActiveDoc.Objects.UnselectAll();
    // The mesh is given by its id; "Suit" and "Lighter2" answer the next prompts.
    Run("GH2AssetColour", RunMode.Interactive, id.ToString(), "Suit", "Lighter2");
    // The mesh picked by its id is unselected when the command ends, so the export asks for it again.
    Assert.Equal(0, RhinoDoc.ActiveDoc.Objects.Find(id).IsSelected(false));
    Run("GH2AssetExport", RunMode.Interactive, id.ToString());

    using var reader = new BinaryReader(File.OpenRead(file));
    var part = Assert.Single(new Asset(reader).Partials);
    // The Lighter2 answer is stored as AssetColour.Suit.Encode(2).
    Assert.Equal(new[] { AssetColour.Suit.Encode(2) }, part.Colours);
  }

  [Fact]
  public void SelBakedSelectsOnlyObjectsWithValidBakeData()
  {
    var objects = RhinoDoc.ActiveDoc.Objects;
    objects.UnselectAll();
    var baked = objects.Find(objects.AddPoint(new Point3d(1, 0, 0)));
    var plain = objects.Find(objects.AddPoint(new Point3d(2, 0, 0)));
    // The key goes on one point only; the other keeps no bake data.
    new BakeKey("Bake", Guid.NewGuid(), 0, 0, 0).AssignToObject(baked);

    Run("SelBaked", RunMode.Interactive);

    // IsSelected(false) is 1 for a selected object and 0 for an unselected one.
    Assert.Equal(1, baked.IsSelected(false));
    Assert.Equal(0, plain.IsSelected(false));
  }

  [Fact]
  public void WipeBakeDataLeavesTheObjectUnbaked()
  {
    var objects = RhinoDoc.ActiveDoc.Objects;
    objects.UnselectAll();
    var baked = objects.Find(objects.AddPoint(new Point3d(3, 0, 0)));
    new BakeKey("Bake", Guid.NewGuid(), 0, 0, 0).AssignToObject(baked);

    // With one valid datum attached, the command prints the singular message.
    Assert.Contains("One valid bake datum was removed.", Run("GH2WipeBakeData", RunMode.Interactive, baked.Id.ToString()));
    // After the wipe, harvesting the object finds no bake data.
    Assert.Equal(BakeDataState.None, BakeKey.HarvestFromObject(baked, out _));
  }
}
