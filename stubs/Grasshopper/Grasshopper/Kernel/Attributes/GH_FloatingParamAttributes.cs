// Stand-in for the older node editor's SDK: the canvas attributes of a parameter that stands alone: a box
// around its pivot; nothing is drawn.
namespace Grasshopper.Kernel.Attributes
{
  public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
  {
    public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }

    /// <summary>Lays the box out around the pivot now.</summary>
    public void PerformLayout() => Layout();
  }
}
