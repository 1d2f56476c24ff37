/*
 * Six independent escaping flags on bits 0 to 5, which can be combined; for example Arrows |
 * Pilcrows = 5. None clears them all.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using System;
using Grasshopper2.UI;

namespace Grasshopper2.Parameters.Special
{
  [Flags]
  public enum TextInputEscaping
  {
    None = 0,

    Arrows = 1 << 0,
    Ellipses = 1 << 1,
    Pilcrows = 1 << 2,
    SlashTabs = 1 << 3,
    SlashBreaks = 1 << 4,
    CodePoints = 1 << 5,
  }
}
