/*
 * Undo effect flags built by shifting, each one bit above the last, from ExpireLayout 1 up to
 * InvalidateSolution 32.
 */
using Rhino.Runtime;
using System;

namespace Grasshopper.Undo
{
  [Flags]
  public enum Effects
  {
    None = 0,
    ExpireLayout = 1,
    ExpireSolution = ExpireLayout << 1,
    ExpirePreview = ExpireSolution << 1,
    InvalidateDisplay = ExpirePreview << 1,
    InvalidatePreview = InvalidateDisplay << 1,
    InvalidateSolution = InvalidatePreview << 1
  }
}
