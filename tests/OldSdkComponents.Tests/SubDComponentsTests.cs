/*
 * Exercises SubD, quad remesh, array, rotation and widget components through Solve.Run, and drives
 * widgets with simulated mouse input. Widget tests first make a new headless Rhino document
 * active. DragWidget makes a component from its id and solves it, then runs a check on the first
 * result. Next it moves the mouse over the press point, queues the target point as host input and
 * presses the left button. The component is removed from its document afterwards. The drag tests
 * then assert the outputs that the drag left behind.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using LinearXForms;
using MassXForms;
using QuadRemeshComponents;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;
using SubDComponents;
using XformComponents.Widget;

namespace OldSdkComponents.Tests
{
  public class SubDComponentsTests
  {
    /// <summary>
    /// Points count as equal within 1e-9 units, which absorbs rounding from the trigonometry in
    /// rotations and arrays.
    /// </summary>
    private static bool Near(Point3d a, Point3d b) => a.DistanceTo(b) < 1e-9;

    [Fact]
    public void SetEdgeSharpnessScalesTheNormalizedValue()
    {
      var box = new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1));
      // A SubD made from a unit-cube mesh with one face per side; its edges are looked up by id
      // below.
      var subd = SubD.CreateFromMesh(Mesh.CreateFromBox(box, 1, 1, 1));

      // Edges 1 and 2 get the normalized value 0.5, which is expected to become sharpness 2.0 at
      // their ends. Edge 3 is not listed and must stay at 0.
      var component = Solve.Run(new SubDSetEdgeSharpnessComponent(), (0, subd), (1, new[] { 1, 2 }), (2, 0.5));

      var result = ((GH_SubD)component.Output(0).Single()).Value;
      Assert.Equal(2.0, result.Edges.Find(1).GetSharpness(false)[0]);
      Assert.Equal(2.0, result.Edges.Find(2).GetSharpness(false)[1]);
      Assert.Equal(0.0, result.Edges.Find(3).GetSharpness(false)[0]);
    }

    [Fact]
    public void QuadRemeshSettingsClampTheAdaptiveSize()
    {
      // The target count 500 passes through unchanged. The adaptive size 150 lies outside 0 to
      // 100, so it is clamped to 100 and a warning is raised.
      var component = Solve.Run(new QuadRemeshSettingsComponent(), (0, 500), (1, 150.0));

      var settings = ((QuadRemeshSettingsGoo)component.Output(0).Single()).Value;
      Assert.Equal(500, settings.TargetQuadCount);
      Assert.Equal(100.0, settings.AdaptiveSize);
      Assert.Contains("Adaptive Size must be in the range [0, 100].", component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void PolarArraySpreadsCopiesOverTheSweep()
    {
      // Input 1 is left unwired so its default applies. Four copies of (1, 0, 0) land 90 degrees
      // apart, putting copy 1 at (0, 1, 0) and copy 3 at (0, -1, 0).
      var component = Solve.Run(new Component_ArrayPolar(), (0, new Point3d(1, 0, 0)), (2, 4));

      var points = component.Output(0).Cast<GH_Point>().Select(p => p.Value).ToList();
      Assert.Equal(4, points.Count);
      Assert.True(Near(new Point3d(0, 1, 0), points[1]));
      Assert.True(Near(new Point3d(0, -1, 0), points[3]));
    }

    [Fact]
    public void Rotate3DTurnsAQuarterAboutZByDefault()
    {
      // Only the geometry is wired, so with the defaults (1, 0, 0) turns a quarter about Z to (0,
      // 1, 0).
      var component = Solve.Run(new Component_Rotate3D(), (0, new Point3d(1, 0, 0)));

      Assert.True(Near(new Point3d(0, 1, 0), ((GH_Point)component.Output(0).Single()).Value));
    }

    [Fact]
    public void CurveWidgetStartsAtTheMiddleOfItsDomain()
    {
      RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
      var curve = new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0));

      // Parameter 2 is halfway through the domain 0 to 4. Output 0 is therefore 2, and halfway
      // along the 10-long line gives 5 on output 1 and the point (5, 0, 0).
      var component = Solve.Run(new CurveWidgetComponent(), (0, curve), (1, new Interval(0, 4)));

      Assert.Equal(2.0, ((GH_Number)component.Output(0).Single()).Value);
      Assert.Equal(5.0, ((GH_Number)component.Output(1).Single()).Value, 9);
      Assert.True(Near(new Point3d(5, 0, 0), ((GH_Point)component.Output(2).Single()).Value));
    }

    /// <summary>
    /// The editor makes the widget from its id and solves it; the user presses the widget in the active
    /// view at one point and drags it to another. The widget is taken out of its document after.
    /// </summary>
    private static T DragWidget<T>(Guid id, object input, Action<T> before, Func<RhinoViewport, (Point3d press, Point3d to)> drag) where T : GH_Component
    {
      // Each drag gets a new headless document, made active before the component is made from its
      // id and solved with input 0 wired.
      var rhinoDoc = RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
      var component = Solve.Run((T)Grasshopper.Instances.ComponentServer.EmitObject(id), (0, input));
      try
      {
        // before sees the outputs of the first solution, ahead of any mouse event.
        before(component);
        var view = rhinoDoc.Views.ActiveView;
        var (press, to) = drag(view.ActiveViewport);
        // The press point is projected to client pixels of the active viewport, since the mouse
        // events take a screen position.
        var client = view.ActiveViewport.WorldToClient(press);
        var at = new System.Drawing.PointF((float)client.X, (float)client.Y);
        UserInterfaceControl.RaiseMouseMove(new MouseState(view, at, MouseButton.None));
        // The target is formatted with the invariant culture so a comma decimal separator cannot
        // break the X,Y,Z text. It is queued before the button press.
        HostInput.Enqueue(FormattableString.Invariant($"{to.X},{to.Y},{to.Z}"));
        UserInterfaceControl.RaiseMouseDown(new MouseState(view, at, MouseButton.Left));
        return component;
      }
      finally
      {
        // Runs even when an assert in before fails, so the component leaves its document in every
        // case.
        component.OnPingDocument().RemoveObject(component, false);
      }
    }

    [Fact]
    public void LinearWidgetDraggedAlongItsLineSolvesAtTheNewParameter()
    {
      var line = new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0));

      // The widget is pressed at the line's middle (5, 0, 0) and dragged to (8, 3, 0). The
      // expected result is the projection onto the line: parameter 0.8, length 8 and point (8, 0,
      // 0), with the off-line Y of 3 dropped.
      var component = DragWidget<LinearWidgetComponent>(new Guid("461601EA-5330-4938-9152-B0D77116DCE4"), line,
        c => Assert.Equal(0.5, ((GH_Number)c.Output(0).Single()).Value),
        viewport => (new Point3d(5, 0, 0), new Point3d(8, 3, 0)));

      Assert.Equal(0.8, ((GH_Number)component.Output(0).Single()).Value, 5);
      Assert.Equal(8.0, ((GH_Number)component.Output(1).Single()).Value, 4);
      Assert.True(((GH_Point)component.Output(2).Single()).Value.DistanceTo(new Point3d(8, 0, 0)) < 1e-4);
    }

    [Fact]
    public void RotationWidgetTurnedOnItsDialSolvesAtTheNewAngle()
    {
      // The dial is 75 pixels from its centre in the view; it is pressed at 45 degrees and turned to 135.
      Point3d OnDial(RhinoViewport viewport, double degrees)
      {
        // The screen scale at the origin turns the 75-pixel radius into world units, so the points
        // stay on the dial at any zoom.
        viewport.GetWorldToScreenScale(Point3d.Origin, out var pixelsPerUnit);
        var angle = RhinoMath.ToRadians(degrees);
        return new Point3d(75.0 / pixelsPerUnit * Math.Cos(angle), 75.0 / pixelsPerUnit * Math.Sin(angle), 0);
      }

      // Pressing at 45 degrees and turning to 135 is a 90-degree turn, expected as pi / 2 radians
      // from a start of 0.
      var component = DragWidget<RotationWidgetComponent>(new Guid("A2C79FAD-7CC0-498A-9316-6A103D749E1C"), Plane.WorldXY,
        c => Assert.Equal(0.0, ((GH_Number)c.Output(0).Single()).Value),
        viewport => (OnDial(viewport, 45), OnDial(viewport, 135)));

      Assert.Equal(Math.PI / 2, ((GH_Number)component.Output(0).Single()).Value, 4);
    }
  }
}
