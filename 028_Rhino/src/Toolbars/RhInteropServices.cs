using System.Drawing;
using System.Windows.Forms;
using RhinoWindows.Forms;

namespace Toolbars
{
  /// <summary>The screen's scale and the keyboard's state, as the toolbar controls use them.</summary>
  static class RhInteropServices
  {
    public struct KeyState
    {
      public bool IsPressed { get; set; }
    }

    /// <summary>The screen's scale (1 at 96 dpi).</summary>
    public static float DpiScale => Dpi.DpiScale() / 100f;

    public static bool DpiScaleIsOne => Dpi.DpiScaleIsOne();

    public static Size ScaleSizeForDpi(Size size) => Dpi.ScaleSize(size);

    /// <summary>Whether a modifier key (Control, Shift, Alt) is held down.</summary>
    public static KeyState GetKeyState(Keys key)
    {
      var modifier = key == Keys.ControlKey ? Keys.Control : key == Keys.ShiftKey ? Keys.Shift : key == Keys.Menu ? Keys.Alt : key;
      return new KeyState { IsPressed = (Control.ModifierKeys & modifier) == modifier };
    }
  }
}
