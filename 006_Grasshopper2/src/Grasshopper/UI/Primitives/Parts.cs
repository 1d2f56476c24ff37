/*
 * Flags for the parts of a drawn primitive, with typical background and foreground groupings.
 */
using Eto.Drawing;
using System;
using Grasshopper.UI.Skinning;
using Point = Grasshopper.UI.Text.Point;

namespace Grasshopper.UI.Primitives
{
  [Flags]
  public enum Parts
  {
    Interior     = 1 << 0,
    Edge         = 1 << 4,
    Highlight    = 1 << 5,
    Plugs        = 1 << 7,
    Messaging    = 1 << 8,
    Overlay      = 1 << 9,
    TypicalBackground = Interior | Highlight | Plugs | Messaging,
    TypicalForeground = Edge | Overlay,
    /// <summary>
    /// Highlight is already in TypicalBackground, so listing it again changes nothing: All is
    /// 0x3B1, which is bits 0, 4, 5, 7, 8 and 9.
    /// </summary>
    All               = TypicalBackground | TypicalForeground | Highlight
  }
}
