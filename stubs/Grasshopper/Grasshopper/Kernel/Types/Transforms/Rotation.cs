// Stand-in for the older node editor's SDK: a rotation about an axis through a centre point.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types.Transforms
{
  public class Rotation : ITransform
  {
    private readonly Point3d m_center;
    private readonly Vector3d m_axis;
    private readonly double m_angle;

    public Rotation(Point3d center, Vector3d axis, double angle)
    {
      m_center = center;
      m_axis = axis;
      m_angle = angle;
    }

    public Transform ToMatrix() => Transform.Rotation(m_angle, m_axis, m_center);
    public ITransform Duplicate() => new Rotation(m_center, m_axis, m_angle);
    public override string ToString() => "Rotation";
  }
}
