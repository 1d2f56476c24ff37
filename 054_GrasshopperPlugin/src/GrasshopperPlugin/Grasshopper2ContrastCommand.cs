/*
 * Opens a topmost window filled with a random colour and draws two circles on it: one darker and
 * one lighter than the background. Clicking the left or right half of the window records a text
 * dot reading "-" or "+" in the active Rhino document. The dot sits at a point derived from the
 * old background's RGB and takes that colour. The background then switches to a new random colour.
 */
using System;
using Eto.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Grasshopper2.Extensions;

namespace GrasshopperPlugin
{
	[System.Runtime.InteropServices.Guid("5BFA8C54-3648-41BB-8337-53E44B18C8A1")]
	[CommandStyle(Style.ScriptRunner)]
	public class Grasshopper2ContrastCommand : Grasshopper2AbstractCommand
	{
		public override string EnglishName => "GH2Contrast";

		// Show a form on a random background colour with a darker and a lighter circle.
		protected override Result Run(RhinoDoc doc, RunMode mode)
		{
			var form = new Eto.Forms.Form {
				Width = 600,
				Height = 500,
				Topmost = true,
				Minimizable = false,
				Maximizable = false,
				ShowInTaskbar = false,
				Title = "Grasshopper 2.0 Contrast Database"
			};
			var panel = new Eto.Forms.Drawable {
				BackgroundColor = new Random().NextColour(false)
			};

			panel.Paint += PanelPaintHandler;
			panel.MouseDown += PanelMouseDownHandler;

			form.Content = panel;

			form.Show();

			return Result.Success;
		}

		private void PanelPaintHandler(object sender, Eto.Forms.PaintEventArgs e)
		{
			var panel = (Eto.Forms.Drawable)sender;
			// The circles are centred at a quarter and at three quarters of the width, with a
			// radius of 15% of the width; a 600-pixel-wide client area gives a radius of 90.
			var bounds = new RectangleF(PointF.Empty, panel.ClientSize);
			var background = panel.BackgroundColor;

			e.Graphics.Clear(background);

			using (var circlePen = new Pen(background.Darken(0.5f), 10)) {
				e.Graphics.DrawCircle(circlePen, new Grasshopper2.Eto.Drawing.CircleF(bounds.PointAt(0.25f, 0.5f), 0.15f * bounds.Width));
			}

			using (var circlePen = new Pen(background.Lighten(0.5f), 10)) {
				e.Graphics.DrawCircle(circlePen, new Grasshopper2.Eto.Drawing.CircleF(bounds.PointAt(0.75f, 0.5f), 0.15f * bounds.Width));
			}
		}

		private void PanelMouseDownHandler(object sender, Eto.Forms.MouseEventArgs e)
		{
			var panel = (Eto.Forms.Drawable)sender;
			var bounds = new RectangleF(PointF.Empty, panel.ClientSize);
			// The colour is read before it is replaced, so the dot records the colour the user was
			// judging.
			var background = panel.BackgroundColor;
			var str = e.Location.X < bounds.MiddleX ? "-" : "+";

			panel.BackgroundColor = new Random().NextColour(false);
			panel.Invalidate();

			var doc = RhinoDoc.ActiveDoc;

			// With no active document the colour still changes, but nothing is recorded.
			if (doc is null) {
				return;
			}

			// Each channel is scaled by 10, so RGB (12, 200, 255) lands at (120, 2000, 2550) and
			// dots are plotted inside a colour cube 2550 units wide.
			var pt = new Point3d(10 * background.R, 10 * background.G, 10 * background.B);
			var attr = doc.CreateDefaultAttributes();

			attr.ColorSource = ObjectColorSource.ColorFromObject;
			attr.ObjectColor = background.ToGdi();

			doc.Objects.AddTextDot(str, pt, attr);

			doc.RedrawAndReturnImmediately();
		}
	}
}
