// Stand-in for the host SDK: Rhino.Geometry.Point, a single point as geometry.
namespace Rhino.Geometry
{
  public class Point : GeometryBase
  {
    Point3d _location;

    public Point(Point3d location) { _location = location; }

    public Point3d Location
    {
      get => _location;
      set => _location = value;
    }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Point;
    public override bool IsValid => !Disposed && _location.IsValid;

    public override bool Transform(Transform xform)
    {
      _location.Transform(xform);
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(_location, _location);

    public override GeometryBase Duplicate()
    {
      var dup = new Point(_location);
      CopyUserStrings(dup);
      return dup;
    }
  }
}
