using System;

using Rhino.Geometry;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;

using GrasshopperIO;


namespace Grasshopper2.Types.Shapes;

/// <summary>
/// Deformation which scales space inside or out by the specified magnitude radially around a seed point.
/// </summary>
[IoId("00000000-6a8a-4124-b849-08d6998accbe")]
public sealed class OffsetDeform : Deform
{
  public enum Seed
  {
    Point = 0,
    Plane = 1,
    Axis = 2,
    Curve = 3,
  };



  /// <summary>
  /// Construct an offset relative to a point.
  /// </summary>
  /// <param name="point"></param>
  /// <param name="factor"></param>
  public OffsetDeform(Point3d point, Function factor)
  {
    SeedType = Seed.Point;
    Point = point;
    Factor = factor ?? throw new ArgumentNullException(nameof(factor));
  }
  /// <summary>
  /// Construct an expansion relative to a plane.
  /// </summary>
  /// <param name="plane"></param>
  /// <param name="factor"></param>
  public OffsetDeform(Plane plane, Function factor)
  {
    SeedType = Seed.Plane;
    Plane = plane;
    Factor = factor ?? throw new ArgumentNullException(nameof(factor));
  }
  /// <summary>
  /// Construct an expansion relative to an axis.
  /// </summary>
  /// <param name="axis"></param>
  /// <param name="factor"></param>
  public OffsetDeform(Line axis, Function factor)
  {
    // A zero-length axis has no direction, so it falls back to a point seed at its start.
    if (axis.Length < 1e-16)
    {
      // Handle the point case.
      SeedType = Seed.Point;
      Point = axis.From;
    }
    else
    {
      SeedType = Seed.Axis;
      Axis = axis;
    }
    Factor = factor ?? throw new ArgumentNullException(nameof(factor));
  }
  /// <summary>
  /// Construct an expansion relative to a curve.
  /// </summary>
  /// <param name="curve"></param>
  /// <param name="factor"></param>
  public OffsetDeform(Curve curve, Function factor)
  {
    SeedType = Seed.Curve;
    Curve = curve ?? throw new ArgumentNullException(nameof(curve));
    Factor = factor ?? throw new ArgumentNullException(nameof(factor));
  }

  public OffsetDeform(IReader reader)
  {
    SeedType = (Seed)reader.Integer32("SeedType");
    // A missing factor defaults to 1.0 so the file still loads. The seed read below can still
    // throw.
    Factor = reader.Storable<Function>("Factor") ?? (Function)1.0; // Ignore read failure.

    // An unknown SeedType reads no seed, and CreateMorph then returns an identity morph.
    switch (SeedType)
    {
      case Seed.Point:
        Point = reader.Point3d("Point");
        break;

      case Seed.Plane:
        Plane = reader.Plane("Plane");
        break;

      case Seed.Axis:
        Axis = reader.Line("Axis");
        break;

      case Seed.Curve:
        Curve = (reader.CommonObject("Curve") as Curve) 
          ?? throw new StorableException("Rhino curve failed to deserialise.");
        break;
    }
  }

  public override void Store(IWriter writer)
  {
    writer.Integer32("SeedType", (int)SeedType);
    writer.Storable("Factor", Factor);

    switch (SeedType)
    {
      case Seed.Point:
        writer.Point3d("Point", Point);
        break;

      case Seed.Plane:
        writer.Plane("Plane", Plane);
        break;

      case Seed.Axis:
        writer.Line("Axis", Axis);
        break;

      case Seed.Curve:
        writer.CommonObject("Curve", Curve);
        break;
    }
  }

  public override string ToString()
  {
    return $"Offset {SeedType}";
  }
  public override string ToStringDetails()
  {
    return Factor.Notation;
  }

  public override bool IsValid(out string? reasonWhyNot)
  {
    if (SeedType == Seed.Plane)
    {
      if (Plane.IsValid == false)
      {
        reasonWhyNot = "Plane is invalid.";
        return false;
      }
    }
    if (SeedType == Seed.Curve)
    {
      if (Curve.IsValid == false)
      {
        reasonWhyNot = "Curve is invalid.";
        return false;
      }
    }

    reasonWhyNot = null;
    return true;
  }



