// Stand-in for the host SDK: Rhino.Geometry.SubDFromSurfaceMethods (methods of making a SubD from a surface).
namespace Rhino.Geometry
{
  public enum SubDFromSurfaceMethods
  {
    SubDFriendlyFit = 1,
    FromNurbsControlNet = 2
  }
}
