/*
 * Shows a document's file thumbnail scaled to the panel and, on hover, fades in a rounded label
 * with the file's display text. The mouse handlers only set the target of a shared fade and ask
 * for a repaint. Painting evaluates the fade at the current UTC time and uses that value as the
 * alpha of the label's fill, outline and text.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.Eto.Drawing;


namespace Grasshopper2.UI.Canvas
{
	internal sealed class DocumentPanel : global::Eto.Forms.Drawable
	{
		public const int DefaultWidth = 166;
		public const int DefaultHeight = 100;

		/// <summary>
		/// Starts settled at 0, so the label stays hidden until the first mouse enter.
		/// </summary>
		Animated<float> _hoverFade = Animators.Finished(0f, Duration.Fast, Motion.EaseInOut);

		public DocumentPanel (Document doc)
		{
			Document = doc ?? throw new ArgumentNullException(nameof(doc));
			Paint += PaintHandler;
			MouseEnter += MouseEnterHandler;
			MouseLeave += MouseLeaveHandler;
			Width = DefaultWidth;
			Height = DefaultHeight;
		}

		public Document Document { get; }

        void MouseEnterHandler (object sender, global::Eto.Forms.MouseEventArgs e)
        {
            _hoverFade += 1;
            Invalidate();
        }

		void MouseLeaveHandler (object sender, global::Eto.Forms.MouseEventArgs e)
		{
			_hoverFade += 0;
			Invalidate();
		}

		void PaintHandler (object sender, global::Eto.Forms.PaintEventArgs e)
		{
			var bitmap = Document.File.Thumbnail;
			// Without a thumbnail nothing is painted at all, not even the hover label.
			if (bitmap is null)
				return;
			
			var canvasArea = new RectangleF(0, 0, Width, Height);
			e.Graphics.DrawImage(bitmap, canvasArea.ToOuterRectangle(bitmap.Size));

			float hover = _hoverFade.Evaluate(DateTime.UtcNow);
			// Each paint during a running fade queues another repaint 20 ms later, which is what
			// moves the animation forward; once the fade reports Finished, no more repaints are
			// queued.
			if (_hoverFade.State != State.Finished)
				_ = new DelayedMethod(Invalidate, TimeSpan.FromMilliseconds(20), int.MaxValue, true);
		
			if (hover > 0.01f)
			{
				string text = Document.File.DisplayText;
				var font = StandardFonts.Sans(FontSize.Large, FontStyle.Bold);
				var textSize = e.Graphics.MeasureString(font, text);
				var     textPos = canvasArea.PointAt(0.5f, 0.5f);
				var textFrame = RectangleF.FromCenter(textPos, textSize);
				textFrame.Inflate(4, 2);
				
				// Highlight background
				using (var radius = textFrame.ToRoundedRectangle(3))
				{
					e.Graphics.FillPath(Grasshopper2.Eto.Drawing.OsColours.WindowBackground.WithA(hover), radius);
					e.Graphics.DrawPath(SystemColors.ControlText.WithA(hover), radius);
				}

				// Text
	            e.Graphics.DrawAnchoredText(font, SystemColors.ControlText.WithA(hover), text, TextAnchor.CentreMiddle, textPos);

	        }
        }
	}
}
