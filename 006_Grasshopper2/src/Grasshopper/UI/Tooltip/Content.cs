/*
 * Builds and paints a tooltip made of an optional icon, a caption, a message and a details area.
 * The details area holds either rows of LazyStrings or a painter supplied by the caller. Each
 * constructor starts a translation of caption and message, then PerformLayout measures each
 * section once, reassigning Layout from its With calls. Draw later reads the frames and boxes of
 * that Layout. Translations that finish after construction change CaptionLocalised or Message and
 * repaint the frame, but the section sizes stay as they were measured. ContainsWarnings and
 * ContainsErrors only add the coloured strip along the top.
 */
using System;
using Grasshopper.Extensions;
using Eto.Drawing;
using Grasshopper.UI.Icon; using Grasshopper.UI.Skinning;

namespace Grasshopper.UI.Tooltip
{
	internal sealed class Content
	{
		public static Color CaptionForeground => Colors.Black;
		public static Color CaptionBackground => new Color(0.90f, 0.90f, 0.90f);

		public static Color MessageForeground => Colors.Black;
		public static Color MessageBackground => new Color(0.85f, 0.85f, 0.85f);

		public static Color DetailsForeground => Colors.DimGray;
		public static Color DetailsBackground => new Color(0.80f, 0.80f, 0.80f);

		public bool ContainsErrors { get; set; }
		public bool ContainsWarnings { get; set; }

		public IIcon  Icon           { get; }
		public string Caption        { get; }
		public string CaptionLocalised { get; private set; }
		public string Message        { get; private set; }

		public LazyStrings[] Items   { get; }
		public Action<Context, Rectangle> Painter { get; }
		public Size PaintingSize { get; }

		public Layout Layout { get; private set; }

		/// <summary>
		/// The details font and row height come from one place, used by both layout and drawing, so
		/// the measured height (rows times line height) matches the drawn rows; the extra 2 pixels
		/// are row spacing.
		/// </summary>
		private static void DetailsFont(out Font font, out int lineHeight)
		{
			font = StandardFonts.Mono(FontSize.Normal);
			lineHeight = (int) (font.LineHeight + 2f);
		}

		public
		Content(IIcon icon, string caption, string message, params LazyStrings[] items)
		{
			Icon = icon;
			Caption = caption;
			Message = message;
			Items = items;
			Painter = null;
			PaintingSize = Size.Empty;

			// Not awaited. The async method runs synchronously up to its first await, so
			// translations that are already complete reach CaptionLocalised and Message before
			// PerformLayout measures them; later ones only change the text and repaint.
			_ = BeginTranslate();

			PerformLayout();
		}

		public
		Content(IIcon icon, string caption, string message, Action<Context, Rectangle> painter, Size paintingSize)
		{
			Icon = icon;
			Caption = caption;
			Message = message;
			Items = null;
			// Items is null in this constructor, so the painter is the only source of details and
			// must not be null.
			Painter = painter ?? throw new ArgumentNullException(nameof(painter));
			PaintingSize = paintingSize;

			_ = BeginTranslate();

			PerformLayout();
		}

		private async System.Threading.Tasks.Task<bool> BeginTranslate()
		{
			// Language.None means no translation is wanted, so nothing changes and the task
			// reports false.
			var lang = Settings.PrimaryUiLanguage;
			if (lang == Localisation.Language.None)
				return false;

			var caption = Caption;
			var message = Message;

			// Both requests start before either is awaited. The original caption and message are
			// captured first, so the callbacks compare against the values at request time.
			var captionTask = Localisation.Translation.Translate(caption, lang);
			var messageTask = Localisation.Translation.Translate(message, lang);

			var captionReady = captionTask.IsCompleted;
			if (captionReady)
				_TranslateCaption();

			var messageReady = messageTask.IsCompleted;
			if (messageReady)
				_TranslateMessage();

			if (captionReady & messageReady)
				return true;

			// don't care which finishes first but do need to react to both if they do finish a non-zero time after method end

			if(!captionReady)
			{
				await captionTask;
				_TranslateCaption();
			}

			if (!messageReady)
			{
				await messageTask;
				_TranslateMessage();
			}

			// Repaint only when the frame is showing and still holds this content, so a late
			// translation for a tooltip that has been replaced does not redraw another one.
			if (Frame.Visible && Frame.Content == this)
				Frame.Invalidate();

			return true;

			void _TranslateCaption()
			{
				// A blank result, or one equal to the original when case is ignored, is dropped so
				// the same caption is not stacked twice. Caption itself is kept and the
				// translation is stored beside it.
				var capLoc = captionTask.Result;
				if (string.IsNullOrWhiteSpace(capLoc))
					return;
				if (string.Equals(caption, capLoc, StringComparison.OrdinalIgnoreCase))
					return;
				CaptionLocalised = capLoc;
			}

			void _TranslateMessage()
			{
				// Unlike the caption, the message is replaced outright by any non-blank
				// translation.
				var msgLoc = messageTask.Result;
				if (string.IsNullOrWhiteSpace(msgLoc))
					return;
				Message = msgLoc;
			}
		}

