// Stand-in for the host SDK: Rhino.Geometry.SurfaceCurvature, curvature at a surface point. Surface
// curvature analysis is a plain stand-in: Surface.CurvatureAt returns null.
namespace Rhino.Geometry
{
  public class SurfaceCurvature : System.IDisposable
  {
    public void Dispose() { }
    SurfaceCurvature() { }
    public Point3d Point => Point3d.Unset;
    public Vector3d Normal => Vector3d.Unset;
    public double Gaussian => 0;
    public double Mean => 0;
    public double Kappa(int direction) => 0;
    public Vector3d Direction(int direction) => Vector3d.Unset;
  }
}
