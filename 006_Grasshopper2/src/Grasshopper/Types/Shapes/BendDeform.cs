/*
 * Bends space along an arc by wrapping a straight segment onto it. The segment is tangent to the
 * arc at its start and is as long as the arc. BendDeform holds and stores the arc and creates a
 * BendMorph. The morph precomputes the segment and the rigid transform used beyond its end. It
 * then maps each point by where that point projects onto the segment.
 */
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Shapes
{
  /// <summary>
  /// A bend deform is created between an arc.
  /// </summary>
  [IoId("00000000-f1a3-49ad-80bf-dd8938d44411")]
  public sealed class BendDeform : Deform
  {
    public BendDeform(Arc arc)
    {
      Arc = arc;
    }

    public BendDeform(IReader reader)
    {
      Arc = reader.Arc("Arc");
    }

    public override void Store(IWriter writer)
    {
      writer.Arc("Arc", Arc);
    }

    public override string ToString()
    {
      return "Bend";
    }

    public override string ToStringDetails()
    {
      return string.Format("{0:0.0}°", Arc.AngleDegrees);
    }

    public override bool IsValid(out string reasonWhyNot)
    {
      if (!Arc.IsValid)
      {
        reasonWhyNot = "Arc is invalid.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    /// <summary>
    /// Gets the bend arc.
    /// </summary>
    public Arc Arc { get; }

    public override SpaceMorph CreateMorph()
    {
      return new BendMorph(Arc);
    }

    /// <summary>
    /// Implementation of bend morph, used by the BendDeform class.
    /// </summary>
    sealed class BendMorph : SpaceMorph
    {
      readonly Vector3d _tangent0, _tangent1;
      readonly Arc _arc;
      readonly Line _line;
      readonly Transform _postBendTransform;

      public BendMorph(Arc arc)
      {
        _arc = arc;

        _tangent0 = arc.TangentAt(arc.StartAngle);
        _tangent1 = arc.TangentAt(arc.EndAngle);

        if (arc.AngleDomain.IsDecreasing)
        {
          // The reverse of the domain is the definition is has iterated RCW
          // rather than CCW, perform axis inversions.
          _tangent0 = -_tangent0;
          _tangent1 = -_tangent1;
        }

        // The segment is as long as the arc, so a unit parameter on it maps to the same fraction
        // of arc length. For example, with an arc of length 10, a point projecting 2.5 along the
        // segment gets t = 0.25.
        _line = new Line(_arc.StartPoint, arc.StartPoint + _tangent0 * arc.Length);

        // Points past the segment end move rigidly. They are rotated about the segment end by the
        // full turn between the start and end tangents, then shifted so that end lands on the
        // arc's end point.
        var all = Transform.Rotation(
          Vector3d.VectorAngle(_tangent0, _tangent1, arc.Plane), arc.Plane.ZAxis, _line.To);

        var translate = Transform.Translation(arc.EndPoint - _line.To);

        _postBendTransform = translate * all;
      }


      public override Point3d MorphPoint(Point3d point)
      {
        var t = _line.ClosestParameter(point);

        if (t <= 0) // Map [-∞, 0) -> [0, 0)
          return point;

        if (t >= 1) // Map (1, ∞) -> (1, 1)
          return _postBendTransform * point;

        return BendTransform(t) * point;
      }

      /// <summary>
      /// Rotates about the segment point at t by the angle between the segment direction and the
      /// arc tangent at the same fraction. It then translates that segment point onto the arc
      /// point.
      /// </summary>
      Transform BendTransform(double t)
      {
        var pointAtT = _line.PointAt(t);
        var pointOnArc = _arc.PointAt(_arc.AngleDomain.ParameterAt(t));

        var tangent = _arc.TangentAt(_arc.AngleDomain.ParameterAt(t));

        var angle = Vector3d.VectorAngle(_line.Direction, tangent, _arc.Plane);

        var rotate = Transform.Rotation(angle, _arc.Plane.ZAxis, pointAtT);
        return Transform.Translation(pointOnArc - pointAtT) * rotate;
      }
    }
  }
}