  // Seed parameters.
  public Seed SeedType { get; }
  /// <summary>
  /// The seed point. Should be ignored if SeedType != Point.
  /// </summary>
  public Point3d Point { get; }
  /// <summary>
  /// The seed axis. Should be ignored if SeedType != Axis.
  /// </summary>
  public Line Axis { get; }
  /// <summary>
  /// The seed plane. Should be ignored if SeedType != Plane.
  /// </summary>
  public Plane Plane { get; }
  /// <summary>
  /// The seed curve. Should be ignored if SeedType != Curve.
  /// </summary>
  public Curve Curve { get; }

  /// <summary>
  /// Factor function.
  /// </summary>
  /// <remarks>
  /// y = factor(x) is a function, where x = distance from seed.
  /// The factor function may well be of the form f(x) = k x,
  /// kx displacing x by kx*(x as unit vector).
  /// </remarks>
  public Function Factor { get; }



  public override SpaceMorph CreateMorph()
  {
    return SeedType switch
    {
      Seed.Point => new OffsetPointMorph(Point, Factor),
      Seed.Plane => new OffsetPlaneMorph(Plane, Factor),
      Seed.Axis => new OffsetAxisMorph(Axis, Factor),
      Seed.Curve => new OffsetCurveMorph(Curve, Factor),
      _ => new IdentityDeform().CreateMorph()
    };
  }
  sealed class OffsetPointMorph : SpaceMorph
  {
    readonly Point3d _seed;
    readonly Function _factor;

    public OffsetPointMorph(Point3d seed, Function factor)
    {
      _seed = seed;
      _factor = factor;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      var ev = point - _seed;
      var d = ev.Length;
      // At the seed the direction is undefined, so points there stay put. This also avoids
      // dividing by zero.
      if (d < 1e-16) return point;

      // Unlike Expand, the factor is added to the current distance. With f(x)=1, a point 3 away
      // moves to 4 away.
      var displacement = d + _factor.Y(d);
      return _seed + ev * (displacement / d);
    }
  }
  sealed class OffsetPlaneMorph : SpaceMorph
  {
    readonly Plane _seed;
    readonly Function _factor;

    public OffsetPlaneMorph(Plane seed, Function factor)
    {
      _seed = seed;
      _factor = factor;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      var closest = _seed.ClosestPoint(point);
      var ev = point - closest;
      // The absolute value is taken because the plane distance is signed, while ev already carries
      // the side.
      var d = Math.Abs(_seed.DistanceTo(point));
      if (d < 1e-16) return point;

      var displacement = d + _factor.Y(d);
      return closest + ev * (displacement / d);
    }
  }
  sealed class OffsetAxisMorph : SpaceMorph
  {
    readonly Line _seed;
    readonly Function _factor;

    public OffsetAxisMorph(Line seed, Function factor)
    {
      _seed = seed;
      _factor = factor;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      // The false argument treats the axis as an infinite line, so points past the segment ends
      // still offset radially from it.
      var closest = _seed.ClosestPoint(point, false);
      var ev = point - closest;
      var d = ev.Length;
      if (d < 1e-16) return point;

      var displacement = d + _factor.Y(d);
      return closest + ev * (displacement / d);
    }
  }
  sealed class OffsetCurveMorph : SpaceMorph
  {
    readonly Curve _seed;
    readonly Function _factor;

    public OffsetCurveMorph(Curve seed, Function factor)
    {
      _seed = seed;
      _factor = factor;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      // The return value is ignored, so if the search fails, t keeps its default of 0.
      _seed.ClosestPoint(point, out var t);

      var closest = _seed.PointAt(t);
      var ev = point - closest;
      var d = closest.DistanceTo(point);
      if (d < 1e-16) return point;

      var displacement = d + _factor.Y(d);
      return closest + ev * (displacement / d);
    }
  }
}
