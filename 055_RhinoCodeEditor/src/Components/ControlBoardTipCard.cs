/*
 * Presents a tip card with a bold single-line header above a word-wrapped message, both read from
 * the card model. Each card change disposes the previous formatted texts and rebuilds them at the
 * current client width. ComputeSize and LayoutCard both rely on those measured texts, so they must
 * exist before sizing or layout. Theme changes swap the fonts that the next rebuild will use.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components
{
	public class ControlBoardTipCard : MessageCard<IEditorAspectCard, TipCardLayout>
	{
		protected Font m_headerFont = SystemFonts.Default();
		protected Font m_msgFont = SystemFonts.Default();
		protected FormattedText m_headerFmt = new FormattedText();
		protected FormattedText m_msgFmt = new FormattedText();
		protected int m_border = 1;
		public ControlBoardTipCard(Window owner)
			: base(owner)
		{
		}
		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			m_headerFont = Theme.FontPrimary.WithStyle(FontStyle.Bold);
			m_msgFont = Theme.FontMedium;
		}
		protected override void OnCardChanged()
		{
			// The old texts are disposed before being replaced.
			m_headerFmt?.Dispose();
			m_msgFmt?.Dispose();
			IEditorAspectCard model = GetModel();
			// A missing model or a null header or message becomes an empty string.
			m_headerFmt = FormatHeader(model?.Header ?? string.Empty);
			m_msgFmt = FormatMessage(model?.Message ?? string.Empty);
			base.OnCardChanged();
		}
		/// <summary>
		/// The card keeps its width; its height holds the padding, the header, the spacing and the message.
		/// </summary>
		protected override Size ComputeSize()
		{
			int height = m_padding.Vertical + ((Size)m_headerFmt.Measure()).Height + m_spacing.Height + ((Size)m_msgFmt.Measure()).Height;
			return new Size(base.ClientSize.Width, height);
		}
		/// <summary>
		/// The field fill first, then the header and the message at their layout points, then the border.
		/// </summary>
		protected override void DrawCard(Graphics graphics, TipCardLayout layout)
		{
			using SolidBrush brush = new SolidBrush(Theme.TipCardTextColor);
			graphics.FillRectangle(Theme.TipCardFieldColor, layout.Bounds);
			m_headerFmt.ForegroundBrush = brush;
			graphics.DrawText(m_headerFmt, layout.HeaderPoint);
			m_msgFmt.ForegroundBrush = brush;
			graphics.DrawText(m_msgFmt, layout.TextPoint);
			using Pen pen = new Pen(Theme.TipCardBorderColor, m_border);
			// The outline ends two pixels short of the bottom-right corner on both axes.
			graphics.DrawRectangle(pen, new Rectangle(layout.Bounds.TopLeft, layout.Bounds.BottomRight - 2));
		}
		protected override TipCardLayout LayoutCard(Rectangle bounds)
		{
			Size size = (Size)m_headerFmt.Measure();
			Point margin = new Point(m_padding.Left, m_padding.Top);
			// This is the message position: below the header by its height plus the spacing. With
			// padding 8, a header 16 high and spacing 4, it is (8, 28).
			Point spacing = new Point(m_padding.Left, m_padding.Top + size.Height + m_spacing.Height);
			return new TipCardLayout(bounds, margin, spacing, Point.Empty);
		}
		protected FormattedText FormatHeader(string header)
		{
			int maxWidth = base.ClientSize.Width - m_padding.Horizontal;
			// A client narrower than the padding gives a width of 0 rather than a negative one.
			maxWidth = ((maxWidth >= 0) ? maxWidth : 0);
			return new FormattedText
			{
				Text = header,
				MaximumWidth = maxWidth,
				Wrap = FormattedTextWrapMode.None,
				Font = m_headerFont
			};
		}
		protected FormattedText FormatMessage(string message)
		{
			int maxWidth = base.ClientSize.Width - m_padding.Horizontal;
			maxWidth = ((maxWidth >= 0) ? maxWidth : 0);
			return new FormattedText
			{
				Text = message,
				MaximumWidth = maxWidth,
				Wrap = FormattedTextWrapMode.Word,
				Font = m_msgFont
			};
		}
	}
}
