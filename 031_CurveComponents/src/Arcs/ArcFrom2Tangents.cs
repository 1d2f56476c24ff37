/*
 * Builds the two arcs that start at a point, leave along a start tangent and finish heading along
 * an end tangent. Process samples the tangent and size fields at the start point, rejects zero,
 * anti-parallel or (in radius mode) parallel input, and outputs a straight segment when parallel
 * tangents come with a length. Otherwise Solve runs once in the plane spanned by both tangents and
 * once in its mirror. It builds a small arc at the world origin, scales it to the requested radius
 * or length, then moves it onto the start point and tangent.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using Rhino.Geometry;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-40e7-4f5a-9ade-cd0a90fdc698")]
public sealed class ArcFrom2Tangents : Component
{
  public ArcFrom2Tangents() : base(new Grasshopper2.UI.Nomen("Arc 2 Tangents", "Create an arc out of a start point and two end tangents.", "Curve", "Conic", 20, Grasshopper2.UI.Rank.Obscure))
  { }

  public ArcFrom2Tangents(GrasshopperIO.IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Start Point", "Pa", "Arc start point.", Grasshopper2.Parameters.Access.Item).Set(Point3d.Origin);
    inputs.AddField("Start Tangent", "Ta", "Arc start tangent.", Grasshopper2.Parameters.Access.Item).Set(new Vector3d(1.0, 0.0, 0.0));
    inputs.AddField("End Tangent", "Tb", "Arc end tangent.", Grasshopper2.Parameters.Access.Item).Set(new Vector3d(0.0, 1.0, 0.0));
    inputs.AddField("Size", "Sz", "Arc size. Positive values are interpreted as radii, negative values as lengths.", new Grasshopper2.UI.UiNumber(2, 1, -100, 100), Grasshopper2.Parameters.Access.Item);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Left Arc", "Al", "Lefthand arc from start point.", Grasshopper2.Parameters.Access.Item);
    outputs.AddCurve("Right Arc", "Ar", "Righthand arc from start point.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Point3d pa);
    access.GetItem(1, out Field ta);
    access.GetItem(2, out Field tb);
    access.GetItem(3, out Field sz);
    // All three fields are read at the start point, so a varying field gives the value it holds
    // there.
    var dataTa = ta.VectorAt(pa);
    var dataTe = tb.VectorAt(pa);
    var dataSz = sz.ScalarAt(pa);

    access.VerifyNonZeroVector(dataTa, "start tangent");
    access.VerifyNonZeroVector(dataTe, "end tangent");
    // A size this close to zero can be neither a radius nor a length, so nothing is output.
    if (Math.Abs(dataSz) < 1e-32)
    {
      access.AddError("Invalid Input", "The size value may not be zero.");
      return;
    }

    // IsParallelTo returns 1 for parallel, -1 for anti-parallel and 0 otherwise, with a tolerance
    // of 1e-6.
    var isParallel = dataTa.IsParallelTo(dataTe, 1e-6);
    if (isParallel == -1)
    {
      access.AddError("Anti-parallel Input", "Tangent vectors may not be anti-parallel.");
      return;
    }
    if (isParallel == 1)
    {
      // With parallel tangents only a straight segment fits, and only length mode gives it a size:
      // a size of -4 yields a 4-unit line along the start tangent, sent to the first output alone.
      if (dataSz < 0.0)
      {
        dataTa.Unitize();
        dataTa *= -dataSz;
        access.SetItem(0, new Line(pa, dataTa));
        return;
      }
      else
      {
        access.AddError("Parallel Input", "Tangent vectors may not be parallel in radius mode.");
        return;
      }
    }

    // The x-axis follows the start tangent, and the end tangent lies on the positive-y side.
    var arcPlane = new Plane(pa, dataTa, dataTe);
    // Same origin and x-axis with the y-axis reversed, so its normal points the other way and it
    // yields the mirror solution.
    var targetPlane = new Plane(arcPlane.Origin, arcPlane.XAxis, -arcPlane.YAxis);
    var arc0 = Solve(arcPlane, dataTe, dataSz);
    var arc1 = Solve(targetPlane, dataTe, dataSz);

    // The two normals are opposite, so their angles to (1,1,1) add up to pi; the plane whose
    // normal leans more towards (1,1,1) feeds the first output, and a tie puts arc1 first.
    double theta255 = Vector3d.VectorAngle(new Vector3d(1, 1, 1),arcPlane.ZAxis);
    double theta265 = Vector3d.VectorAngle(new Vector3d(1, 1, 1),targetPlane.ZAxis);
    if (theta255 < theta265){
      access.SetItem(0, arc0);
      access.SetItem(1, arc1);
    }
    else{
      access.SetItem(0, arc1);
      access.SetItem(1, arc0);
    }
  }

  private static Arc Solve(Plane targetPlane, Vector3d endTangent, double size)
  {
    // The end tangent's plane coordinates give its angle from the start tangent (the plane's
    // x-axis).
    targetPlane.ClosestParameter(targetPlane.Origin + endTangent, out double x, out double y);
    double theta155 = Math.Atan2(y, x);
    // A negative angle is remapped and the plane's y-axis reversed before the arc is built turning
    // anticlockwise.
    if (theta155 < 0.0)
    {
      theta155 = Math.Tau - theta155;
      targetPlane = new Plane(targetPlane.Origin, targetPlane.XAxis, -targetPlane.YAxis);
    }

    // An arc tangent to +X at the origin that ends at chord angle theta/2 turns through theta, so
    // its end tangent matches. With theta = pi/2 the end is (0.707, 0.707), the chord is 1 and the
    // radius is 0.707.
    var circle = new Circle(Plane.WorldXY, 1);
    var mid = circle.PointAt(theta155 / 2);
    var arc = new Arc(Point3d.Origin, Vector3d.XAxis, mid);

    var radius = size;
    // In length mode the scale factor becomes -size / arc.Length, so the final arc length equals
    // -size. A size of -3 with a unit arc of length L scales by 3 / L.
    if (size < 0.0)
      radius = arc.Radius * (-size / arc.Length);

    var x2p = Transform.PlaneToPlane(Plane.WorldXY, targetPlane);
    var scale = Transform.Scale(Point3d.Origin, radius / arc.Radius);
    // The scale runs first, about the world origin, then the plane mapping puts the origin on the
    // start point and +X along the start tangent.
    arc.Transform(x2p * scale);

    return arc;
  }
}