		private void PerformLayout()
		{
			// Layout is rebuilt from empty in a fixed order, because the caption width depends on
			// the icon step having already set HasIcon.
			Layout = Layout.Empty;
			LayoutIcon();
			LayoutCaption();
			LayoutMessage();
			LayoutDetails();
		}

		private void LayoutIcon()
		{
			if (!(Icon is null))
				Layout = Layout.WithIcon();
		}

		private void LayoutCaption()
		{
			if (Caption is null)
				return;

			// Text may be 592 pixels wide, or 536 when an icon shares the header row.
			var maximum = 592;
			if (Layout.HasIcon)
				maximum -= 56;

			var font  = StandardFonts.Sans(FontSize.Large, FontStyle.Italic);
			var size  = FitString(Caption, font, maximum);
			// A translated caption is stacked above the original with a 4 pixel gap, as drawn.
			if (!string.IsNullOrWhiteSpace(CaptionLocalised))
			{
				var localised = FitString(CaptionLocalised, font, maximum);
				size = new Size(Math.Max(size.Width, localised.Width), size.Height + localised.Height + 4);
			}

			Layout = Layout.WithCaptionSize(size);
		}

		private void LayoutMessage()
		{
			if (Message is null)
				return;

			var maximum = 592;
			var font = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
			var size = FitString(Message, font, maximum);

			Layout = Layout.WithMessageSize(size);
		}

		private void LayoutDetails()
		{
			// A non-empty item list wins over a painter; with neither, no details size is added.
			if (!Items.IsNullOrEmpty())
				LayoutDetailsList();
			else if (!(Painter is null))
				LayoutDetailsPainter();
		}

		private void LayoutDetailsList()
		{
			DetailsFont(out var font, out var height);

			// Width is the widest row clamped to 300..600. Rows of 250 and 450 give 450, and a row
			// of 720 gives 600. The loop stops once past 600, since the result can no longer
			// change.
			var minw = 300;
			foreach (var item in Items)
			{
				minw = Math.Max(minw, item.Width(font));
				if (minw > 600)
					break;
			}
			minw = Math.Min(minw, 600);

			Layout = Layout.WithDetailsSize(new Size(minw, height * Items.Length));
		}

		private void LayoutDetailsPainter()
		{
			var maxw = 592;
			// Scales down to fit 592 pixels while keeping the aspect ratio. A painting 800 wide
			// gets a ratio of 0.74 and shrinks; one 400 wide is used as is. A zero width gives an
			// infinite float ratio and also keeps the size.
			var ratio = (float) maxw / PaintingSize.Width;
			if (ratio >= 1f) // no upscaling
				Layout = Layout.WithDetailsSize(PaintingSize);
			else
				Layout = Layout.WithDetailsSize((PaintingSize * ratio).ToSize());
		}

		private Size FitString(string text, Font font, int maximum)
		{
			// Measures word-wrapped text at the given width and rounds up, so fractional pixels
			// never clip the drawn text.
			var format = new FormattedText
			{
				Font = font,
				Text = text,
				ForegroundBrush = Brushes.Black,
				MaximumWidth = maximum,
				Wrap = FormattedTextWrapMode.Word,
				Alignment = FormattedTextAlignment.Left
			};

			var size = format.Measure();

			return size.Ceiling().ToSize();
		}

