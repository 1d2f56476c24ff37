/*
 * Bends space along an arc. Geometry lying along the straight line from the arc's start, in the
 * direction of its start tangent and as long as the arc, is wrapped onto the arc. The deform
 * stores only the arc, persisted under "Arc". CreateMorph builds a BendMorph that precomputes that
 * line and the transform for points past its end.
 */
using System.Diagnostics.Contracts;
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Shapes;

/// <summary>
/// Specifies a bend along an arc.
/// </summary>
[IoId("00000000-f1a3-49ad-80bf-dd8938d44411")]
public sealed class BendDeform : Deform
{
  /// <summary>
  /// Creates a new BendDeform along an arc.
  /// </summary>
  public BendDeform(Arc arc)
  {
    Arc = arc;
  }

  /// <summary>
  /// Reads into a new instance of a BendDeform.
  /// </summary>
  [Pure]
  public BendDeform(IReader reader)
  {
    Arc = reader.Arc("Arc");
  }

  /// <inheritdoc />
  public override void Store(IWriter writer)
  {
    writer.Arc("Arc", Arc);
  }

  /// <inheritdoc />
  public override string ToString() => "Bend";

  /// <inheritdoc />
  public override string ToStringDetails() => $"{Arc.AngleDegrees:0.0}°";

  /// <inheritdoc />
  public override bool IsValid(out string? reasonWhyNot)
  {
    if (!Arc.IsValid)
    {
      reasonWhyNot = "Arc is invalid.";
      return false;
    }
    reasonWhyNot = null;
    return true;
  }

  sealed class BendMorph : SpaceMorph
  {
    readonly Vector3d _tangent0;

    readonly Vector3d _tangent1;

    readonly Arc _arc;

    readonly Line _line;

    readonly Transform _postBendTransform;

    public BendMorph(Arc arc)
    {
      this._arc = arc;
      // The tangents are negated for a decreasing angle domain, so both point in the direction the
      // arc runs from start to end.
      this._tangent0 = arc.TangentAt(arc.StartAngle);
      this._tangent1 = arc.TangentAt(arc.EndAngle);
      if (arc.AngleDomain.IsDecreasing)
      {
        _tangent0 = -_tangent0;
        _tangent1 = -_tangent1;
      }
      _line = new Line(_arc.StartPoint, arc.StartPoint + (_tangent0 * arc.Length));
      // Points beyond the line's end move rigidly. They are rotated about the line's end by the
      // angle between the start and end tangents, then shifted so the line's end lands on the
      // arc's end.
      var rotate    = Transform.Rotation(Vector3d.VectorAngle(_tangent0, _tangent1, arc.Plane), arc.Plane.ZAxis, _line.To);
      var translate = Transform.Translation(arc.EndPoint - _line.To);
      _postBendTransform = translate * rotate;
    }

    /// <inheritdoc />
    public override Point3d MorphPoint(Point3d point)
    {
      var t_ = this._line.ClosestParameter(point);
      // Parameter 0 is the arc start and 1 is the line end. Points at or before the start stay
      // where they are.
      if (t_ <= 0.0)
        return point;
      if (t_ >= 1.0)
        return this._postBendTransform * point;

      return BendTransform(t_) * point;
    }

    Transform BendTransform(double t)
    {
      var bendpt   = this._line.PointAt(t);
      // The same fraction t is used on the line and the arc, and both have equal length. So a
      // point a given distance along the line maps to the point that distance along the arc.
      var arcpt    = this._arc.PointAt(this._arc.AngleDomain.ParameterAt(t));
      var arctngnt = this._arc.TangentAt(this._arc.AngleDomain.ParameterAt(t));
      var angle    = Vector3d.VectorAngle(this._line.Direction, arctngnt, this._arc.Plane);
      // Rotating about the line point first and then translating keeps a point's offset from the
      // line, turned to follow the arc's tangent at that spot.
      var rotate   = Transform.Rotation(angle, this._arc.Plane.ZAxis, bendpt);
      var loc      = arcpt - bendpt;
      var moveTo   = Transform.Translation(loc);
      return moveTo * rotate;
    }
  }

  /// <summary>
  /// The arc to bend along.
  /// </summary>
  public Arc Arc { get; }

  /// <inheritdoc />
  public override SpaceMorph CreateMorph() => new BendMorph(Arc);
}
