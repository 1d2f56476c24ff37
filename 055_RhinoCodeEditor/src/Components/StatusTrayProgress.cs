/*
 * Tray progress canvas fixed at the top, with a solid background behind the busy bar. Its message
 * can be swapped and refit in place.
 */
using Eto.Drawing;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Components
{
  public class StatusTrayProgress : ControlBoardBusyProgress
  {
    protected readonly Color m_background;
    
    public StatusTrayProgress(int height, string message, Color background, Color progressBar)
      : base(message , ControlBoardProgressLocation.Top, height, 128, 6, 4)
    {
      m_height = height;
      m_background = background;
      m_canvasColor = progressBar;
      UpdateTheme();
    }

    public void SetMessageAndFit(string message, Size size)
    {
      m_message = message;
      // Resets the fitted text to the full message before Fit shortens it for the new size.
      m_adjustedText = m_message;
      Fit(size);
    }

    public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
    {
      // The background is filled first so that the base drawing lands on top of it.
      graphics.FillRectangle(m_background, bounds);
      base.Draw(graphics, bounds, padding, border);
    }
  }
}
