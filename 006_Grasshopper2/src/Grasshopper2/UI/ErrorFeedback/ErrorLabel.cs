/*
 * Draws an error message as a clickable header with a body that folds open and shut. The body text
 * is laid out and measured once in the constructor, which fixes the expanded height. Clicking with
 * the primary button flips Folded, which resizes the control at once and retargets an animation
 * between 0 and 1. DrawContent uses that animation to turn the toggle arrow.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Documentation;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.ErrorFeedback
{
  /// <summary>
  /// A control that has a text header and optional text body.
  /// Clicking on the control will toggle the visibility of the body.
  /// </summary>
  internal sealed class ErrorLabel : ErrorControl
  {
    #region state

    /// <summary>
    /// The logical fold state; `_foldedUx` is its animated form, 0 when folded and 1 when expanded.
    /// </summary>
    bool _folded;
    Animated<float> _foldedUx;

    #endregion


    #region (con/de)structors

    public ErrorLabel(
      Color back,
      Color fore,
      string title,
      string content,
      bool folded = true
    ) : base(back, fore)
    {
      this.TitleText = title ?? string.Empty;
      this.ContentText = content ?? string.Empty;

      this.ContentFormatted = new FormattedText
      {
        Font = BodyFont,
        Text = this.ContentText,
        ForegroundBrush = new SolidBrush(fore),
        Alignment = FormattedTextAlignment.Justify,
        MaximumHeight = 600.0f, // Some arbitrary number, needs to be large enough to not truncate
        MaximumWidth = 442.0f,
        Wrap = FormattedTextWrapMode.Word,
        Trimming = FormattedTextTrimming.CharacterEllipsis,
      };

      _folded = folded;
      // Created already finished at its target, so a new label does not animate on first draw.
      _foldedUx = Animators.Finished(folded ? 0.0f : 1.0f, Duration.Slow, Motion.Bounce);

      // A 24 px header plus the measured body plus 8 px padding; a body 60 px tall gives 92.
      this.ExpandedHeight = FoldedHeight + (int)this.ContentFormatted.Measure().Height + 8;

      this.Width = DefaultWidth;
      this.Height = this.IdealHeight;

      this.MouseDown += (_, args) =>
      {
        if (args.Buttons is MouseButtons.Primary)
        {
          this.Folded = !this.Folded;
        }
      };
    }

    #endregion


    #region properties

    public string TitleText { get; }
    public string ContentText { get; }
    FormattedText ContentFormatted { get; }

    public bool Folded
    {
      get => _folded;
      set
      {
        // Without this check, setting the same value would retarget the animation and redraw for
        // nothing.
        if (_folded == value) return;

        _folded = value;
        // The height jumps at once; only the arrow follows the animated value.
        _foldedUx += value ? 0.0f : 1.0f;
        this.Height = this.IdealHeight;

        this.Invalidate();
      }
    }

    public override int IdealHeight => this.Folded ? this.FoldedHeight : this.ExpandedHeight;

    private int FoldedHeight => 24;
    private int ExpandedHeight { get; }

    #endregion


    #region methods

    /// <summary>
    /// Lays out a 24×24 icon square at the top left, the header to its right, and the body below
    /// across the full width.
    /// </summary>
    protected override void DrawContent(ControlGraphics graphics, RectangleF bounds)
    {
      var icon = new RectangleF(0.0f, 0.0f, this.FoldedHeight, this.FoldedHeight);
      var header = new RectangleF(this.FoldedHeight, 0.0f, this.Width - this.FoldedHeight, this.FoldedHeight);
      var body = new RectangleF(0.0f, this.FoldedHeight, this.Width, this.Height - this.FoldedHeight);

      // If expanded, fill in the message area, and draw whatever body there is below
      if (this.Folded is false)
      {
        graphics.Control.DrawText(this.ContentFormatted, new PointF(body.X + 4.0f, body.Y));
        // The tint is filled after the text, so it lies over the body text with 10% alpha.
        graphics.Control.FillRectangle(BackColour.WithA(0.1f), body);
      }

      // Draw the arrow to toggle folding
      float foldedProgress = (float)graphics.ControlContext.Animate<float>(_foldedUx);
      var arrowMid = icon.Center;
      // The arrow is a 12 px segment through the icon centre, turned by progress×90°. At 0
      // (folded) it runs left to right; at 1 (expanded) it runs top to bottom.
      var arrow1 = new PointF(arrowMid.X - 6.0f * (float)Math.Cos(Math.PI * foldedProgress / 2.0f), arrowMid.Y - 6.0f * (float)Math.Sin(Math.PI * foldedProgress / 2.0f));
      var arrow2 = new PointF(arrowMid.X + 6.0f * (float)Math.Cos(Math.PI * foldedProgress / 2.0f), arrowMid.Y + 6.0f * (float)Math.Sin(Math.PI * foldedProgress / 2.0f));
      graphics.Control.DrawArrow(this.ForeColour, 3.0f, new Grasshopper2.Eto.Drawing.LineF(arrow1, arrow2), 3.0f);


      // Draw the header text
      graphics.Control.DrawAnchoredText(this.BoldFont, this.ForeColour, this.TitleText, TextAnchor.CentreLeft, header.PointAt(0.0f, 0.5f).Move(4.0f, -1.0f));
    }

    #endregion
  }
}
