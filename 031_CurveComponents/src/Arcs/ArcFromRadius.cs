/*
 * Finds the arcs of a given radius between two points on a plane. It works in the plane's 2D
 * coordinates and finds the two circle centres on the perpendicular bisector of the chord. On each
 * circle it takes the two bisector points that lie one radius from its centre. Each of the four
 * outputs is the three-point arc from start to end through one of those points, giving the short
 * and long arc of each circle.
 */
using System;
using Grasshopper2.Components;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-8edf-4851-a276-796d6ca1145f")]
public sealed class ArcFromRadius : Component
{
  public ArcFromRadius() : base(new Grasshopper2.UI.Nomen("Arc From Radius", "Create an arc with a specified radius.", "Curve", "Conic", 30, Grasshopper2.UI.Rank.Obscure))
  { }

  public ArcFromRadius(GrasshopperIO.IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPlane("Base Plane", "Pl", "Arc base plane.", Grasshopper2.Parameters.Access.Item).Set(Plane.WorldXY);
    inputs.AddPoint("Start Point", "Pa", "Arc start point.", Grasshopper2.Parameters.Access.Item).Set(new Point3d(0, 0, 0));
    inputs.AddPoint("End Point", "Pb", "Arc end point.", Grasshopper2.Parameters.Access.Item).Set(new Point3d(2, 2, 0));
    inputs.AddNumber("Radius", "Rd", "Arc radius.", Grasshopper2.Parameters.Access.Item).Set(5.0);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddArc("Arc LL", "LL", "Left-most arc of the left circle solution.", Grasshopper2.Parameters.Access.Item);
    outputs.AddArc("Arc LR", "LR", "Right-most arc of the left circle solution.", Grasshopper2.Parameters.Access.Item);
    outputs.AddArc("Arc RL", "RL", "Left-most arc of the right circle solution.", Grasshopper2.Parameters.Access.Item);
    outputs.AddArc("Arc RR", "RR", "Right-most arc of the right circle solution.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Plane pl);
    access.GetItem(1, out Point3d pa);
    access.GetItem(2, out Point3d pb);
    access.GetItem(3, out double dataRd);

    // Both points are expressed in the plane's u,v coordinates and mapped back with PointAt, so
    // any offset from the plane is dropped.
    var p_a = pl.ProjectUV(pa);
    var p_b = pl.ProjectUV(pb);
    access.VerifyNonCoincident(p_a, p_b, "start point", "end point");

    var dir = p_b - p_a;
    var fw = dir.Length;
    dir.Unitize();
    var mid = 0.5 * p_a + 0.5 * p_b;
    // nor is the chord direction turned a quarter turn anticlockwise, pointing along the
    // perpendicular bisector.
    var nor = new Vector2d(-dir.Y, dir.X);

    Point2d pc0;
    Point2d pc1;

    // A radius no larger than half the chord cannot reach both points, so it is raised to exactly
    // half and both centres collapse onto the midpoint. The outputs then pair up into two
    // semicircles, each emitted twice.
    if (dataRd <= 0.5 * fw)
    {
      dataRd = 0.5 * fw;
      pc0 = mid;
      pc1 = mid;
    }
    else
    {
      // Distance from the midpoint to each centre: for (0,0) to (2,2) the chord is 2.828, and with
      // radius 5 the offset is sqrt(25 - 2) ≈ 4.796.
      var off = Math.Sqrt(dataRd * dataRd - 0.25 * fw * fw);
      pc0 = mid - nor * off;
      pc1 = mid + nor * off;
    }

    // Each centre gives one point beyond itself from the chord, on the long arc, and one across
    // the chord, on the short arc.
    var l0 = pc0 - nor * dataRd;
    var l1 = pc0 + nor * dataRd;
    var r0 = pc1 - nor * dataRd;
    var r1 = pc1 + nor * dataRd;

    var arc_ll = new Arc(pl.PointAt(p_a), pl.PointAt(r1), pl.PointAt(p_b));
    var arc_lr = new Arc(pl.PointAt(p_a), pl.PointAt(r0), pl.PointAt(p_b));
    var arc_rl = new Arc(pl.PointAt(p_a), pl.PointAt(l1), pl.PointAt(p_b));
    var arc_rr = new Arc(pl.PointAt(p_a), pl.PointAt(l0), pl.PointAt(p_b));

    access.SetItem(0, arc_ll);
    access.SetItem(1, arc_lr);
    access.SetItem(2, arc_rl);
    access.SetItem(3, arc_rr);
  }
}
