/*
 * Combinable argument kinds; Expression sits at bit 24, so bits 6 to 23 are unused in this enum.
 */
using System;

namespace Grasshopper2.Display
{
  [Flags]
  public enum ArgumentType
  {
    None = 0,
    Number = 1 << 0,
    Colour = 1 << 1,
    Gradient = 1 << 2,
    Symbol = 1 << 3,
    Dashes = 1 << 4,
    Text = 1 << 5,
    Expression = 1 << 24
  }
}
