/*
 * Icon contract with named numeric states, which are set directly or moved with an optional
 * animation Duration and Motion, drawn to a context or rendered into a padded bitmap.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.UI.Animation;

namespace Grasshopper2.UI.Icon;

///<summary>Icon which can be drawn in various states.</summary>
public interface IIcon {
  IconType Type { get; }
  IEnumerable<IconState> States { get; }
  IconState FindState(string name);
  void SetState(double value, string name = null);
  void MoveState(double value, string name = null, Duration? duration = null, Motion? motion = null);
  Bitmap DrawToBitmap(Size size, int padding, Color background);
  void Draw(IconContext context);
}
