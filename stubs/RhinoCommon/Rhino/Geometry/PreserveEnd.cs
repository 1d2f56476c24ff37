// Stand-in for the host SDK: Rhino.Geometry.PreserveEnd (end preservation when matching curves).
namespace Rhino.Geometry
{
  public enum PreserveEnd
  {
    Position = 1
  }
}
