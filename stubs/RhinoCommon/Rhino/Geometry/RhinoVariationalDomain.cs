// Stand-in for the host SDK: Rhino.Geometry.RhinoVariationalDomain, the methods of a variational patch.
namespace Rhino.Geometry
{
  public enum RhinoVariationalDomain
  {
    MultiBlend = 3,
  }
}
