// Stand-in for the host SDK: Rhino.Geometry.Morphs.TaperSpaceMorph: the distance from the axis is scaled
// from the start radius to the end radius along the axis (plain math).
using System;

namespace Rhino.Geometry.Morphs
{
  public class TaperSpaceMorph : SpaceMorph
  {
    readonly Line _axis;
    readonly double _r0, _r1;
    readonly bool _flat, _infinite;

    public TaperSpaceMorph(Point3d start, Point3d end, double startRadius, double endRadius, bool bFlat, bool infiniteTaper)
    {
      _axis = new Line(start, end); _r0 = startRadius; _r1 = endRadius; _flat = bFlat; _infinite = infiniteTaper;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      if (_r0 == 0 || _axis.Length <= 0) return point;
      var t = _axis.ClosestParameter(point);
      if (!_infinite) t = Math.Max(0, Math.Min(1, t));
      var scale = (_r0 + t * (_r1 - _r0)) / _r0;
      var foot = _axis.PointAt(_axis.ClosestParameter(point));
      var offset = point - foot;
      if (_flat)
      {
        // only the direction perpendicular to the axis in the world XY-like plane of the axis is scaled
        var x = Vector3d.CrossProduct(_axis.Direction, Vector3d.ZAxis);
        if (x.IsTiny(1e-12)) x = Vector3d.CrossProduct(_axis.Direction, Vector3d.XAxis);
        x.Unitize();
        var along = (offset * x) * x;
        return foot + (offset - along) + scale * along;
      }
      return foot + scale * offset;
    }
  }
}
