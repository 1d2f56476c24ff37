/*
 * Gives the window background as the system control colour on WPF or WinForms, else the system
 * window colour.
 */
using Eto.Forms;

namespace Eto.Drawing;

public static class OsColours
{
    public static Color WindowBackground
    {
        get
        {
            if (_useControlBackground) return SystemColors.Control;

            return SystemColors.WindowBackground;
        }
    }

    /// <summary>
    /// Evaluated once at type initialisation, so Application.Instance must already exist by first
    /// use.
    /// </summary>
    private static readonly bool _useControlBackground = Application.Instance.Platform.IsWpf | Application.Instance.Platform.IsWinForms;
}
