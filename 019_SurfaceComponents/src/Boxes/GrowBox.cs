/*
 * Enlarges a box, in its own plane coordinates, until it reaches one point or a whole twig of
 * points. Each point is expressed as x and y parameters on the box plane plus a signed distance
 * from it, and the box interval bounds are widened to cover these values.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Boxes
{
  /// <summary>
  /// Adjust a box to fit points.
  /// </summary>
  [IoId("00000000-AC02-4DE3-9116-BFDB0B9392CE")]
  [Author("ObleDor")]
  public sealed class GrowBox : Component
  {
    /// <summary>
    /// Instance a new <see cref="GrowBox"/> component.
    /// </summary>
    public GrowBox()
      : base(new Grasshopper2.UI.Nomen("Grow Box", "Grow a box to include a point.",
        "Surface", "Primitive", 11))
    {
    }

    /// <summary>
    /// Instance a new <see cref="GrowBox"/> component.
    /// Used during de-serialisation.
    /// </summary>
    public GrowBox(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Parameter<Box> box = inputs.AddBox(
        "Box", "Bx", "Initial box to grow.");
      box.Set(new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(0, 0.5)));

      Parameter<Point3d> point = inputs.AddPoint(
        "Point(s)", "Pt", "Point or points to include.");
      // ItemsAndTwigs lets the point input arrive either one item at a time or as a whole twig,
      // and Process checks which case applies with AccessIn.
      point.AccessVariability = AccessVariability.ItemsAndTwigs;
      point.Set(new Point3d(2.0, 0.0, 0.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBox("Box", "Bx",
        "Smallest box big enough to contain the original box and the point.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Box box);

      IEnumerable<Point3d> points;

      var point = access.AccessIn(1);
      if (point == Access.Item)
      {
        access.GetItem(1, out Point3d pt);
        points = new Point3d[] { pt };
      }
      else
      {
        access.GetTwig(1, out Twig<Point3d> pt);
        // NonNullItems leaves out null entries, so an empty or all-null twig leaves the bounds
        // unchanged.
        points = pt.NonNullItems;
      }

      // Starting from Min and Max puts the result in increasing order even if the input intervals
      // were decreasing.
      double x0 = box.X.Min;
      double x1 = box.X.Max;
      double y0 = box.Y.Min;
      double y1 = box.Y.Max;
      double z0 = box.Z.Min;
      double z1 = box.Z.Max;

      foreach (var p in points)
      {
        box.Plane.ClosestParameter(p, out double x, out double y);
        // The distance is signed, so points below the plane lower z0. With the default box, x [-1,
        // 1], and the point (2, 0, 0), x1 becomes 2 and the result spans [-1, 2] in x.
        double z = box.Plane.DistanceTo(p);

        x0 = Math.Min(x0, x);
        x1 = Math.Max(x1, x);
        y0 = Math.Min(y0, y);
        y1 = Math.Max(y1, y);
        z0 = Math.Min(z0, z);
        z1 = Math.Max(z1, z);
      }

      var output = new Box(box.Plane, new Interval(x0, x1), new Interval(y0, y1), new Interval(z0, z1));
      access.SetItem(0, output);
    }
  }
}
