// Stand-in for the older node editor's SDK: one fragment of a compound transformation.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types.Transforms
{
  public interface ITransform
  {
    Transform ToMatrix();
    ITransform Duplicate();
  }
}
