/*
 * Draws a URI's path as one line of text in a bordered box, shortening folder segments and
 * expanding them as the pointer moves across. The mouse handlers only record the pointer's x and
 * hover state and request a repaint, and OnPaint lays out Uri.Segments afresh each time.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
	public class UriBox : BaseDrawable
	{
		protected bool m_hover = false;
		protected float m_mouseX = 0;
		protected Uri m_uri = null;

		public BindableBinding<UriBox, Uri> UriBinding => new BindableBinding<UriBox, Uri>(this, Binding.Property<Uri>(nameof(Uri)));

		public Uri Uri
		{
			get => m_uri;
			set
			{
				m_uri = value;
				OnPropertyChanged(nameof(Uri));
				Invalidate();
			}
		}
		public UriBox()
		{
			Height = Ruler.BoxHeight;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Theme is null) return;

			var g = e.Graphics;
			var r = e.ClipRectangle;

			using var p = new Pen(Theme.EntryFieldBorderColor, 1);

			using var b = new SolidBrush(Theme.EntryFieldColor);
			using var textB = new SolidBrush(Theme.TextActiveColor);

			g.FillRectangle(b, r);

			if (Uri is not null)
			{
				// Stays true while segments are drawn shortened; once one segment expands at the
				// pointer, it turns false and every later segment is drawn in full.
				bool isLast = true;
				var segments = Uri.Segments;
				int length = segments.Length - 1;

				int x = Padding.Left;
				int y = Convert.ToInt32((r.Height - Theme.FontPrimary.LineHeight) / 2);

				for (int i = 0; i <= length; i++)
				{
					string txt = segments[i];

					int txtWidth;
					// The root "/" and the final segment are never shortened, so with no hover the
					// segments "/", "C:/", "a/", "b/", "c.py" read "/C../a../b../c.py".
					bool canSlash = length == i || txt == "/";

					if (isLast && !canSlash)
					{
						string nameSpace = string.Concat(txt[0].ToString(), "../");
						float sliceInit = g.MeasureString(Theme.FontPrimary, nameSpace).Width;

						// Segments left of the pointer stay short; the first one whose short form
						// would reach the pointer is drawn in full.
						if (m_hover && x + sliceInit >= m_mouseX)
						{
							txtWidth = Convert.ToInt32(g.MeasureString(Theme.FontPrimary, txt).Width);
							isLast = false;
						}
						else
						{
							txtWidth = Convert.ToInt32(sliceInit);
							txt = nameSpace;
						}
					}
					else
					{
						txtWidth = Convert.ToInt32(g.MeasureString(Theme.FontPrimary, txt).Width);
					}

					g.DrawText(Theme.FontPrimary, textB, x, y, txt);
					x += txtWidth;
				}
			}

			// Width and height less one keep the border's right and bottom edges inside the box.
			g.DrawRectangle(p, 0, 0, r.Width - 1, r.Height - 1);
		}
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			m_mouseX = e.Location.X;
			m_hover = true;
			Invalidate();
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			m_mouseX = e.Location.X;
			Invalidate();
		}
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			m_mouseX = 0;
			m_hover = false;
			Invalidate();
		}
	}
}
