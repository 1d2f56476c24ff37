/*
 * Label that shows its text in either a tray colour or a message colour, remembering which is
 * active so a theme change reapplies it with fresh colours.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  public class ControlBoardLabel : BaseLabel
  {
    protected bool m_textOnMessage;
    /// <summary>
    /// Fallback colours used by ToggleOnMessage until a theme arrives.
    /// </summary>
    protected Color m_color = Colors.Black;
    protected Color m_messageColor = Colors.White;

    public ControlBoardLabel()
    {
      Text = string.Empty;
      VerticalAlignment = VerticalAlignment.Top;
    }

    public void ToggleOnMessage(bool textOnMessage)
    {
      m_textOnMessage = textOnMessage;
      TextColor = m_textOnMessage ? m_messageColor : m_color;
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      m_messageColor = Theme.MessageTextColor;
      m_color = Theme.TrayTextColor;
      Font = Theme.FontSmall;
      TextColor = m_textOnMessage ? m_messageColor : m_color;
    }
  }
}
