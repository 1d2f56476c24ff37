/*
 * Shows a Markdown document in a scrolling window and highlights the word under the mouse. Each
 * paint renders the document through a new MarkdownLayoutEngine, copies its hit map into _boxes
 * and resizes the drawable to the rendered height. Mouse moves find the box under the cursor and
 * repaint only when the hovered box changes.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Markdig.Syntax;
using System;
using System.Collections.Generic;

namespace Grasshopper2.DocumentationEditor
{
	public sealed class ProofingEditor : Form
	{
		readonly MarkdownDocument _document;

		// Bounds of each text element, used for hit-testing.
		readonly List<TextElementBounds> _boxes;

		/// <summary>
		/// Index into _boxes of the hovered box, or -1 when the mouse is over none.
		/// </summary>
		int _boxIndex = -1;

		public ProofingEditor(MarkdownDocument doc)
		{
			Width = 1000;
			Height = 1500;

			Title = "Proofing Editor";

			_document = doc;
			_boxes = new List<TextElementBounds>();

			var panel = new Drawable();
			panel.SizeChanged += (_, __) => panel.Invalidate();
			panel.MouseMove += (_, e) =>
			{
				for (int i = 0; i < _boxes.Count; i++)
				{
					if (_boxes[i].Bounds.Contains(e.Location))
					{
						if (_boxIndex != i)
						{
							_boxIndex = i;
							panel.Invalidate();
						}
						return;
					}
				}
				// Not over any box!
				if (_boxIndex != -1)
				{
					_boxIndex = -1;
					panel.Invalidate();
				}
			};
			panel.Paint += (_, e) =>
			{
				// The highlight is filled before the text is drawn, so the text lies on top of it;
				// it uses the boxes from the previous paint.
				e.Graphics.Clear(OpenColor.Gray1);
				// Highlight the box under the mouse.
				if (_boxIndex >= 0)
				{
					var box = _boxes[_boxIndex];
					e.Graphics.FillRectangle(OpenColor.Yellow7, box.Bounds);
				}

				// With a 1000-wide form, the margin is min(200, (1000-400)/2) = 200, giving a
				// 600-wide column.
				var engine = new MarkdownLayoutEngine(this.Width, 200);
				engine.Render(_document, e.Graphics, StandardFonts.Sans(FontSize.Normal, FontStyle.None).Family, StandardFonts.Mono(FontSize.Normal, FontStyle.None).Family);
				_boxes.Clear();
				_boxes.AddRange(engine.HitMap);

				// Set the height of the draw.
				int height = (int)(engine.ColumnHeight + engine.Margin);
				// Changing the height raises SizeChanged, which invalidates again; this check ends
				// that cycle once the height is stable.
				if (panel.Height != height)
				{
					panel.Height = height;
				}
			};

			var scroller = new Scrollable
			{
				Content = panel
			};

			Content = scroller;
		}
	}
}
