// Stand-in for the older node editor's SDK: the transformation that changes nothing.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types.Transforms
{
  public class Identity : ITransform
  {
    public Transform ToMatrix() => Transform.Identity;
    public ITransform Duplicate() => new Identity();
    public override string ToString() => "Identity";
  }
}
