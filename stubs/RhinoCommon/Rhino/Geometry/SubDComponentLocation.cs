// Stand-in for the host SDK: Rhino.Geometry.SubDComponentLocation (where SubD components are evaluated).
namespace Rhino.Geometry
{
  public enum SubDComponentLocation
  {
    ControlNet = 0,
    Surface = 1
  }
}