		public
		void Draw(Context context)
		{
			// Backgrounds go first so the sections paint over them. The border goes last, one
			// pixel in from the right and bottom so it stays inside the layout.
			DrawBackground(context);

			DrawIcon(context);
			DrawCaption(context);
			DrawMessage(context);
			DrawDetails(context);

			context.Graphics.DrawRectangle(Colors.Black, 0, 0, Layout.Width - 1, Layout.Height - 1);
		}

		private void DrawBackground(Context context)
		{
			// Icon and caption share one header band, so their frames are joined before filling.
			var frame = Rectangle.Union(Layout.IconFrame, Layout.CaptionFrame);
			if (!frame.IsEmpty) context.Graphics.FillRectangle(CaptionBackground, frame);

			frame = Layout.MessageFrame;
			if (!frame.IsEmpty) context.Graphics.FillRectangle(MessageBackground, frame);

			frame = Layout.DetailsFrame;
			if (!frame.IsEmpty) context.Graphics.FillRectangle(DetailsBackground, frame);

			if (ContainsWarnings || ContainsErrors)
			{
				// The strip is 5 pixels high and spans the layout width, filled by the messaging
				// skin brush. After its four corners, its bottom gets a saw-tooth: every 6 pixels
				// a point on the edge is followed by one 3 further right and 3 lower, so x runs 0,
				// 3, 6, 9 and so on from the strip's left.
				var rect = new Rectangle(Layout.IconFrame.X, Layout.IconFrame.Y, Layout.Width, 5);
				using var brush = MessagingSkin.Default.GetBrush(false, ContainsWarnings, ContainsErrors, rect.TopLeft);

				var pts = new System.Collections.Generic.List<PointF>()
				{
					rect.BottomRight,
					rect.TopRight,
					rect.TopLeft,
					rect.BottomLeft
				};
				for (var x = rect.BottomLeft.X; x <= rect.BottomRight.X; x += 6)
				{
					pts.Add(new PointF(x, rect.Bottom));
					pts.Add(new PointF(x + 3, rect.Bottom + 3));
				}

				context.Graphics.FillPolygon(brush, pts.ToArray());
			}
		}

		private void DrawIcon(Context context)
		{
			if (Icon is null)
				return;

			if (Layout.HasIcon == false)
				return;

			// The icon gets the caption background colour so it matches the header band.
			var ic = new IconContext(context, Layout.IconBox, CaptionBackground);
			Icon.Draw(ic);
		}

		private void DrawCaption(Context context)
		{
			var lay = Layout;
			if (!lay.HasCaption)
				return;
			
			if (string.IsNullOrWhiteSpace(Caption))
				return;

			lay = Layout;
			var box = lay.CaptionBox;
			var font = StandardFonts.Sans(FontSize.Large, FontStyle.Italic);

			// Caption texts wrap and trim characters to the caption box, so text that no longer
			// fits is cut rather than overflowing.
			FormattedText CreateText(string text, Color colour) => new FormattedText
			{
				Font = font,
				Text = text,
				MaximumSize = box.Size,
				ForegroundBrush = new SolidBrush(colour),
				Wrap = FormattedTextWrapMode.Word,
				Alignment = FormattedTextAlignment.Left,
				Trimming = FormattedTextTrimming.Character
			};

			FormattedText[] texts;
			if (string.IsNullOrWhiteSpace(CaptionLocalised))
			{
				texts = new FormattedText[]
				{
					CreateText(Caption, CaptionForeground),
				};

			}
			else
			{

				// The translation is drawn first in full colour, with the original below it at 25
				// percent opacity.
				texts = new FormattedText[]
				{
					CreateText(CaptionLocalised, CaptionForeground),
					CreateText(Caption,          CaptionForeground.WithA(0.25f)),
				};

			}

			var sizes = texts.Convert(c => c.Measure().Ceiling().ToSize());

			var height = sizes[0].Height;
			if(sizes.Length >  1)
				height += sizes[1].Height + 4;

			// If both lines plus the 4 pixel gap exceed the box measured at layout time, only the
			// first text is drawn. Either way the block is centred vertically but never starts
			// above the box top: Y 10, MiddleY 30 and height 50 give max(10, 5) = 10.
			if(sizes.Length == 1 || height > box.Height)
			{
				var y = Math.Max(box.Y, box.MiddleY - sizes[0].Height / 2);

				context.Graphics.DrawText(texts[0], new PointF(box.X, y));
			}
			else
			{
				var y = Math.Max(box.Y, box.MiddleY - height / 2);

				context.Graphics.DrawText(texts[0], new PointF(box.X, y));

				y += sizes[0].Height + 4;

				context.Graphics.DrawText(texts[1], new PointF(box.X, y));
			}
		}

