using System;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// The edges of a rectangle an inside shadow is drawn along. Interior is all four.
  /// </summary>
  [Flags]
  public enum ShadowEdge
  {
    None = 0,
    Top = 1,
    Bottom = 2,
    Left = 4,
    Right = 8,
    Interior = Top | Bottom | Left | Right
  }
}
