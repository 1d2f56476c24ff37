/*
 * Contract for an icon with named states: a state value is set at once or moved over an optional
 * duration and motion, and the icon draws to a context or a bitmap.
 */
using Eto.Drawing;
using Grasshopper.UI.Animation;
using System;
using System.Collections.Generic;

namespace Grasshopper.UI.Icon
{
  public interface IIcon
  {
    IconType Type { get; }
    IEnumerable<IconState> States { get; }
    IconState FindState(string name);
    void SetState(double value, string name = null);
    void MoveState(double value, string name = null, Duration? duration = null, Motion? motion = null);
    Bitmap DrawToBitmap(Size size, int padding, Color background);
    void Draw(IconContext context);
  }
}
