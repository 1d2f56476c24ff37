using System;

namespace Grasshopper2.UI.Toolbar;

///<summary>How toolbar items show icons and text.</summary>
[Flags]
public enum IconTextStyle {
  /// <summary>
  /// Both (4) is its own bit, not Icon | Text (3).
  /// </summary>
  None = 0,
  Icon = 1,
  Text = 2,
  Both = 4,
  Default = Icon,
}
