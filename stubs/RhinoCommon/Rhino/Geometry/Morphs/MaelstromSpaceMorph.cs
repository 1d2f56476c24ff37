// Stand-in for the host SDK: Rhino.Geometry.Morphs.MaelstromSpaceMorph: points turn about the plane's
// normal through its origin, by the full angle inside radius0 and fading linearly to none at radius1.
using System;

namespace Rhino.Geometry.Morphs
{
  public class MaelstromSpaceMorph : SpaceMorph
  {
    readonly Plane _plane;
    readonly double _r0, _r1, _angle;

    public MaelstromSpaceMorph(Plane plane, double radius0, double radius1, double angle)
    {
      _plane = plane; _r0 = Math.Min(radius0, radius1); _r1 = Math.Max(radius0, radius1); _angle = angle;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      _plane.ClosestParameter(point, out var u, out var v);
      var r = Math.Sqrt(u * u + v * v);
      double f = r <= _r0 ? 1 : r >= _r1 ? 0 : (_r1 - r) / (_r1 - _r0);
      if (f == 0) return point;
      var p = point;
      p.Transform(Geometry.Transform.Rotation(_angle * f, _plane.ZAxis, _plane.Origin));
      return p;
    }
  }
}
