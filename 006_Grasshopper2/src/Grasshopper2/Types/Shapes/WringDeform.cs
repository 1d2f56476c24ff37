/*
 * Wrings space around a plane. Each point rotates about the plane's Z axis, through its origin, by
 * an angle given by a Function of the point's signed distance from the plane. The deform persists
 * its plane, angle function and unit flag, and CreateMorph passes them to a private SpaceMorph
 * that rotates each point.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes;

[IoId("00000000-548d-4fba-a927-d8de3160a37c")]
public sealed class WringDeform : Deform
{
  public WringDeform(Plane plane, Function angle, bool degrees)
  {
    Plane = plane;
    // A null function is replaced by a Function converted from 0, so the morph always has a
    // function to evaluate.
    Angle = angle ?? (Function)0;
    Degrees = degrees;
  }

  public WringDeform(IReader reader)
  {
    Plane = reader.Plane("Plane");
    Angle = reader.Storable<Function>("Angle") ?? (Function)0;
    Degrees = reader.Boolean("Degrees");
  }

  public override void Store(IWriter writer)
  {
    writer.Plane("Plane", Plane);
    writer.Storable("Angle", Angle);
    writer.Boolean("Degrees", Degrees);
  }

  public override string ToString() => "Wring";

  public override string ToStringDetails() => Degrees ? Angle.Notation + "°" : Angle.Notation + " rad";

  public override bool IsValid(out string reasonWhyNot)
  {
    if (!Plane.IsValid)
    {
      reasonWhyNot = "Plane is invalid.";
      return false;
    }

    reasonWhyNot = null;
    return true;
  }

  public Plane Plane { get; }

  public bool Degrees { get; }

  public Function Angle { get; }

  public override SpaceMorph CreateMorph() => new WringMorph(Plane, Angle, Degrees);

  private sealed class WringMorph : SpaceMorph
  {
    public WringMorph(Plane plane, Function angle, bool degrees)
    {
      _plane = plane;
      _angle = angle;
      _degrees = degrees;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      var d = _plane.DistanceTo(point);
      var a = _angle.Y(d);

      // When the flag is set, the function's value is read as degrees, so 90 becomes π/2.
      if (_degrees)
        a *= Math.PI / 180.0;

      var xform = Transform.Rotation(a, _plane.ZAxis, _plane.Origin);
      return xform * point;
    }

    private readonly Plane _plane;
    private readonly Function _angle;
    private readonly bool _degrees;
  }
}
