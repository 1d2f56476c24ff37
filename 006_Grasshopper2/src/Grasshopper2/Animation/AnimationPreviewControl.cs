using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.Animation
{
	/// <summary>
	/// A pan-and-zoom viewer for the previewed frame, drawn with Eto.
	///
	/// Panning and zooming are provided by the flex control this sits on, and double
	/// click fits the content, so this class is mostly about what gets drawn.
	/// </summary>
	internal sealed class AnimationPreviewControl : FlexControl
	{
		#region Fields

		private Bitmap _image;
		private string _message;

		/// <summary>
		/// How far the film strip extends to either side of the frame.
		/// </summary>
		private const int Rebate = 40;

		/// <summary>
		/// The size and spacing of the perforations in the film strip, before zooming.
		/// </summary>
		private const int PerforationWidth = 24;
		private const int PerforationHeight = 20;
		private const int PerforationSpacing = 40;

		/// <summary>
		/// Whether the image arrived before there was a viewport to put it in.
		///
		/// Held rather than done immediately because the first render can easily
		/// finish before the control has been laid out.
		/// </summary>
		private bool _fitPending;

		#endregion

		#region Constructor

		public AnimationPreviewControl()
		{
			Draw += DrawHandler;
			MouseDoubleClick += DoubleClickHandler;

			AllowPan = true;
			AllowZoom = true;
			DrawScrollbars = true;
			DrawContentBoundary = false;

			/* Allowed much further out than the fit and much further in, so a frame
			 * can be seen small against the backdrop or inspected pixel by pixel.
			 */
			MinimumZoom = 0.02f;
			MaximumZoom = 16.0f;

			ZoomFeedbackLocation = FeedbackLocation.Bottom;

			_message = String.Empty;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The frame being shown, or null to show the message instead.
		///
		/// A frame of a different size from the previous one is fitted into view, and
		/// the previous image is disposed.
		/// </summary>
		public Bitmap Image
		{
			get { return _image; }
			set
			{
				// A change to or from null also counts as a size change, so the first image is
				// always fitted. A new frame of the same size keeps the current pan and zoom.
				bool changed = _image == null || value == null ||
					_image.Width != value.Width || _image.Height != value.Height;

				// The previous bitmap is disposed as soon as it is replaced, so a caller must not
				// go on using a bitmap it has handed over.
				_image?.Dispose();
				_image = value;

				ContentBounds = value == null
					? RectangleF.Empty
					: new RectangleF(0, 0, value.Width, value.Height);

				if (value != null && changed)
					Fit(Duration.Abrupt);

				Invalidate();
			}
		}

		/// <summary>
		/// What is written where the image would be, when there is none.
		/// </summary>
		public string Message
		{
			get { return _message; }
			set
			{
				_message = value ?? String.Empty;
				Invalidate();
			}
		}

		#endregion

		#region Viewing

		/// <summary>
		/// Frame the image with whitespace around it.
		///
		/// If the control has not been laid out yet, the fit is deferred until its
		/// size changes.
		/// </summary>
		private void Fit(Duration duration = Duration.Normal)
		{
			Bitmap image = _image;

			if (image == null)
				return;

			// Before layout there is no viewport to fit into. OnSizeChanged completes the fit
			// later.
			if (Width < 1 || Height < 1)
			{
				_fitPending = true;
				return;
			}

			_fitPending = false;

			const int margin = 48;
			// Room of 28 covers the strip's PerforationHeight of 20 above and below the frame, and
			// the margin of 48 covers the Rebate of 40 at each side.
			const int room = 28;

			/* Separate margins for the sides and for the top and bottom, leaving room
			 * for the film strip drawn around the frame.
			 */
			RectangleF content = new RectangleF(
				-margin,
				-room,
				image.Width + 2 * margin,
				image.Height + 2 * room);

			Navigate(content, (MinimumZoom, MaximumZoom), duration);
		}

		/// <summary>
		/// The logical pixel size of the screen the control is on, or one if that
		/// cannot be found.
		/// </summary>
		private float ScreenScale
		{
			get
			{
				try
				{
					float scale = Screen.FromRectangle(
						Map((RectangleF)Bounds, CoordinateSystem.Control, CoordinateSystem.Screen))?.LogicalPixelSize ?? 1.0f;

					return scale > 0 ? scale : 1.0f;
				}
				catch (Exception error)
				{
					Diagnostics.Logger.Add(error, "AnimationPreviewControl.ScreenScale");
					return 1.0f;
				}
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			if (_fitPending)
				Fit(Duration.Abrupt);
		}

		private void DoubleClickHandler(object sender, MouseEventArgs e)
		{
			if (_image == null)
				return;

			Fit();
			e.Handled = true;
		}

		#endregion

		#region Drawing

		private void DrawHandler(object sender, ControlDrawEventArgs e)
		{
			DrawBackground(e.Graphics.ControlContext, InnerBounds);

			Bitmap image = _image;

			if (image == null)
			{
				DrawMessage(e.Graphics.ControlContext);
			}
			else
			{
				RectangleF frame = new RectangleF(0, 0, image.Width, image.Height);

				/* Pixels are shown as they are while enlarging, so the frame can be
				 * inspected pixel by pixel, and smoothed while shrinking.
				 */
				float zoom = Projection.Zoom * ScreenScale;
				e.Graphics.Content.ImageInterpolation = zoom > 1.0f ? ImageInterpolation.None : ImageInterpolation.High;

				e.Graphics.Content.DrawImage(image, frame);

				DrawNegative(e.Graphics.Content, frame, VisibleFrame);
			}

			e.Graphics.Control.DrawInsideShadow(InnerBounds, ShadowEdge.Interior, ShadowSize.Medium);
			e.Graphics.Control.DrawRectangle(
				BackgroundColor.Contrast(0.35f),
				InnerBounds.AdjustSides(-0.5f));
		}

		private static global::Eto.Drawing.Color BackLight => Grasshopper2.Eto.Drawing.OpenColor.Gray2;
		private static global::Eto.Drawing.Color BackDark => Grasshopper2.Eto.Drawing.OpenColor.Gray4;

		/// <summary>
		/// The dotted backdrop behind the frame.
		/// </summary>
		private void DrawBackground(Grasshopper2.Eto.Drawing.Context control, RectangleF area)
		{
			area.Intersect(InnerBounds);

			if (area.Width < 1 || area.Height < 1)
				return;

			Grasshopper2.Eto.Drawing.Motif motif = new Grasshopper2.Eto.Drawing.Motif(
				Grasshopper2.Eto.Drawing.MotifFlavour.Dots,
				0.4f,
				BackLight,
				BackDark);

			control.Graphics.FillMotif(area, motif);
		}

		/// <summary>
		/// Surround the frame with a film strip.
		///
		/// The strip is a rounded rectangle around the frame, with the frame itself and
		/// a row of perforations along each side added to the same path. Only the
		/// perforations which touch the visible area are added, and nothing is drawn
		/// when the frame covers all of it.
		/// </summary>
		private void DrawNegative(global::Eto.Drawing.Graphics graphics, RectangleF frame, RectangleF area)
		{
			// When the frame fills the whole view, no strip can show, so no path is built.
			if (frame.Contains(area))
				return;

			RectangleF rebate = frame.AdjustSides(Rebate, PerforationHeight);

			using (GraphicsPath edges = new GraphicsPath())
			{
				/* The outline of the strip and the outline of the frame inside it. */
				edges.AddPath(rebate.ToRoundedRectangle(8), false);
				edges.AddPath(frame.ToRoundedRectangle(4), false);

				// Holes are centred halfway across the rebate, 20 units outside each edge of the
				// frame.
				float left = frame.Left - Rebate / 2;
				float right = frame.Right + Rebate / 2;

				float start = frame.Top + PerforationHeight / 2;
				float finish = frame.Bottom - PerforationHeight / 2;

				float[] positions = start.ArrayTo(finish,
					(int)Math.Round((finish - start) / PerforationSpacing));

				for (int i = 0; i < positions.Length; i++)
				{
					RectangleF leftHole = RectangleF.FromCenter(
						new PointF(left, positions[i]),
						new SizeF(PerforationWidth, PerforationHeight));

					if (area.Intersects(leftHole))
						edges.AddPath(leftHole.ToRoundedRectangle(4), false);

					RectangleF rightHole = RectangleF.FromCenter(
						new PointF(right, positions[i]),
						new SizeF(PerforationWidth, PerforationHeight));

					if (area.Intersects(rightHole))
						edges.AddPath(rightHole.ToRoundedRectangle(4), false);
				}

				// Everything is filled as one path. This relies on the fill rule leaving the frame
				// and the holes unpainted where they sit inside the strip outline.
				graphics.FillPath(SystemColors.ControlText, edges);
			}
		}

		private void DrawMessage(Grasshopper2.Eto.Drawing.Context control)
		{
			if (_message.Length == 0)
				return;

			Font font = Grasshopper2.Eto.Drawing.StandardFonts.Sans(Grasshopper2.Eto.Drawing.FontSize.Normal, FontStyle.None);
			global::Eto.Drawing.Color colour = BackLight.Contrast(0.55f);

			control.Graphics.DrawAnchoredText(font, colour, _message, TextAnchor.CentreMiddle, InnerBounds.Centre());
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The control owns the last image it was given and disposes it along with itself.
				_image?.Dispose();
				_image = null;
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