		private void DrawMessage(Context context)
		{
			var msg = Message;
			if (Layout.HasMessage == false)
				return;
			if (string.IsNullOrWhiteSpace(msg))
				return;

			using var brush = new SolidBrush(CaptionForeground);
			var box  = Layout.MessageBox;
			var font = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
			var text = new FormattedText
			{
				Font = font,
				Text = msg,
				MaximumSize = box.Size,
				ForegroundBrush = brush,
				Wrap = FormattedTextWrapMode.Word,
				Alignment = FormattedTextAlignment.Left,
				Trimming = FormattedTextTrimming.Character
			};
			var size = text.Measure();
			// Centred vertically in the message box, kept at or below its top, and cut to whole
			// pixels.
			var y    = Math.Max((float) box.Y, box.MiddleY - size.Height / 2);

			context.Graphics.DrawText(text, new PointF(box.X, (int) y));
		}

		private void DrawDetails(Context context)
		{
			// Set before either details path runs, so items and painter both see the details
			// background as the context back colour.
			context.BackColour = DetailsBackground;

			if (!Items.IsNullOrEmpty())
				DrawDetailsList(context);
			else if (!(Painter is null))
				DrawDetailsPainter(context);
		}

		private void DrawDetailsList(Context context)
		{
			DetailsFont(out var font, out var height);

			var x = Layout.DetailsBox.Left;
			var y = Layout.DetailsBox.Top;
			var w = Layout.DetailsBox.Width;

			using var fg = new SolidBrush(DetailsForeground);
			using var bg = new SolidBrush(DetailsForeground.WithA(0.50f));
			using var edge = new Pen(DetailsForeground.WithA(0.20f), 1.0f);
			edge.SetDash(new float[] { 3f, 5f });

			for (var i = 0; i < Items.Length; i++)
			{
				// Each row spans the full details width at the shared line height, stacked down
				// from the box top. Draw reports two rectangles, lhs and rhs, and the dashed
				// leader is drawn between them.
				var bx = new RectangleF(x, y, w, height);
				Items[i].Draw(context, font, bx, fg, bg, out var lhs, out var rhs);
				_DrawIndicator(lhs, rhs);
				y += height;
			}
			void _DrawIndicator(RectangleF a, RectangleF b)
			{
				if (a.IsEmpty || b.IsEmpty)
					return;

			    // l snaps a.Right to the next multiple of 8 past it (20 gives 24, and 16 also
			    // gives 24). r snaps b.Left down to a multiple of 8, then steps back 2 (70 gives
			    // 62). The leader is skipped unless r exceeds l by more than 17.
			    var l = 8 * (int) (a.Right / 8f + 1);
			    var r = 8 * (int) (b.Left / 8f - 0) - ( 1  + 1 );
				if (r <= l + 16 + 1)
					return;
				context.Graphics.DrawLine(edge, l, a.MiddleY, r, a.MiddleY);
			}
		}

		private void DrawDetailsPainter(Context context)
		{
			var clip = Layout.DetailsBox;
			context.Graphics.SetClip(clip);
			// Exceptions from the painter are caught, so the clip is still reset and the frame
			// around the details box is still drawn.
			try { Painter(context, clip); }
			catch { }
			context.Graphics.ResetClip();
			context.Graphics.DrawRectangle(DetailsForeground, clip);
		}
	}
}
