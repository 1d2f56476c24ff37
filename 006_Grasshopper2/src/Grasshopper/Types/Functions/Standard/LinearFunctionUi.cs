/*
 * Edits a linear function through two draggable grips that start on the line at x = 0 and x = 1.
 * Dragging them rebuilds the function through LinearFunction.FromPoints, so placing both at the
 * same x gives a NaN line. Hit-testing and drawing work on the line through the two grips.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
  [IoId("00000000-0db5-431d-b029-24eca4d4b75f")]
  internal class LinearFunctionUi : FunctionUi<LinearFunction>
  {
    public LinearFunctionUi(LinearFunction function)
      : base(function, AbstractIcon.FromName("LinearFunction"))
    {
      Arguments.AddVector(0, new Nomen("A", "First coincidence vertex."), new Point2d(0.0, function.Y(0.0)));
      Arguments.AddVector(1, new Nomen("B", "Second coincidence vertex."), new Point2d(1.0, function.Y(1.0)));
    }

    public LinearFunctionUi(IReader reader)
      : base(reader)
    {
    }

    protected override LinearFunction CreateFromArguments()
    {
      var a = Arguments.FindVector(0);
      var b = Arguments.FindVector(1);
      return LinearFunction.FromPoints(a.Location, b.Location);
    }

    /// <summary>
    /// Builds a Rhino line at z = 0 through the grips. The distance and projection below pass
    /// false, so they treat it as infinite rather than as the segment between the grips.
    /// </summary>
    private Line ToLine()
    {
      var rv0 = Arguments.FindVector(0);
      var rv1 = Arguments.FindVector(1);
      var p0 = rv0.Location;
      var p1 = rv1.Location;
      return new Line(p0.X, p0.Y, 0.0, p1.X, p1.Y, 0.0);
    }

    public override double EstimateDistance(Point2d locus, double radius)
    {
      var l = ToLine();
      return l.DistanceTo(new Point3d(locus.X, locus.Y, 0.0), false);
    }

    public override Point2d EstimateProjection(Point2d locus, double radius)
    {
      var l = ToLine();
      var pt = l.ClosestPoint(new Point3d(locus.X, locus.Y, 0.0), false);
      return new Point2d(pt.X, pt.Y);
    }

    /// <summary>
    /// Trims the visible x range so the single segment ends where the line leaves the frame at top
    /// or bottom. For an x frame of −10..10 and a y frame of −5..5, with A = 1 and B = 0, x runs
    /// from −5 to 5. A falling line meets Y.Max on the left, so the two bounds swap roles. Slopes
    /// within 0.0001 of zero keep the full frame width.
    /// </summary>
    protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
    {
      var line = Func;

      double x0 = graphics.Frame.X.Min;
      double x1 = graphics.Frame.X.Max;

      if (line.A > 0.0001)
      {
        x0 = Math.Max(x0, (graphics.Frame.Y.Min - line.B) / line.A);
        x1 = Math.Min(x1, (graphics.Frame.Y.Max - line.B) / line.A);
      }
      else if (line.A < -0.0001)
      {
        x0 = Math.Max(x0, (graphics.Frame.Y.Max - line.B) / line.A);
        x1 = Math.Min(x1, (graphics.Frame.Y.Min - line.B) / line.A);
      }

      var y0 = line.Y(x0);
      var y1 = line.Y(x1);

      yield return new[] {new Point2d(x0, y0), new Point2d(x1, y1)};
    }
  }
}
