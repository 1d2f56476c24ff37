/*
 * Placeholder type with only an empty constructor and no state yet.
 */
namespace Grasshopper.UI.Graphing
{
  public sealed class BarGraph
  {
    public BarGraph()
    {
    }
  }
}
