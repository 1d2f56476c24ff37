/*
 * Nine regions of a diamond: the whole shape, its four sides and the four quarters between them.
 */
namespace Grasshopper2.Extensions
{
  public enum DiamondPortion
  {
    Full,
    East,
    North,
    West,
    South,
    NorthEast,
    NorthWest,
    SouthEast,
    SouthWest,
  }
}
