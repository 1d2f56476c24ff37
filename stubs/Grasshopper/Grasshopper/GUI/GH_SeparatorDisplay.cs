// Stand-in for the older node editor's SDK: how a separator line is drawn.
namespace Grasshopper.GUI
{
  public enum GH_SeparatorDisplay
  {
    Double,
  }
}
