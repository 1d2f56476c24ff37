using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Animation
{
  /// <summary>
  /// Small shared helpers for the animate dialog.
  /// </summary>
  static class AnimationUi
  {
    /// <summary>The width every button on the animate dialog is given.</summary>
    public const int ButtonWidth = 100;

    /// <summary>A button with the minimum width every button on the dialog shares.</summary>
    public static Button Push(string text, string tooltip = null)
    {
      var button = new Button { Text = text, ToolTip = tooltip ?? string.Empty };
      // A height of zero leaves the height to the layout. Only the width is fixed.
      button.MinimumSize = new Size(AnimationUi.ButtonWidth, 0);
      return button;
    }
  }
}
