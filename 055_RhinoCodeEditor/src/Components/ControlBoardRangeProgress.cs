/*
 * Draws a determinate progress bar whose filled width is a fixed fraction of the bounds,
 * optionally as a thin strip along the top or bottom edge. Message text is drawn right-aligned.
 * The tray style depends on whether there is text and which bar form is used. Fit trims the text,
 * and a theme change refreshes the font and colour.
 */
using Eto.Drawing;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components
{
	public class ControlBoardRangeProgress : ControlBoardCanvas
	{
		protected Font m_font = SystemFonts.Default();
		protected bool m_hasText;
		/// <summary>
		/// This is a fraction of the width and is used as given, with no clamping.
		/// </summary>
		protected float m_position;
		protected string m_text = string.Empty;
		protected string m_adjustedText = string.Empty;
		protected Color m_textColor = Colors.White;
		protected bool m_drawThinBar;
		protected ControlBoardLocation m_location;
		protected int m_height;
		public ControlBoardRangeProgress(Color color, float position, string message)
		{
			m_color = color;
			m_position = position;
			m_text = message;
			m_hasText = !string.IsNullOrWhiteSpace(m_text);
		}
		public ControlBoardRangeProgress(Color color, float position, string message, ControlBoardLocation location, int height)
			: this(color, position, message)
		{
			m_location = location;
			m_height = height;
			// A positive height switches to a thin strip along the top or bottom edge; zero or
			// less uses the full height of the bounds.
			m_drawThinBar = m_height > 0;
		}
		public override ControlBoardTrayStyle GetTrayStyle(ControlBoardTraySide side)
		{
			// There are three outcomes: Hidden with text, TextOnMessage for a full-height bar
			// without text, and Default for a thin bar without text.
			if (!m_hasText)
			{
				if (!m_drawThinBar)
				{
					return ControlBoardTrayStyle.TextOnMessage;
				}
				return ControlBoardTrayStyle.Default;
			}
			return ControlBoardTrayStyle.Hidden;
		}
		public override void Fit(Size size)
		{
			base.Fit(size);
			// The text is trimmed to the width less one spacing on each side.
			m_adjustedText = m_text.FitText(m_font, size.Width - Ruler.Spacing * 2);
		}
		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			m_font = Theme.FontSmall;
			m_textColor = Theme.TrayTextColor;
		}
		public override void Draw(Graphics graphics, RectangleF bounds, Padding padding, Padding border)
		{
			RectangleF rectangle;
			if (m_drawThinBar)
			{
				DrawBorders(graphics, bounds, border);
				// For example, a position of 0.25 across 400 pixels fills 100.
				float width = bounds.Width * m_position;
				// Top pins the strip to y 0, and any other location puts it against the bottom
				// edge.
				float y = ((m_location == ControlBoardLocation.Top) ? 0f : (bounds.Height - m_height));
				rectangle = new RectangleF(bounds.X, y, width, m_height);
			}
			else
			{
				rectangle = new RectangleF(bounds.X, bounds.Y, bounds.Width * m_position, bounds.Height);
			}
			graphics.FillRectangle(m_color, rectangle);
			DrawMessage(graphics, bounds, padding);
			// Borders are drawn over a full-height fill, but under a thin strip.
			if (!m_drawThinBar)
			{
				DrawBorders(graphics, bounds, border);
			}
		}
		protected virtual void DrawMessage(Graphics graphics, RectangleF bounds, Padding padding)
		{
			SizeF sizeF = graphics.MeasureString(m_font, m_adjustedText);
			float x = bounds.Right - sizeF.Width - padding.Right;
			float y = (bounds.Height - sizeF.Height) / 2f;
			graphics.DrawText(m_font, m_textColor, x, y, m_adjustedText);
		}
	}
}
