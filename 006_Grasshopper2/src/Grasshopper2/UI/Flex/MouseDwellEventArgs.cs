/*
 * Carries where a dwell happened, in both control and content coordinates, along with the control
 * that reported it; only the control is null-checked.
 */
using System;


using Eto.Drawing;

namespace Grasshopper2.UI.Flex
{
  public class MouseDwellEventArgs : EventArgs
  {
    public MouseDwellEventArgs(FlexControl control, PointF controlPoint, PointF contentPoint)
    {
      ControlPoint = controlPoint;
      ContentPoint = contentPoint;
      Control = control ?? throw new ArgumentNullException(nameof(control));
    }

    public FlexControl Control { get; }

    public PointF ControlPoint { get; }

    public PointF ContentPoint { get; }
  }
}
