// Stand-in for the older node editor's SDK: a transformation given as a plain matrix.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types.Transforms
{
  public class Generic : ITransform
  {
    private readonly Transform m_xform;

    public Generic(Transform xform)
    {
      m_xform = xform;
    }

    public Transform ToMatrix() => m_xform;
    public ITransform Duplicate() => new Generic(m_xform);
    public override string ToString() => "Generic";
  }
}
