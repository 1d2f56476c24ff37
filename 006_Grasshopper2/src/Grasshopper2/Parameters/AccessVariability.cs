/*
 * Five explicitly numbered values; None is zero, so it is the default.
 */
namespace Grasshopper2.Parameters
{
  public enum AccessVariability
  {
    None = 0,

    ItemsAndTwigs = 1,
    ItemsAndTrees = 2,
    TwigsAndTrees = 3,
    ItemsAndTwigsAndTrees = 4,
  }
}
