// Stand-in for the host SDK: Rhino.Geometry.Morphs.SporphSpaceMorph. Mapping geometry from one surface
// to another is a kernel algorithm: this stand-in morphs nothing (Morph returns false).
namespace Rhino.Geometry.Morphs
{
  public class SporphSpaceMorph : SpaceMorph
  {
    public SporphSpaceMorph(Surface surface0, Surface surface1, Point2d surface0Param, Point2d surface1Param) { }
    internal override bool Supported => false;
    public override Point3d MorphPoint(Point3d point) => point;
  }
}
