// Stand-in for the host SDK: Rhino.Geometry.Morphs.StretchSpaceMorph: the axial coordinate along the
// start-end axis is scaled so that the axis gets the given length (plain math).
namespace Rhino.Geometry.Morphs
{
  public class StretchSpaceMorph : SpaceMorph
  {
    readonly Line _axis;
    readonly double _scale;

    public StretchSpaceMorph(Point3d start, Point3d end, double length)
    {
      _axis = new Line(start, end);
      _scale = _axis.Length > 0 ? length / _axis.Length : 1.0;
    }

    public StretchSpaceMorph(Point3d start, Point3d end, Point3d point) : this(start, end, start.DistanceTo(point)) { }

    public override Point3d MorphPoint(Point3d point)
    {
      var t = _axis.ClosestParameter(point);
      var foot = _axis.PointAt(t);
      return _axis.PointAt(t * _scale) + (point - foot);
    }
  }
}
