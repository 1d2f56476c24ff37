/*
 * Top-placed range progress bar that fills its bounds with the background color, then draws the
 * base progress and a right-aligned message. Fit records, for each side, whether the filled part
 * reaches under that side. That is at least 50 pixels for the left, or past the message's centre
 * for the right. These flags pick each side's tray style and the message color, so Fit must run
 * before GetTrayStyle and DrawMessage give current answers.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components;

public class ControlBoardRangeProgressBar : ControlBoardRangeProgress
{
    protected Color m_background;
    protected Color m_textOnMessageColor = Colors.White;
    protected bool m_textOnMessageL;
    protected bool m_textOnMessageR;
    public ControlBoardRangeProgressBar(Color color, float position, string message, int height)
        : base(color, position, message, ControlBoardLocation.Top, height)
    {
        m_background = color;
    }
    public override ControlBoardTrayStyle GetTrayStyle(ControlBoardTraySide side)
    {
        bool textOnMessage = side == ControlBoardTraySide.Left
            ? m_textOnMessageL
            : m_textOnMessageR;

        // Trays are hidden whenever the bar has its own text. Otherwise a side covered by the fill
        // uses the TextOnMessage style.
        return m_hasText == false
            ? (textOnMessage == false ? ControlBoardTrayStyle.Default : ControlBoardTrayStyle.TextOnMessage)
            : ControlBoardTrayStyle.Hidden;
    }
    public override void Fit(Size size)
    {
        base.Fit(size);
        float pos = size.Width * m_position;
        SizeF ts = m_font.MeasureString(m_adjustedText);
        m_textOnMessageL = pos >= 50;
        // Example: width 400 and position 0.9 give pos 360. With text 100 wide the threshold is
        // 350, so the right flag is set.
        m_textOnMessageR = pos >= size.Width - ts.Width / 2;
    }
    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        m_textOnMessageColor = Theme.MessageTextColor;
        m_color = m_background.AdjustByTheme(Theme.Appearance, 0.7f);
    }
    public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
    {
        graphics.FillRectangle(m_background, bounds);
        base.Draw(graphics, bounds, padding, border);
    }
    protected override void DrawMessage(Graphics graphics, RectangleF bounds, Padding padding)
    {
        SizeF size = graphics.MeasureString(m_font, m_adjustedText);
        float x = bounds.Right - size.Width - padding.Right;
        float y = (bounds.Height - size.Height) / 2f;
        // Text over the filled part uses the theme message color instead of the normal text color.
        Color color = m_textOnMessageR ? m_textOnMessageColor : m_textColor;
        graphics.DrawText(m_font, color, x, y, m_adjustedText);
    }
}
