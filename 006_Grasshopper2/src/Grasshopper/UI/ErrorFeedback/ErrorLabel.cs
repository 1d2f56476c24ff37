/*
 * A foldable error row: a 24-pixel header with a rotating arrow and a bold title, and below it
 * wrapped, justified content that is drawn only when expanded. A primary click toggles Folded,
 * which changes Height. The frame then lays itself out again on the size change.
 */
using System;
using System.Drawing.Design;

using Grasshopper;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;

namespace Grasshopper.UI.ErrorFeedback
{
  internal sealed class ErrorLabel : ErrorControl
  {
    #region fields
    private bool _folded;
    /// <summary>
    /// The arrow animation value is 0 when folded and 1 when expanded.
    /// </summary>
    private Animated<float> _foldedUx;
    #endregion


    #region properties
    public string TitleText { get; }

    public string ContentText { get; }

    private FormattedText ContentFormatted { get; }

    public bool Folded
    {
      get => _folded;
      set
      {
        if (_folded == value) return;
        _folded = value;
        _foldedUx += value ? 0.0f : 1.0f;
        Height = IdealHeight;
        Invalidate();
      }
    }
    public override int IdealHeight => Folded ? FoldedHeight : ExpandedHeight;

    private int FoldedHeight => 24;
    private int ExpandedHeight { get; }
    #endregion


    #region construction
    public ErrorLabel(Color back, Color fore, string title, string content, bool folded = true)
      : base(back, fore)
    {
      TitleText = title ?? string.Empty;
      ContentText = content ?? string.Empty;
      // Content wraps by word at 442 pixels and is measured once, up front. Text taller than 600
      // pixels is trimmed with an ellipsis.
      ContentFormatted = new FormattedText()
      {
        Font = BodyFont,
        Text = ContentText,
        ForegroundBrush = new SolidBrush(fore),
        Alignment = FormattedTextAlignment.Justify,
        MaximumHeight = 600,
        MaximumWidth = 438 + 4,
        Wrap = FormattedTextWrapMode.Word,
        Trimming = FormattedTextTrimming.CharacterEllipsis
      };
      _folded = folded;
      _foldedUx = Animators.Finished(folded ? 0f : 1f, Duration.Slow, Motion.Bounce);

      // Expanded height is the header plus the measured text plus 8, e.g. text measuring 40 pixels
      // gives 24 + 40 + 8 = 72.
      ExpandedHeight = FoldedHeight + (int) ContentFormatted.Measure().Height + 8;
      
      Width = DefaultWidth;
      Height = IdealHeight;

      MouseDown += (object sender, MouseEventArgs args) =>
      {
        if (args.Buttons == MouseButtons.Primary)
          Folded = !Folded;
      };
    }
    #endregion


    #region handlers
    protected override void DrawContent(ControlGraphics graphics, RectangleF bounds)
    {
      int gutter = FoldedHeight;
      var symbolBounds = new RectangleF(0, 0, gutter, gutter);
      var titleBounds = new RectangleF(gutter, 0f, Width - gutter, gutter);
      var contentBounds = new RectangleF(0f, gutter, Width, Height - gutter);

      if (!Folded)
      {
        graphics.Control.DrawText(ContentFormatted, new PointF(contentBounds.X + 4, contentBounds.Y));
        // Content is drawn first, then covered by a translucent wash of the background colour.
        graphics.Control.FillRectangle(BackColour.WithA(0.1f), contentBounds);
      }

      float ux = graphics.ControlContext.Animate(_foldedUx);

      var iconCenter = symbolBounds.Center;
      // The arrow turns with the animation. At 0 it runs from 6 left of the centre to 6 right,
      // pointing right; at 1 it runs from 6 above to 6 below, pointing down.
      var top = iconCenter.Move(-6 * (float) Math.Cos(ux * Math.PI/2), -6 * (float) Math.Sin(ux * Math.PI/2));
      var bottom = iconCenter.Move(+6 * (float) Math.Cos(ux * Math.PI/2), +6 * (float) Math.Sin(ux * Math.PI/2));
      graphics.Control.DrawArrow(ForeColour, 3f, new LineF(top, bottom), 3f);

      graphics.Control.DrawAnchoredText(BoldFont, ForeColour, TitleText, TextAnchor.CentreLeft,
        titleBounds.PointAt(0, 0.5f).Move(4, -1));
    }
    #endregion
  }
}
