/*
 * Tests of whole-document jobs: solving a small graph, saving it to a .ghz file and opening it
 * again, and opening the editor and painting its canvas. SampleDocument builds the shared
 * three-object document, and Numbers reads a parameter's solved values. Each test gets its own
 * temporary folder, which Dispose deletes along with everything in it.
 */
using System;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

namespace Grasshopper2Tests
{
  /// <summary>One test per job of the part.</summary>
  public class JobTests : IDisposable
  {
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("g2test-").FullName;
    public void Dispose() => Directory.Delete(_dir, true);

    public JobTests() => Core.Start();

    // Numbers 0.5 and 1.5 wired into a number parameter with the expression x/2, wired into a Graph Mapper,
    // whose default function is a cubic spline through (0,0), (0.5,0.5), (1,1) with flat ends:
    // y(0.25) = 0.15625 and y(0.75) = 0.84375.
    internal static Document SampleDocument(out NumberParameter a, out NumberParameter b, out GraphMapperComponent mapper)
    {
      var doc = Document.NewInactiveDocument();
      a = new NumberParameter();
      // Two persistent values, 0.5 and 1.5.
      a.Set(0.5, 1.5);
      b = new NumberParameter { ExpressionText = "x/2" };
      mapper = new GraphMapperComponent();
      doc.Objects.Add(a);
      doc.Objects.Add(b);
      doc.Objects.Add(mapper);
      Connections.Connect(a, b);
      // The expression halves 0.5 and 1.5 to 0.25 and 0.75 before they reach the mapper.
      Connections.Connect(b, mapper.Parameters.Input(0));
      return doc;
    }

    /// <summary>
    /// Casts the solved data to a tree of doubles and flattens all its branches into one array; the
    /// cast throws if the data holds another type.
    /// </summary>
    static double[] Numbers(IParameter p) => ((Tree<double>)p.State.Data.Tree()).AllItems.ToArray();

    [Fact]
    public void DocumentSolves()
    {
      var doc = SampleDocument(out _, out var b, out var mapper);
      // Starts the solution, waits for it, then reads the phase it ended in.
      var phase = doc.Solution.StartWait().Phase;

      Assert.Equal(SolutionPhase.Completed, phase);
      Assert.Equal(new[] { 0.25, 0.75 }, Numbers(b));
      // The values are compared within 1e-12 because the spline is evaluated in floating point.
      Assert.Equal(new[] { 0.15625, 0.84375 }, Numbers(mapper.Parameters.Output(0)), (x, y) => Math.Abs(x - y) < 1e-12);
    }

    [Fact]
    public void DocumentSavesToGhzAndOpensAgain()
    {
      var doc = SampleDocument(out var a, out var b, out var mapper);
      var file = System.IO.Path.Combine(_dir, "sample.ghz");
      Assert.True(new DocumentIO(doc, false, false).Save(file));

      // A second DocumentIO, made without a document, opens the file and exposes what it read.
      var io = new DocumentIO(null, false, false);
      Assert.True(io.Open(file));
      var read = io.Document;
      Assert.Equal(3, read.Objects.Count);
      // Each object is looked up by the instance id it had before saving and must come back as the
      // same type.
      var a2 = Assert.IsType<NumberParameter>(read.Objects.Find(a.InstanceId));
      var b2 = Assert.IsType<NumberParameter>(read.Objects.Find(b.InstanceId));
      var mapper2 = Assert.IsType<GraphMapperComponent>(read.Objects.Find(mapper.InstanceId));
      Assert.Equal(new[] { 0.5, 1.5 }, a2.PersistentData.AllItems);
      Assert.Equal("x/2", b2.ExpressionText);
      // The reopened inputs must point to the ids of the original source objects.
      Assert.Equal(new[] { a.InstanceId }, b2.Inputs.ToArray());
      Assert.Equal(new[] { b.InstanceId }, mapper2.Parameters.Input(0).Inputs.ToArray());

      // The reopened document must solve to the same mapped values.
      Assert.Equal(SolutionPhase.Completed, read.Solution.StartWait().Phase);
      Assert.Equal(new[] { 0.15625, 0.84375 }, Numbers(mapper2.Parameters.Output(0)), (x, y) => Math.Abs(x - y) < 1e-12);
    }

    [Fact]
    public void EditorOpensAndItsCanvasPaints()
    {
      // ShowEditor returns the editor and makes it the one held in Instance.
      var editor = Editor.ShowEditor(true, null);
      Assert.Same(editor, Editor.Instance);
      Assert.True(editor.Visible);
      var canvas = editor.Canvas;
      Assert.Equal(0, canvas.Document.Objects.Count);

      // The platform lays the canvas out and raises its Paint, as a window system does.
      canvas.Size = new Size(800, 600);
      // An offscreen bitmap supplies the graphics, and the canvas's callback is then called
      // directly.
      using var bitmap = new Bitmap(800, 600, PixelFormat.Format32bppRgba);
      using var graphics = new Graphics(bitmap);
      var callback = (Drawable.ICallback)((Eto.ICallbackSource)canvas).Callback;
      // The canvas reports a failed paint on the command line (RhinoApp.WriteLine) and goes on.
      var console = System.Console.Out;
      var output = new System.IO.StringWriter();
      // Console output is captured during the paint, restored in the finally block, and then
      // searched for the error text.
      System.Console.SetOut(output);
      try { callback.OnPaint(canvas, new PaintEventArgs(graphics, new RectangleF(0, 0, 800, 600))); }
      finally { System.Console.SetOut(console); }
      Assert.DoesNotContain("Error in canvas painting", output.ToString());
    }
  }
}
