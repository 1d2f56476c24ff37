/*
 * Returns the system Control colour as the window background on WPF and WinForms, and the system
 * WindowBackground colour on other platforms.
 */
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.Eto.Drawing
{
  public static class OsColours
  {
    public static Color WindowBackground
    {
      get
      {
        if (_useControlBackground)
        {
          return SystemColors.Control;
        }

        return SystemColors.WindowBackground;
      }
    }


    private static readonly bool _useControlBackground = Application.Instance.Platform.IsWpf || Application.Instance.Platform.IsWinForms;
  }
}
