/*
 * Cuts a box into slabs across its x-direction at the positions of input points. Each point is
 * projected to its coordinate along the box plane's x-axis, the distinct values are gathered, and
 * the box X interval is split at them. Each resulting sub-interval becomes a box that keeps the
 * original plane, Y and Z.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Boxes
{
  /// <summary>
  /// Split a box in the x-direction.
  /// </summary>
  [IoId("00000000-A699-4460-BF2E-8136AEFA5044")]
  [Author("ObleDor")]
  public sealed class SplitBoxX : Component
  {
    /// <summary>
    /// Instance a new <see cref="SplitBoxX"/> component.
    /// </summary>
    public SplitBoxX()
      : base(new Grasshopper2.UI.Nomen("Split Box X", "Split a box into smaller boxes along the x-direction.",
        "Surface", "Primitive", 11))
    {
    }

    /// <summary>
    /// Instance a new <see cref="SplitBoxX"/> component.
    /// Used during de-serialisation.
    /// </summary>
    public SplitBoxX(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Parameter<Box> box = inputs.AddBox(
        "Box", "Bx", "Box to split.");
      box.Set(new Box(Plane.WorldXY, new Interval(0, 2), new Interval(0, 1), new Interval(0, 0.5)));

      Parameter<Point3d> points = inputs.AddPoint(
        "Points", "Pt", "Points at which to split.",
        Access.Twig, Requirement.MayBeNull);
      points.Set(new Point3d(0.5, 0.5, 0.5), new Point3d(1.0, 0.5, 0.5));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBox("Boxes", "Bx",
        "Split box fragments.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Box box);
      access.GetTwig(1, out Twig<Point3d> pts);

      // Without points, the input box itself is output as the only fragment instead of being split
      // at nothing.
      if (pts == null || pts.ItemCount == 0)
      {
        access.SetTwig(0, new Box[] { box });
        return;
      }

      var set = new HashSet<double>();
      foreach (var pt in pts.NonNullItems)
      {
        // Only the first parameter, along the plane's x-axis, is kept, and the y coordinate is
        // discarded. The HashSet drops exactly equal values, so two points with the same x produce
        // a single cut.
        box.Plane.ClosestParameter(pt, out double t, out _);
        set.Add(t);
      }
  
      Box[] boxes = box.X.Split(set.ToArray()).Convert(i => new Box(box.Plane, i, box.Y, box.Z));
      access.SetTwig(0, boxes);
    }
  }
}
