/*
 * Bit flags for whitespace kinds; All is 0x0007, the union of Space, Tab and LineFeed.
 */
namespace Grasshopper2.Extensions
{
  [Flags]
  public enum WhitespaceType
  {
    None = 0,
    Space = 0x0001,
    Tab = 0x0002,
    LineFeed = 0x0004,

    All = 0x0007,
  }
}
