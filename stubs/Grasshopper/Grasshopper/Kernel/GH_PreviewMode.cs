// Stand-in for the older node editor's SDK: how a document draws its previews (nothing is drawn here).
namespace Grasshopper.Kernel
{
  public enum GH_PreviewMode
  {
    Disabled,
    Wireframe,
    Shaded,
  }
}
