/*
 * Busy progress bar placed at the top of a control board that fills its bounds with its background
 * color before drawing the base animation and message.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components;

public class ControlBoardBusyProgressBar : ControlBoardBusyProgress
{
    protected Color m_background;
    public ControlBoardBusyProgressBar(Color color, string message, int height, int width = 128, int spacing = 6, int speed = 4)
        :base(color, message, ControlBoardLocation.Top, height, width, spacing, speed)
    {
        m_height = height;
        m_background = color;
    }

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();
        m_textColor = Theme.MessageTextColor;
        // Draw still fills with the unadjusted background. Only the animated color is shifted by
        // the theme with factor 0.7.
        m_color = m_background.AdjustByTheme(Theme.Appearance, 0.7f);
    }

    public void SetMessageAndFit(string message, Size size)
    {
        // The raw and adjusted text are both reset before Fit, so fitting starts from the full new
        // message.
        m_text = message;
        m_adjustedText = m_text;
        Fit(size);
    }

    public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
    {
        graphics.FillRectangle(m_background, bounds);
        base.Draw(graphics, bounds, padding, border);
    }
}
