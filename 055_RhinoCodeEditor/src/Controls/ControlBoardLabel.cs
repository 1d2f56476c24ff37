/*
 * A text label for the control board that switches its text color between a normal tray color and
 * a message color. The chosen mode is kept in a flag, so a theme change reapplies the color that
 * matches the current mode.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  internal class ControlBoardLabel : BaseLabel
  {
    protected Color m_color;
    protected Color m_messageColor;
    protected bool m_textOnMessage;

    public ControlBoardLabel()
    {
      m_color = Colors.Black;
      m_messageColor = Colors.White;
      Text = string.Empty;
      VerticalAlignment = VerticalAlignment.Center;
      // On macOS the font size is 11. Elsewhere a null size is passed to SystemFonts.Default.
      Font = SystemFonts.Default(
        Rhino.Runtime.Code.RhinoCode.TargetOS == Rhino.Runtime.Code.TargetOS.Mac ? 11f : null
        );
    }

    public void ToggleOnMessage(bool textOnMessage)
    {
      m_textOnMessage = textOnMessage;
      TextColor = m_textOnMessage ? m_messageColor : m_color;
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      var theme = ThemeRegistry.ActiveTheme;
      m_messageColor = theme.MessageTextColor;
      m_color = theme.TrayTextColor;
      TextColor = m_textOnMessage ? m_messageColor : m_color;
    }
  }
}
