// Stand-in for the host SDK: Rhino.Geometry.SilhouetteType, the kinds of silhouette curves asked for.
namespace Rhino.Geometry
{
  public enum SilhouetteType
  {
    Boundary = 1
  }
}
