using System;

using Rhino.Geometry;
using Rhino.Geometry.Morphs;

using Grasshopper2.Extensions;

using GrasshopperIO;

namespace Grasshopper2.Types.Shapes;

/// <summary>
/// Rotate around center up to specified angle inside radius.
/// </summary>
[IoId("00000000-BFE1-4770-9D89-AD0012B11EE5")]
public sealed class MaelstromDeform : Deform
{
  /// <summary>
  /// No range or ordering is enforced between the radii here; IsValid checks only for finite
  /// values.
  /// </summary>
  public MaelstromDeform(Plane plane, double radius0, double radius1, double angle)
  {
    BasePlane = plane;
    Radius0 = radius0;
    Radius1 = radius1;
    Angle = angle;
  }

  public MaelstromDeform(IReader reader)
  {
    BasePlane = reader.Plane("BasePlane");
    Radius0 = reader.Number64("Radius0");
    Radius1 = reader.Number64("Radius1");
    Angle = reader.Number64("Angle");
  }

  public override void Store(IWriter writer)
  {
    writer.Plane("BasePlane", BasePlane);
    writer.Number64("Radius0", Radius0);
    writer.Number64("Radius1", Radius1);
    writer.Number64("Angle", Angle);
  }



  public override string ToString()
  {
    return "Maelstrom";
  }
  public override string ToStringDetails()
  {
    var r0 = Radius0;
    var r1 = Radius1;
    var angle = Angle;

    return $"{r0} {r1} {angle}";
  }





  /// <summary>
  /// Only finiteness is checked, so negative or equal radii and any angle size are accepted.
  /// </summary>
  public override bool IsValid(out string? reasonWhyNot)
  {
    if (BasePlane.IsValid == false)
    {
      reasonWhyNot = "Plane is invalid.";
      return false;
    }
    if (Double.IsNaN(Radius0) || double.IsInfinity(Radius0))
    {
      reasonWhyNot = "Starting radius is invalid.";
      return false;
    }
    if (Double.IsNaN(Radius1) || double.IsInfinity(Radius1))
    {
      reasonWhyNot = "Ending radius is invalid.";
      return false;
    }
    if (Double.IsNaN(Angle) || double.IsInfinity(Angle))
    {
      reasonWhyNot = "Angle is invalid.";
      return false;
    }

    reasonWhyNot = null;
    return true;
  }



  /// <summary>
  /// The (optionally infinte) rotational axis along the plane's z-axis.
  /// </summary>
  public Plane BasePlane { get; }
  /// <summary>
  /// Starting radius at which to interpolate in-between <see cref="Radius0"/> and <see cref="Radius1"/>.
  /// </summary>
  public double Radius0 { get; }
  /// <summary>
  /// Ending radius at which to interpolate in-between <see cref="Radius0"/> and <see cref="Radius1"/>.
  /// </summary>
  public double Radius1 { get; }
  /// <summary>
  /// Angle (radians) to spin geometry in-between <see cref="Radius0"/> and <see cref="Radius1"/>.
  /// </summary>
  public double Angle { get; }



  public override SpaceMorph CreateMorph()
  {
    // A new morph is built on each call, while Deform.ToMorph caches the result.
    return new MaelstromSpaceMorph(BasePlane, Radius0, Radius1, Angle);
  }
}
