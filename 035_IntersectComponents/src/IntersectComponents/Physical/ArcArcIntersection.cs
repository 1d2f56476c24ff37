/*
 * Intersects two arcs using Intersection.ArcArc and reports up to two points, their parameters on
 * the first arc, and an integer type code. The type output is set on every path, including invalid
 * input. The point and parameter outputs are filled only for the single-point and two-point cases.
 * The tolerance is read and clamped to be non-negative before the arcs are checked.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ArcArcType = Rhino.Geometry.Intersect.ArcArcIntersection;

namespace IntersectComponents.Physical;

[IoId("00000000-c472-481d-bb4e-679973d13f3d")]
[Author("JaneD")]
public sealed class ArcArcIntersection : Component, IPinCushion
{
  public ArcArcIntersection()
    : base(new Nomen("Arc-Arc", "Find the intersection points of two circular arcs.", "Intersect", "Intersection", 1, Rank.Normal))
  { }

  public ArcArcIntersection(IReader reader)
    : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    // The default first arc is a full unit circle on world XY centred at the origin.
    inputs.AddArc("First Arc", "A1", "First arc for intersection.").Set(new Arc(Plane.WorldXY, 1, 2 * Math.PI));
    // The default second arc is three quarters of a unit circle centred at (1,1,0), running from
    // (2,1,0) to (1,0,0), so the defaults cross at (0,1,0) and (1,0,0).
    inputs.AddArc("Second Arc", "A2", "Second arc for intersection.").Set(new Arc(new Circle(new Point3d(1, 1, 0), 1), 3 * Math.PI / 2));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Point A", "Pa", "First intersection point.");
    outputs.AddPoint("Point B", "Pb", "Second intersection point.");
    // Both parameter outputs are measured on the first arc, not on the second.
    outputs.AddNumber("Parameter A", "Ta", "Parameter of the first intersection on arc 1.");
    outputs.AddNumber("Paramerer B", "Tb", "Parameter of the second intersection on arc 1.");
    // The preset values copy the ArcArcType codes, so the integer output can be shown by name.
    var typePin = outputs.AddInteger("Type", "Ty", "Type of intersection.");
    typePin.Presets.Add("None", "Arcs do not intersect.", (int)ArcArcType.None);
    typePin.Presets.Add("One Point", "Arcs intersect at a single point.", (int)ArcArcType.Single);
    typePin.Presets.Add("Two Points", "Arcs intersect at two distinct points.", (int)ArcArcType.Multiple);
    typePin.Presets.Add("Overlap", "Arcs fully or partially overlap.", (int)ArcArcType.Overlap);
  }

  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem<Arc>(0, out var arcA);
    access.GetItem<Arc>(1, out var arcB);
    access.GetTolerance(out double tolerance);
    access.RectifyNonNegative(ref tolerance, "Tolerance");

    // An invalid arc ends processing with type None and no points.
    if (!arcA.IsValid || !arcB.IsValid)
    {
      access.SetItem(4, (int)ArcArcType.None);
      return;
    }

    var state = Intersection.ArcArc(arcA, arcB, out var pt1, out var pt2);
    switch (state)
    {
      case ArcArcType.None:
        access.SetItem(4, (int)ArcArcType.None);
        break;
      case ArcArcType.Single:
        // In the single-point case only Point A and Parameter A are set; the B outputs stay empty.
        double pa0 = arcA.ClosestParameter(pt1);
        access.SetItem(0, pt1);
        access.SetItem(2, pa0);
        access.SetItem(4, (int)ArcArcType.Single);
        break;
      case ArcArcType.Multiple:
        double pb0 = arcA.ClosestParameter(pt1);
        double pb1 = arcA.ClosestParameter(pt2);
        access.SetItem(0, pt1);
        access.SetItem(1, pt2);
        access.SetItem(2, pb0);
        access.SetItem(3, pb1);
        access.SetItem(4, (int)ArcArcType.Multiple);
        break;
      // Overlap reports only the type, with no points or parameters.
      case ArcArcType.Overlap:
        access.SetItem(4, (int)ArcArcType.Overlap);
        break;
    }
  }
}
