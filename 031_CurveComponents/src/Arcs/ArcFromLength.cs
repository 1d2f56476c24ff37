/*
 * Builds an arc centred on a plane's origin that starts at a point projected onto the plane and
 * runs for a given length. The radius is the distance from the origin to the projected start. The
 * sweep is the length divided by the radius, so a negative length sweeps the other way. Lengths
 * longer than the circumference raise a warning but still produce an arc.
 */
using System;
using Grasshopper2.Components;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-878f-4840-bcca-f41cd6793624")]
public sealed class ArcFromLength : Component
{

  public ArcFromLength() : base(new Grasshopper2.UI.Nomen("Arc From Length", "Create an arc out of a start point and a length.", "Curve", "Conic", 20, Grasshopper2.UI.Rank.Obscure))
  { }

  public ArcFromLength(GrasshopperIO.IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPlane("Arc Plane", "Pl", "Arc base plane.", Grasshopper2.Parameters.Access.Item).Set(Plane.WorldXY);
    inputs.AddPoint("Arc Start", "Pt", "Arc start point.", Grasshopper2.Parameters.Access.Item).Set(new Point3d(1, 0, 0));
    inputs.AddField("Length", "Ln", "Arc length, give negative length for clockwise arcs.", new Grasshopper2.UI.UiNumber(2, 1, -100, 100), Grasshopper2.Parameters.Access.Item);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddArc("Arc", "Ar", "Arc defined by start point and length.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Plane pl);
    access.GetItem(1, out Point3d pt);
    access.GetItem(2, out Grasshopper2.Types.Fields.Field length);
    // The start is moved onto the plane first, so radius and start angle are measured in the
    // plane.
    pt = pl.ClosestPoint(pt);
    // A start on the origin would give a zero radius and a division by zero in the sweep.
    access.VerifyNonCoincident(pl.Origin, pt, "arc centre", "arc start");

    var startAngle = pl.Angle(pt);
    var radius = pl.Origin.DistanceTo(pt);
    var circumference = Math.Tau * radius;
    // The expression reduces to length / radius: a radius of 2 and a length of 3 give a sweep of
    // 1.5 rad.
    var sweep = length.ScalarAt(pl.Origin) / circumference * Math.Tau;
    // With radius 1 and length 7 the sweep is 7 rad, above Tau (about 6.283); the warning is
    // raised but the arc is still output.
    if (Math.Abs(sweep) > Math.Tau) access.AddWarning("Invalid length constraint.", "Arc length exceeds arc circumference.");

    var circle = new Circle(pl, radius);
    var arc = new Arc(circle, new Interval(startAngle, startAngle + sweep));

    access.SetItem(0, arc);
  }
}
