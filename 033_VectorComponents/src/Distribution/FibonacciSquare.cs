/*
 * Produces a Fibonacci point spread inside a rectangle. Unit-range sample coordinates from
 * PseudoRandom.FibonacciUnitSquare are scaled to the rectangle's width and height, then carried
 * onto its plane. The component is marked obsolete and hidden. The reader constructor adds the
 * rectangle input to deserialized instances that have only the count input. The tooltip draws a
 * fixed 50-sample preview of the same spread.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Rhino.Geometry;

namespace VectorComponents.Distribution;

[Obsolete]
[IoId("00000000-f6ab-46af-a832-e73bba67da4b")]
[Author("ObleDor")]
public sealed class FibonacciSquare : Component, ICustomTooltipPainter
{
  public FibonacciSquare()
    : base(new Nomen("Fibonacci Square", "Generate a two-dimensional Fibonacci distribution of points in a square.", "Vector", "Spread", 10, Rank.Hidden))
  {
  }

  public FibonacciSquare(IReader reader)
    : base(reader)
  {
    // A deserialized instance with a single input gets a Square input appended, preset to the unit
    // square on world XY, so that Process finds a rectangle at input index 1.
    if (Parameters.InputCount == 1)
    {
      var square = new RectangleParameter(new Nomen("Square", "Square or rectangular region to fill."))
      {
        UserName = "S",
      };
      _ = square.Set(new[] { new Rectangle3d(Plane.WorldXY, new Interval(0.0, 1.0), new Interval(0.0, 1.0)) });
      Parameters.AddInput(square);
    }
  }

  protected override void AddInputs(InputAdder inputs) {
    _ = inputs.AddInteger("Count", "N", "Sample count.", new UiInteger(100, 1, 1000));
    _ = inputs.AddRectangle("Square", "S", "Square or rectangular region to fill.").Set(new[] { new Rectangle3d(Plane.WorldXY, new Interval(0.0, 1.0), new Interval(0.0, 1.0)) });
  }

  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddPoint("Points", "Pt", "Point distribution on the square.", Access.Twig);
  }

  protected override void Process(IDataAccess access) {
    _ = access.GetItem(0, out int n);
    _ = access.GetItem(1, out Rectangle3d square);

    // ReSharper disable once RedundantArgumentDefaultValue
    access.RectifyNonNegative(ref n, "n");
    // Any count that is not above zero ends here with an empty output twig, and the generator is
    // never called.
    if (n <= 0)
    {
      access.SetTwig(0, Garden.TwigEmpty<int>());
      return;
    }

    PseudoRandom.FibonacciUnitSquare(n, out double[] x, out double[] y);
    // Recentering happens before square.Plane is read for the transform below, so the points
    // follow the recentred frame.
    square.RecenterPlane(0);

    // Scaling about the world origin with a zero Z factor flattens each sample onto XY, and
    // PlaneToPlane then moves it into the rectangle's frame. Because S is on the right, it is
    // applied first. For example, with width 4 and height 2, sample (0.5, 0.25) becomes (2, 0.5)
    // in square.Plane coordinates.
    var S = Transform.Scale(Plane.WorldXY, square.Width, square.Height, 0.0);
    var X = Transform.PlaneToPlane(Plane.WorldXY, square.Plane) * S;
    var P = new Point3d[n];
    for (int i = 0; i < n; i++)
    {
      var p = new Point3d(x[i], y[i], 0.0);
      p.Transform(X);
      P[i] = p;
    }

    access.SetTwig(0, P);
  }

  Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter
  {
    get {
      // The preview draws 50 samples as radius-2 circles, mapping each coordinate c to 10 + 80c so
      // that unit-range values land between 10 and 90.
      var builder = new Builder(100);
      using (builder.WithFill(SpecialColour.Shine)) {
        PseudoRandom.FibonacciUnitSquare(50, out var x, out var y);
        for (int i = 0; i < x.Length; i++) {
          float cx = 10F + ((float)x[i] * 80F);
          float cy = 10F + ((float)y[i] * 80F);
          builder.Circle(cx, cy, 2.0);
        }
      }
      return builder.PainterDelegate();
    }
  }
}
