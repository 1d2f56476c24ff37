// Stand-in for the host SDK: Rhino.Geometry.SurfaceCurvature, curvature at a surface point: the two
// principal curvatures and a frame (origin the point, x and y the principal directions, z the normal).
// Surface curvature analysis is a plain stand-in: Surface.CurvatureAt returns null.
namespace Rhino.Geometry
{
  public class SurfaceCurvature : System.IDisposable
  {
    double m_k1, m_k2;
    Plane m_frame = Plane.Unset;

    public void Dispose() { }
    SurfaceCurvature() { }

    public static SurfaceCurvature Create(double kappa1, double kappa2, Point2d uv, Plane frame) =>
      new SurfaceCurvature { m_k1 = kappa1, m_k2 = kappa2, m_frame = frame };

    public Point3d Point => m_frame.Origin;
    public Vector3d Normal => m_frame.ZAxis;
    public double Gaussian => m_k1 * m_k2;
    public double Mean => 0.5 * (m_k1 + m_k2);
    public double Kappa(int direction) => direction == 0 ? m_k1 : m_k2;
    public Vector3d Direction(int direction) => direction == 0 ? m_frame.XAxis : m_frame.YAxis;
  }
}
