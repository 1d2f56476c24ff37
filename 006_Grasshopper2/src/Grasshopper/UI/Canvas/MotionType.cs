/*
 * Flags for allowed motions; Pan (3) combines both pan axes, and Zoom is 32.
 */
using System;

namespace Grasshopper.UI.Canvas
{
  [Flags]
  public enum MotionType
  {
    None = 0,
    PanHorizontal = 1,
    PanVertical = 2,
    Pan = 3,
    Zoom = 32,
  }
}
