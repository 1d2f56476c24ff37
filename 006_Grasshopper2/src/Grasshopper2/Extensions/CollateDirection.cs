/*
 * Names two placements for null entries in a collated order: in front or at the back.
 */
namespace Grasshopper2.Extensions
{
  public enum CollateDirection
  {
    NullsInFront,
    NullsAtBack
  }
}
