// Stand-in for the host SDK: Rhino.Geometry.PipeCapMode (end caps of pipes).
namespace Rhino.Geometry
{
  public enum PipeCapMode
  {
    None = 0,
    Flat = 1
  }
}
