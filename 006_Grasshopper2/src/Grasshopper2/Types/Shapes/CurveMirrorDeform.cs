using System;

using Rhino.Geometry;

using Grasshopper2.Extensions;

using GrasshopperIO;



namespace Grasshopper2.Types.Shapes;



/// <summary>
/// Mirror across an arbitrary curve, rotating 180 degrees around the curve.
/// </summary>
[IoId("00000000-4d9f-48fc-8438-58a6de7cf18f")]
public sealed class CurveMirrorDeform : Deform
{
  /// <summary>
  /// Mirror reflect around a curve.
  /// All <see cref="IClosestPoint"/> curves are supported.
  /// </summary>
  /// <param name="curve"></param>
  /// <param name="infinite">If true, use linear projection for the curve ends.</param>
  public CurveMirrorDeform(Curve curve, bool infinite)
  {
    // Stores a duplicate, so later edits to the caller's curve never change this deform or a
    // cached morph built from it.
    Curve = curve.DuplicateCurve();
    Infinite = infinite;
  }

  public CurveMirrorDeform(IReader reader)
  {
    // A missing or non-curve object fails construction outright rather than producing a deform
    // with a null curve.
    Curve = (reader.CommonObject("Curve") as Curve) ?? throw new System.Exception("Rhino curve could not be read from file.");
    Infinite = reader.Boolean("Infinite");
  }

  public override void Store(IWriter writer)
  {
    writer.CommonObject("Curve", Curve);
    writer.Boolean("Infinite", Infinite);
  }



  public override string ToString()
  {
    return "Curve Mirror";
  }
  public override string ToStringDetails()
  {
    return ToString();
  }



  public override bool IsValid(out string? reasonWhyNot)
  {
    if (Curve is null)
    {
      reasonWhyNot = "Curve is unset.";
      return false;
    }

    if (Curve.IsValid == false)
    {
      reasonWhyNot = "Curve is invalid.";
      return false;
    }

    reasonWhyNot = null;
    return true;
  }

  /// <summary>
  /// Directional seed curve.
  /// Always a duplicate of the input curve, so can be freely modified if needed.
  /// </summary>
  public Curve Curve { get; }
  /// <summary>
  /// If true, use linear projection for the curve ends.
  /// </summary>
  public bool Infinite { get; }



  public override SpaceMorph CreateMorph()
  {
    return new MirrorMorph(Curve, Infinite);
  }
  sealed class MirrorMorph : SpaceMorph
  {
    readonly Curve _curve;

    readonly double _tmin;
    readonly double _tmax;

    readonly Line _leading;
    readonly Line _trailing;



    public MirrorMorph(Curve curve, bool infinite)
    {
      _curve = curve;
      // Nudging the domain ends inward makes a closest point exactly at an end count as "off the
      // end", so those points use the tangent line instead.
      _tmin = _curve.Domain.Min.Next();
      _tmax = _curve.Domain.Max.Prev();

      _leading = Line.Unset;
      _trailing = Line.Unset;
      // Closed curves have no ends to extend, so both lines stay Unset and every point uses the
      // curve itself.
      if (!curve.IsClosed & infinite)
      {
        // The tangent is negated only to give the line a direction; the line's closest point
        // ignores that direction.
        _leading = new Line(curve.PointAtStart, -curve.TangentAtStart);
        _trailing = new Line(curve.PointAtEnd, -curve.TangentAtEnd);
      }
    }



    public override Point3d MorphPoint(Point3d point)
    {
      var t = 0.0;
      // If the closest-point search fails, the point is returned unmoved rather than being
      // reflected about a bad parameter.
      if (!_curve.ClosestPoint(point, out t))
        return point;

      var p = _curve.PointAt(t);

      // Linear projection if off the end of the curve.
      if (t < _tmin && _leading.IsValid)
        p = _leading.ClosestPoint(point, false);
      else if (t > _tmax && _trailing.IsValid)
        p = _trailing.ClosestPoint(point, false);

      // Mirror reflect.
      return p + (p - point);
    }
  }
}
