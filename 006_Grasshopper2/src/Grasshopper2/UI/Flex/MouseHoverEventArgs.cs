/*
 * Carries the hovered control and the hover point in both control and content coordinates;
 * construction rejects a null control.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.UI.Flex;

public class MouseHoverEventArgs : EventArgs
{
  public MouseHoverEventArgs(FlexControl control, PointF controlPoint, PointF contentPoint)
  {
    if (control is null)
      throw new ArgumentNullException(nameof(control));
    
    Control = control;
    ControlPoint = controlPoint;
    ContentPoint = contentPoint;
  }
  
  public FlexControl Control { get; }
  public PointF ControlPoint { get; }
  public PointF ContentPoint { get; }
}
