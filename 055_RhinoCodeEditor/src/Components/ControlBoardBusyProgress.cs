/*
 * Draws an endless-progress animation as evenly spaced coloured stripes that shift right a few
 * pixels on each Draw call, with optional right-aligned text. The stripes fill either the full
 * bounds or a thin strip at the top or bottom edge. Fit shortens the text to the available width,
 * and the theme supplies the font and text colour. HasFrames marks the canvas as frame-based.
 */
using Eto.Drawing;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components
{
	public class ControlBoardBusyProgress : ControlBoardCanvas
	{
		protected Font m_font = SystemFonts.Default();
		protected bool m_hasText;
		protected string m_text = string.Empty;
		protected string m_adjustedText = string.Empty;
		protected Color m_textColor = Colors.White;
		protected bool m_drawThinBar;
		protected ControlBoardLocation m_location;
		protected int m_height;
		protected int m_width;
		protected int m_spacing;
		protected int m_speed;
		protected int m_offset;
		public override bool HasFrames { get; } = true;
		public ControlBoardBusyProgress(Color color, string message, int width = 128, int spacing = 6, int speed = 4)
		{
			m_color = color;
			m_text = message;
			m_hasText = !string.IsNullOrWhiteSpace(m_text);
			m_width = width;
			m_spacing = spacing;
			m_speed = speed;
		}
		public ControlBoardBusyProgress(Color color, string message, ControlBoardLocation location, int height, int width = 128, int spacing = 6, int speed = 4)
			: this(color, message, width, spacing, speed)
		{
			m_location = location;
			m_height = height;
			// A positive height selects the thin-strip form.
			m_drawThinBar = m_height > 0;
		}
		public override ControlBoardTrayStyle GetTrayStyle(ControlBoardTraySide side)
		{
			// When there is text, the tray is hidden.
			if (!m_hasText)
			{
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
			float height;
			float top;
			if (m_drawThinBar)
			{
				DrawBorders(graphics, bounds, border);
				height = m_height;
				top = ((m_location == ControlBoardLocation.Top) ? 0f : (bounds.Height - m_height));
			}
			else
			{
				height = bounds.Height;
				top = 0f;
			}
			// With the default width of 128 and spacing of 6, the period is 134. The offset grows
			// by 4 each frame and wraps to 0 once it reaches 134, which happens at frame 35.
			float period = m_width + m_spacing;
			if (m_offset >= period)
			{
				m_offset = 0;
			}
			// Starting one period to the left makes a partial stripe enter from the left edge.
			float x = m_offset - period;
			while (x < bounds.Width)
			{
				graphics.FillRectangle(m_color, new RectangleF(x, top, m_width, height));
				x += period;
			}
			m_offset += m_speed;
			DrawMessage(graphics, bounds, padding);
			if (!m_drawThinBar)
			{
				DrawBorders(graphics, bounds, border);
			}
		}
		protected virtual void DrawMessage(Graphics graphics, RectangleF bounds, Padding padding)
		{
			SizeF sizeF = graphics.MeasureString(m_font, m_adjustedText);
			// The text is right-aligned inside the padding and vertically centred.
			float x = bounds.Right - sizeF.Width - padding.Right;
			float y = (bounds.Height - sizeF.Height) / 2f;
			graphics.DrawText(m_font, m_textColor, x, y, m_adjustedText);
		}
	}
}
