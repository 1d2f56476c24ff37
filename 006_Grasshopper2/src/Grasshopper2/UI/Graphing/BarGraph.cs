/*
 * Declares an empty sealed BarGraph class with no members or behaviour.
 */
namespace Grasshopper2.UI.Graphing
{
  public sealed class BarGraph
  {
  }
}
