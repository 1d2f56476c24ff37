/*
 * Builds documents in the older editor from test components with fixed ComponentGuids, saves each
 * one as a .ghx and opens it through DocumentIO. It then checks what came over: which components
 * were migrated and which stayed interop components, that each input is wired from a number
 * parameter carrying the old values, and that the migrated document solves to the older editor's
 * results. Start runs once under a lock; it loads the older editor as a host plug-in, starts the
 * core, and installs the dialog hook and automatic answers that Open's migration prompts rely on.
 * The Items overloads flatten output trees of either editor into plain values so they compare
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Conversion;
using Rhino.Geometry;
using Rhino.PlugIns;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MigrationComponentsTests
{
  // Older-editor components of the test's own, under the ids of the older editor's Addition, List Item and
  // Colour RGB (their migrators are in part 056), and one under an id that no migrator knows.
  public sealed class OldAddition : GH_Component
  {
    public OldAddition() : base("Addition", "A+B", "Adds two numbers.", "Maths", "Operators") { }
    public override Guid ComponentGuid => new Guid("a0d62394-a118-422d-abb3-6af115c75b25");
    protected override void RegisterInputParams(GH_InputParamManager p)
    {
      p.AddNumberParameter("A", "A", "First number.", GH_ParamAccess.item);
      p.AddNumberParameter("B", "B", "Second number.", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager p) => p.AddNumberParameter("Result", "R", "Sum.", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess access)
    {
      // GetData leaves a variable untouched when an input has no value, so a missing number adds
      // as 0.
      double a = 0, b = 0;
      access.GetData(0, ref a);
      access.GetData(1, ref b);
      access.SetData(0, a + b);
    }
  }

  public sealed class OldListItem : GH_Component
  {
    public OldListItem() : base("List Item", "Item", "An item of a list.", "Sets", "List") { }
    public override Guid ComponentGuid => new Guid("59daf374-bc21-4a5e-8282-5504fb7ae9ae");
    protected override void RegisterInputParams(GH_InputParamManager p)
    {
      p.AddGenericParameter("List", "L", "The list.", GH_ParamAccess.list);
      // Index defaults to 0 and Wrap to true when left unwired.
      p.AddIntegerParameter("Index", "i", "Item index.", GH_ParamAccess.item, 0);
      p.AddBooleanParameter("Wrap", "W", "Wrap indices.", GH_ParamAccess.item, true);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager p) => p.AddGenericParameter("Item", "i", "The item.", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess access)
    {
      var list = new List<object>();
      int index = 0;
      bool wrap = true;
      access.GetDataList(0, list);
      access.GetData(1, ref index);
      access.GetData(2, ref wrap);
      if (wrap)
        index = (index % list.Count + list.Count) % list.Count;
      // Without wrapping, an index outside the list sets no output.
      if (index >= 0 && index < list.Count)
        access.SetData(0, list[index]);
    }
  }

  public sealed class OldColourRgb : GH_Component
  {
    public OldColourRgb() : base("Colour RGB", "RGB", "A colour from channels.", "Display", "Colour") { }
    public override Guid ComponentGuid => new Guid("49d2e200-b34e-4e1c-82a3-07feb4cb9378");
    protected override void RegisterInputParams(GH_InputParamManager p)
    {
      p.AddNumberParameter("Max", "A", "Channel range.", GH_ParamAccess.item, 255);
      p.AddNumberParameter("Red", "R", "Red.", GH_ParamAccess.item, 0);
      p.AddNumberParameter("Green", "G", "Green.", GH_ParamAccess.item, 0);
      p.AddNumberParameter("Blue", "B", "Blue.", GH_ParamAccess.item, 0);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager p) => p.AddParameter(new Param_Colour(), "Colour", "C", "The colour.", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess access)
    {
      double max = 0, r = 0, g = 0, b = 0;
      access.GetData(0, ref max);
      access.GetData(1, ref r);
      access.GetData(2, ref g);
      access.GetData(3, ref b);
      // Each channel is scaled from [0, max] to [0, 255] and rounded. With max 255, green 128
      // stays 128, so the first test expects the colour 255, 128, 0.
      int Channel(double v) => (int)Math.Round(255 * v / max);
      access.SetData(0, System.Drawing.Color.FromArgb(Channel(r), Channel(g), Channel(b)));
    }
  }

  public sealed class OldHalf : GH_Component
  {
    public OldHalf() : base("Half", "H", "Half of a number.", "Maths", "Operators") { }
    /// <summary>
    /// No migrator knows this id, so this component is the one that comes over as an interop
    /// component.
    /// </summary>
    public override Guid ComponentGuid => new Guid("6b1d5c0e-3f7a-4e52-9c8d-2a4f1e6b7c90");
    protected override void RegisterInputParams(GH_InputParamManager p) => p.AddNumberParameter("Number", "N", "A number.", GH_ParamAccess.item);
    protected override void RegisterOutputParams(GH_OutputParamManager p) => p.AddNumberParameter("Half", "H", "Its half.", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess access)
    {
      double x = 0;
      access.GetData(0, ref x);
      // In the first test this is fed from the addition: 6.5 / 2 = 3.25.
      access.SetData(0, x / 2);
    }
  }

  public sealed class OldConstructPoint : GH_Component
  {
    public OldConstructPoint() : base("Construct Point", "Pt", "A point from coordinates.", "Vector", "Point") { }
    public override Guid ComponentGuid => new Guid("3581f42a-9592-4549-bd6b-1c0fc39d067b");
    protected override void RegisterInputParams(GH_InputParamManager p)
    {
      // X, Y and Z each default to 0, so an unwired Z puts the point in the XY plane.
      foreach (var axis in new[] { "X", "Y", "Z" })
        p.AddNumberParameter(axis, axis, axis + " coordinate.", GH_ParamAccess.item, 0);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager p) => p.AddPointParameter("Point", "Pt", "The point.", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess access)
    {
      double x = 0, y = 0, z = 0;
      access.GetData(0, ref x);
      access.GetData(1, ref y);
      access.GetData(2, ref z);
      access.SetData(0, new Point3d(x, y, z));
    }
  }

  public sealed class OldLine : GH_Component
  {
    public OldLine() : base("Line", "Ln", "A line between two points.", "Curve", "Primitive") { }
    public override Guid ComponentGuid => new Guid("4c4e56eb-2f04-43f9-95a3-cc46a14f495a");
    protected override void RegisterInputParams(GH_InputParamManager p)
    {
      p.AddPointParameter("Start Point", "A", "Line start.", GH_ParamAccess.item);
      p.AddPointParameter("End Point", "B", "Line end.", GH_ParamAccess.item);
    }
    protected override void RegisterOutputParams(GH_OutputParamManager p) => p.AddLineParameter("Line", "L", "The line.", GH_ParamAccess.item);
    protected override void SolveInstance(IGH_DataAccess access)
    {
      Point3d a = Point3d.Origin, b = Point3d.Origin;
      access.GetData(0, ref a);
      access.GetData(1, ref b);
      access.SetData(0, new Line(a, b));
    }
  }

  public class MigrationTests
  {
    /// <summary>
    /// gate and started make Start run only once, although every test calls it through Open.
    /// </summary>
    static readonly object gate = new object();
    static bool started;
    /// <summary>
    /// Holds the text of the first label in the last migration dialog shown. The style hook in
    /// Start sets it.
    /// </summary>
    static string heading;

    /// <summary>
    /// The host loads the older editor (its SDK stand-in holds its host plug-in); part 006 starts as the host
    /// plug-in (054) starts it, loading its standard plug-ins (part 056 among them) from the Components folder.
    /// The user answers the warning with OK and the migration dialog with the recommended option, Migrate All
    /// (Space), as the host example answers them from its command line.
    /// </summary>
    static void Start()
    {
      lock (gate)
      {
        if (started)
          return;
        started = true;
        Eto.Headless.Platform.Start();
        // The older editor must load as a host plug-in and report Success before any of its
        // documents are serialized or opened.
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(GH_Document).Assembly, out _, out _));
        GrasshopperCorePlugin.RegisterAllIoIdTypes();
        Grasshopper2.Folders.EnsureDefaultResources();
        PluginServer.ScopeStandardPlugins();
        PluginServer.LoadAllScopedPlugins();
        // Styles every Dialog<MigrationLevel?>. When one is shown, the text of its first Label
        // goes into heading for the first test to check.
        Eto.Style.Add<Dialog<Grasshopper2.Doc.Migration.MigrationLevel?>>(null, dialog => dialog.Shown += (s, e) => heading = dialog.Children.OfType<Label>().First().Text);
        // Any other title gets null.
        Eto.Headless.Platform.DialogAnswer = title => title == "File Migration Warning" ? "Ok" : title == "Grasshopper 1 Migration" ? "Space" : null;
      }
    }

    /// <summary>An older-editor number parameter keeping the values, on the document's canvas.</summary>
    static Param_Number Number(GH_Document doc, params double[] values)
    {
      var param = new Param_Number();
      // The doubles are boxed into an object array for SetPersistentData.
      param.SetPersistentData(values.Cast<object>().ToArray());
      doc.AddObject(param, false);
      return param;
    }

    /// <summary>Writes the older editor's document to a .ghx, as the older editor saves one, and opens it in part 006.</summary>
    static Document Open(GH_Document doc)
    {
      Start();
      // A fresh GUID in the name keeps repeated runs from opening an old file. The file is deleted
      // only after a successful open, so a failed Open assertion leaves it behind.
      var path = Path.Combine(Path.GetTempPath(), "h056-" + Guid.NewGuid().ToString("N") + ".ghx");
      var archive = new GH_Archive();
      archive.AppendObject(doc, "Definition");
      // The document goes in under the Definition chunk, and Serialize_Xml produces the .ghx text.
      File.WriteAllText(path, archive.Serialize_Xml());
      var io = new DocumentIO(null, trackFiles: false, reportErrors: false, retainRoot: false, resolvePlugins: true);
      Assert.True(io.Open(path));
      File.Delete(path);
      // No viewport here: the headless platform runs AsyncInvoke at once on the solver's thread.
      io.Document.Display.Enabled = false;
      return io.Document;
    }

    static object[] Items(IParameter parameter) => Items(parameter.State.Data.Tree());

    static object[] Items(Grasshopper2.Data.ITree tree)
    {
      // Walks every path and every leaf in order, downgrading each item to a plain value so it can
      // equal the older editor's ScriptVariable output.
      return Enumerable.Range(0, tree.PathCount).SelectMany(p => Enumerable.Range(0, tree.Twigs[p].LeafCount)
        .Select(i => ConversionServer.DowngradeType(tree.Twigs[p].ItemAt(i)))).ToArray();
    }

    /// <summary>
    /// AllData(true) skips nulls, and ScriptVariable unwraps each goo to its plain value.
    /// </summary>
    static object[] Items(IGH_Param parameter) => parameter.VolatileData.AllData(true).Select(goo => goo.ScriptVariable()).ToArray();

    /// <summary>The one component of that type (part 006 gives migrated objects ids of their own).</summary>
    static Component Migrated(Document doc, string type)
      => doc.Objects.Forwards.OfType<Component>().Single(c => c.GetType().Name == type);

    static void AssertWiredFrom(Document doc, IParameter target, Param_Number old)
    {
      // Single requires exactly one wire into target. Its source must be a NumberParameter whose
      // persistent values equal the old parameter's values, in order.
      var source = doc.Objects.FindParameter(Assert.Single(target.Inputs.ToArray()));
      Assert.Equal("NumberParameter", source.GetType().Name);
      Assert.Equal(old.PersistentData.AllData(true).Select(n => (object)n.Value), Items(source.PersistentDataWeak));
    }

    [Fact]
    public void OlderEditorDocumentComesOverWithItsValuesAndWiresAndSolvesTheSame()
    {
      var doc = new GH_Document();
      var a = Number(doc, 2.5);
      var b = Number(doc, 4);
      var list = Number(doc, 10, 20, 30);
      // Index 4 on three items, with Wrap defaulting to true, picks item 1, which is 20.
      var index = Number(doc, 4);
      var red = Number(doc, 255);
      var green = Number(doc, 128);
      var blue = Number(doc, 0);
      var addition = new OldAddition();
      var item = new OldListItem();
      var colour = new OldColourRgb();
      var half = new OldHalf();
      addition.Params.Input[0].AddSource(a);
      addition.Params.Input[1].AddSource(b);
      item.Params.Input[0].AddSource(list);
      item.Params.Input[1].AddSource(index);
      colour.Params.Input[1].AddSource(red);
      colour.Params.Input[2].AddSource(green);
      colour.Params.Input[3].AddSource(blue);
      half.Params.Input[0].AddSource(addition.Params.Output[0]);
      foreach (var component in new GH_Component[] { addition, item, colour, half })
        doc.AddObject(component, false);
      // Solving the older document fills the volatile data on its outputs, which the final
      // comparison reads.
      doc.NewSolution(false);

      var migrated = Open(doc);

      // Part 006's own message for the component no migrator knows, in the dialog it asks with.
      Assert.EndsWith("contains 4 Grasshopper\u00A01 components." + Environment.NewLine + "3 of which can be migrated.", heading);
      // Addition, List Item and Colour RGB are migrated and Half stays an interop component, four
      // in all.
      Assert.Equal(4, migrated.Objects.Forwards.OfType<Component>().Count());
      var sum = Migrated(migrated, "Addition");
      var pick = Migrated(migrated, "ItemFromIndex");
      var rgb = Migrated(migrated, "ColourFromRgb");
      var interop = Migrated(migrated, "GH1InteropComponent");
      Assert.EndsWith("This is a Grasshopper 1.0 interop component.", interop.Nomen.Info);
      AssertWiredFrom(migrated, sum.Parameters.Input(0), a);
      AssertWiredFrom(migrated, sum.Parameters.Input(1), b);
      AssertWiredFrom(migrated, pick.Parameters.Input(0), list);
      AssertWiredFrom(migrated, pick.Parameters.Input(1), index);
      // The migrated colour component has no Max input. Red, green and blue wire into inputs 0 to
      // 2, one lower than on the older component.
      AssertWiredFrom(migrated, rgb.Parameters.Input(0), red);
      AssertWiredFrom(migrated, rgb.Parameters.Input(1), green);
      AssertWiredFrom(migrated, rgb.Parameters.Input(2), blue);
      // The interop component's only input must be wired from the migrated addition's output, so a
      // link between the two kinds of component survives.
      Assert.Equal(sum.Parameters.Output(0).InstanceId, Assert.Single(interop.Parameters.Input(0).Inputs.ToArray()));

      Assert.Equal(SolutionPhase.Completed, migrated.Solution.StartWait().Phase);
      // 2.5 + 4 = 6.5.
      Assert.Equal(new object[] { 6.5 }, Items(sum.Parameters.Output(0)));
      // Each old output is compared with its counterpart: 6.5, 20, the colour and 3.25.
      foreach (var (old, gh2) in new (GH_Component, Component)[] { (addition, sum), (item, pick), (colour, rgb), (half, interop) })
        Assert.Equal(Items(old.Params.Output[0]), Items(gh2.Parameters.Output(0)));
    }

    [Fact]
    public void PointParameterComesOverWithItsPointAndTheMigratedLineStartsThere()
    {
      var doc = new GH_Document();
      // 0.5 + 0.5 = 1 feeds X and 4 feeds Y, with Z left at 0, so the point is (1, 4, 0).
      var a = Number(doc, 0.5);
      var b = Number(doc, 0.5);
      var y = Number(doc, 4);
      var start = new Param_Point();
      // This persistent point, (1, 2, 0), is wired into the start of the line.
      start.SetPersistentData(new Point3d(1, 2, 0));
      doc.AddObject(start, false);
      var addition = new OldAddition();
      var point = new OldConstructPoint();
      var line = new OldLine();
      addition.Params.Input[0].AddSource(a);
      addition.Params.Input[1].AddSource(b);
      point.Params.Input[0].AddSource(addition.Params.Output[0]);
      point.Params.Input[1].AddSource(y);
      line.Params.Input[0].AddSource(start);
      line.Params.Input[1].AddSource(point.Params.Output[0]);
      foreach (var component in new GH_Component[] { addition, point, line })
        doc.AddObject(component, false);

      var migrated = Open(doc);

      var segment = Migrated(migrated, "Line2Points");
      // Migrated throws unless exactly one PointFromXyz exists, and that is what this line checks.
      Assert.Equal("PointFromXyz", Migrated(migrated, "PointFromXyz").GetType().Name);
      var source = migrated.Objects.FindParameter(Assert.Single(segment.Parameters.Input(0).Inputs.ToArray()));
      // The older point parameter must come over as a Point3Parameter.
      Assert.Equal("Point3Parameter", source.GetType().Name);
      Assert.Equal(SolutionPhase.Completed, migrated.Solution.StartWait().Phase);
      // The line runs from the parameter's (1, 2, 0) to the constructed (1, 4, 0).
      Assert.Equal(new object[] { new Line(new Point3d(1, 2, 0), new Point3d(1, 4, 0)) }, Items(segment.Parameters.Output(0)));
    }

    [Fact]
    public void ComponentWhoseMigratorRefusesItStaysAnOlderEditorComponentAndSolvesTheSame()
    {
      var doc = new GH_Document();
      var list = Number(doc, 10, 20, 30);
      // Index −1 with Wrap wired to true gives (−1 % 3 + 3) % 3 = 2, which is the item 30.
      var index = Number(doc, -1);
      var wrap = new Param_Boolean();
      wrap.SetPersistentData(true);
      doc.AddObject(wrap, false);
      var item = new OldListItem();
      item.Params.Input[0].AddSource(list);
      item.Params.Input[1].AddSource(index);
      item.Params.Input[2].AddSource(wrap);
      doc.AddObject(item, false);
      // This solve fills the old output that the last assertion compares against.
      doc.NewSolution(false);

      var migrated = Open(doc);

      // 056's List Item migrator cannot carry a wired Wrap over: the older editor keeps solving the component.
      var interop = Assert.Single(migrated.Objects.Forwards.OfType<Component>());
      Assert.Equal("GH1InteropComponent", interop.GetType().Name);
      Assert.Equal(SolutionPhase.Completed, migrated.Solution.StartWait().Phase);
      Assert.Equal(new object[] { 30.0 }, Items(interop.Parameters.Output(0)));
      Assert.Equal(Items(item.Params.Output[0]), Items(interop.Parameters.Output(0)));
    }
  }
}
