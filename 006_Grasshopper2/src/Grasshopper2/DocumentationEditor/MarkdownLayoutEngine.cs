using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using System;
using System.Collections.Generic;

namespace Grasshopper2.DocumentationEditor
{
	internal partial class MarkdownLayoutEngine
	{
		public readonly float Frame;
		public readonly float Margin;
		public readonly List<TextElementBounds> HitMap;

		// Get the position of the columns.
		public float ColumnLeft => Margin;
		public float ColumnRight => Frame - Margin;

		// Get the column height.
		public float ColumnHeight { get; private set; }

		/// <summary>
		/// Frame is at least 500 and the margin leaves a column at least 400 wide; with frame 1000
		/// and margin 200 the column runs from 200 to 800.
		/// </summary>
		public MarkdownLayoutEngine(float frame, float margin)
		{
			// Clamp the frame to no less than 500.
			Frame = Math.Max(frame, 500);

			// Limit the margin so that the column is
			// at least 400 device units wide.
			Margin = Math.Min(margin, ((Frame - 400) / 2));

			HitMap = new List<TextElementBounds>();
		}

		/// <summary>
		/// Only heading and paragraph blocks are drawn; other block kinds are skipped and add no
		/// height.
		/// </summary>
		public void Render(MarkdownDocument document, Graphics graphics, FontFamily body, FontFamily code)
		{
			var bodyNormal = new Font(body, 14, FontStyle.None).WithResolutionIndependentText();
			var codeNormal = new Font(code, 14, FontStyle.None).WithResolutionIndependentText();
			var bodyHeadingOne = new Font(body, 30, FontStyle.Bold).WithResolutionIndependentText();
			var bodyHeadingTwo = new Font(body, 26, FontStyle.Bold).WithResolutionIndependentText();
			var bodyHeadingThree = new Font(body, 22, FontStyle.Bold).WithResolutionIndependentText();
			var bodyHeadingFour = new Font(body, 18, FontStyle.Bold).WithResolutionIndependentText();

			// We're going to start things off in the top-left corner of the column.
			var currentY = Margin;

			// Finally, draw the document.
			foreach (var element in document)
			{
				if (element is HeadingBlock headingBlock)
				{
					var topFrame = bodyHeadingFour;
					// Extra space below a heading, larger for higher levels; level 4 and deeper
					// use the level four font and 10 units.
					var scaling = 10;
					switch (headingBlock.Level)
					{
						case 1: topFrame = bodyHeadingOne; scaling = 16; break;
						case 2: topFrame = bodyHeadingTwo; scaling = 14; break;
						case 3: topFrame = bodyHeadingThree; scaling = 12; break;
						default: break;
					}
					// Headings pass the heading font as the code font too, so code in a heading
					// matches the heading style.
					RenderInlineContainer(graphics, headingBlock.Inline, ColumnLeft, ref currentY, topFrame, topFrame);
					currentY += scaling;
				}
				else if (element is ParagraphBlock paragraphBlock)
				{
					RenderInlineContainer(graphics, paragraphBlock.Inline, ColumnLeft, ref currentY, bodyNormal, codeNormal);
					currentY += 12;
				}
			}
			// ColumnHeight includes the top margin, since currentY started at Margin.
			ColumnHeight = currentY;
		}

		/// <summary>
		/// Flows the inlines of one block as a single paragraph from x0, code inlines in the code
		/// font, and moves currentY below its last line.
		/// </summary>
		void RenderInlineContainer(Graphics graphics, ContainerInline container, float x0, ref float currentY, Font body, Font code)
		{
			if (container == null)
				return;

			var currentX = x0;
			var maxHeight = 0f;
			foreach (var inline in container)
			{
				var font = inline is CodeInline ? code : body;
				var text = inline is LineBreakInline ? " " : GetInlineText(inline);
				FlowText(graphics, text, font, Colors.Black, inline.Span.Start, x0, ref currentX, ref currentY, ref maxHeight);
			}
			currentY += maxHeight;
		}

		/// <summary>
		/// Lays out text word by word, wrapping at ColumnRight and adding one hit box per word;

		/// currentX, currentY and maxHeight carry on between runs.
		/// </summary>
		void FlowText(Graphics graphics, string text, Font font, Color colour, int sourceStart, float x0, ref float currentX, ref float currentY, ref float maxHeight)
		{
			// Split this on PLAIN-JANE space characters. A space token
			// will be attached to any word.
			// It's important that we do not include new-lines here.
			var words = text.Split(new[] { ' ' });

			// Now keep track of the source. Because the split operation will
			// remove spaces, we need to keep the text.
			var runSourceStart = sourceStart;

			// Now iterate over every word, working out where to draw it.
			for (int w = 0; w < words.Length; w++)
			{
				// Get this token, which will either be the word on its own, or
				// the word plus a trailing space.
				string token = (w < (words.Length - 1)) ? (words[w] + " ") : words[w];

				// Ignore empty strings.
				if (string.IsNullOrEmpty(token))
				{
					// Empty tokens still count as zero source characters, so runSourceStart stays
					// in step with the text.
					continue;
				}

				// Measure this token, yielding the size of the bounding box for it.
				var boundingBox = graphics.MeasureString(font, token);

				// Increase the height of the scanline for this text element, in device units.
				maxHeight = Math.Max(maxHeight, boundingBox.Height);

				// If the token does not fit on this line and the line is not empty,
				// wrap to the start of the next line.
				if ((currentX + boundingBox.Width) > ColumnRight && currentX > x0)
				{
					currentX = x0;
					// The line advances by the tallest token on it, and the new line starts at the
					// height of the wrapped token.
					currentY += maxHeight;
					maxHeight = boundingBox.Height;
				}

				var bounds = new RectangleF(
					location: new PointF(currentX, currentY),
					size: boundingBox);


				// Draw the text element.
				graphics.DrawText(font, colour, currentX, currentY, token);

				// Append a new text hit result.
				HitMap.Add(new TextElementBounds(bounds, runSourceStart, runSourceStart + token.Length - 1));

				// Move the current X-position on to the next position.
				currentX += boundingBox.Width;

				// Move the run source start on to the next position.
				runSourceStart += token.Length;
			}
		}

		/// <summary>
		/// Only the text of the first child of a container is returned; later siblings are not
		/// included.
		/// </summary>
		static string GetInlineText(Inline inline)
		{
			if (inline is CodeInline code) { return code.Content; }
			if (inline is LiteralInline literal) { return literal.Content.ToString(); }
			// Handle container inlines too.
			if (inline is ContainerInline container)
			{
				// This recurses into the first child of the container.
				return GetInlineText(container.FirstChild);
			}
			return string.Empty;
		}
	}
}
