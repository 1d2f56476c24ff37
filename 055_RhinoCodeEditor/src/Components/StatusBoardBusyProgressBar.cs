using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Thin progress strip drawn on top of a filled background in the message color.
  /// </summary>
  public class StatusBoardBusyProgressBar : ControlBoardBusyProgress
  {
    protected Color m_background;

    public StatusBoardBusyProgressBar(Color color, string message)
      : base(
          color,
          message,
          location: ControlBoardLocation.Top,
          height: 2,
          width: 128,
          spacing: 6,
          speed: 4
          )
    {
      m_background = color;
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      // Since text is entirely overlapped, don't show white text.
      // This will ensure the progress text will show as long as
      // the progress bar contrasts well.
      m_textColor = Theme.MessageTextColor;

      // Bar color is a theme-adjusted shade of the background so the bar stays visible against it.
      m_color = m_background.AdjustByTheme(Theme.Appearance, 0.7f);
    }

    public void SetMessageAndFit(string message, Size size)
    {
      m_text = message;
      m_adjustedText = m_text;
      Fit(size);
    }

    public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
    {
      // Background is filled first so the base bar and text draw over it.
      graphics.FillRectangle(m_background, bounds);

      base.Draw(graphics, bounds, padding, border);
    }
  }
}
