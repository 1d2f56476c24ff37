// Stand-in for the host SDK: Rhino.Geometry.Morphs.SplopSpaceMorph. Wrapping geometry onto a surface is
// a kernel algorithm: this stand-in morphs nothing (Morph returns false).
namespace Rhino.Geometry.Morphs
{
  public class SplopSpaceMorph : SpaceMorph
  {
    public SplopSpaceMorph(Plane plane, Surface surface, Point2d surfaceParam, double scale, double angle) { }
    internal override bool Supported => false;
    public override Point3d MorphPoint(Point3d point) => point;
  }
}
