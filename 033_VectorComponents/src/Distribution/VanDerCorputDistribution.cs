/*
 * Fills a rectangle with a two-dimensional van der Corput point sequence and supplies a tooltip
 * preview of the same sequence. Process follows the same steps as the cube version: it reads the
 * count and the rectangle, returns an empty twig for a count of zero or less, generates
 * unit-square samples, and maps them with one scale-then-orient transform. The reader constructor
 * patches stored instances that have only the count input so that Process can still read a
 * rectangle at input index 1. The tooltip painter draws a fixed 50-point sample and ignores the
 * component's inputs.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using GrasshopperIO;
using Rhino.Geometry;
using Eto.Drawing;

namespace VectorComponents.Distribution
{
  [IoId("00000000-2FE1-49BE-BF35-F8750C0427CA")]
  [Author("AlexK")]
  [Obsolete]
  public sealed class VanDerCorputDistribution : Component, ICustomTooltipPainter
  {
    public VanDerCorputDistribution() : base(new Nomen("Van-der-Corput Square", "Generate a two-dimensional van-der-Corput distribution of points in a square.", "Vector", "Spread", 11, Rank.Hidden)) {}
    #region I/O

    /// <summary>
    /// Instances read with a single input get a rectangle input appended, with the same unit-square
    /// default, name and nickname that AddInputs would create. Without it, GetItem(1) in Process
    /// would have no parameter to read from.
    /// </summary>
    public VanDerCorputDistribution(IReader reader) : base(reader)
    {
      // Temporary compatibility measure.
      if (this.Parameters.InputCount == 1)
      {
        var p = new RectangleParameter(new Nomen("Square", "Square or rectangular region to fill."), Grasshopper2.Parameters.Access.Item).Set(new Rectangle3d(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1)));
        p.UserName = "S";
        this.Parameters.AddInput(p);
      }
    }

    protected override void AddInputs(InputAdder inputs)
    {
      _ = inputs.AddInteger("Count", "N", "Sample count.", new UiInteger(100, 1, 1000));
      // The default unit square on world XY leaves the generated coordinates unchanged.
      _ = inputs.AddRectangle("Square", "S", "Square or rectangular region to fill.").Set(new Rectangle3d(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1)));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      _ = outputs.AddPoint("Points", "Pt", "Point distribution in the square.", Grasshopper2.Parameters.Access.Twig);
    }
    #endregion

    #region Processing

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out int n);
      _ = access.GetItem(1, out Rectangle3d square);

      access.RectifyNonNegative(ref n, "n");

      if (n <= 0)
      {
        access.SetTwig(0, Garden.TwigEmpty<int>());
        return;
      }

      PseudoRandom.VanDerCorputUnitSquare(n, out double[] x, out double[] y);

      // RecenterPlane(0) moves the plane origin to the rectangle's first corner, so unit-square
      // point (0,0) maps onto that corner.
      square.RecenterPlane(0);
      // The Z scale of zero flattens the points, which already have z = 0, onto the rectangle
      // plane. Width and height stretch the unit square; for a 4 by 2 rectangle, sample (0.5, 0.5)
      // becomes (2, 1) before it is reoriented.
      var destination = Rhino.Geometry.Transform.Scale(Plane.WorldXY, square.Width, square.Height, 0);
      var xform = Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, square.Plane) * destination;
      var rs = new Point3d[n];
      for (int i = 0; i < n; i++)
      {
        var p = new Point3d(x[i], y[i], 0);
        p.Transform(xform);
        rs[i] = p;
      }

      access.SetTwig(0, rs);
    }
    #endregion

    #region Tooltip

    Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter
    {
      get
      {
        // The preview is drawn on a 100-unit canvas with an inset of 10 on each side, so the
        // samples occupy an 80 by 80 area.
        var vb = new Builder(100);
        using (vb.WithFill(StandardColours.CornflowerBlue))
        {
          PseudoRandom.VanDerCorputUnitSquare(50, out double[] x, out double[] y);
          for (int i = 0; i < x.Length; i++)
          {
            // Maps unit coordinates into the range 10 to 90; for example x = 0.5 gives 10 + 40 =
            // 50, the centre of the canvas.
            float xi = 10 + ((float) x[i] * 80.0f);
            float yi = 10 + ((float) y[i] * 80.0f);
            vb.Circle(xi, yi, 2, null);
          }
        }
        return vb.PainterDelegate();
      }
    }
    #endregion
  }
}
