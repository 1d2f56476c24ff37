/*
 * A fixed-size 166×100 tile that shows one document's file thumbnail and a status band with its
 * name and unsaved change count. The constructor attaches the paint and mouse hover handlers.
 * Hover changes drive the `_ux` animated value and trigger a repaint. The band colour follows the
 * document's state: modified takes precedence over empty, and otherwise the default colours are
 * used.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;

namespace Grasshopper.UI.Canvas
{
  sealed partial class DocumentPanel : Drawable
  {
    public DocumentPanel(Document doc)
    {
      Document = doc ?? throw new ArgumentNullException(nameof(doc));

      Paint      += PaintHandler;
      MouseEnter += MouseEnterHandler;
      MouseLeave += MouseLeaveHandler;

      Width  = 166;
      Height = 100;
    }

    public Document Document { get; }

    /// <summary>
    /// Starts settled at 1.0. Mouse enter feeds 0.0 into it and mouse leave feeds 1.0, each
    /// followed by a repaint.
    /// </summary>
    private Animated<float> _ux = Animators.Finished(1.0f, Duration.Normal);

    private void MouseEnterHandler(object sender, EventArgs e)
    {
      _ux += 0.0f;
      Invalidate();
    }

    private void MouseLeaveHandler(object sender, EventArgs e)
    {
      _ux += 1.0f;
      Invalidate();
    }

    private void DrawImage(Graphics graphics, RectangleF box)
    {
      var image = Document.File.Thumbnail;

      // With no thumbnail, a pink frame with a line motif inset by 2 px fills the box instead.
      if (image is null)
      {
        graphics.FillRectangle(OpenColor.Pink8, box);

        var motif = new Motif(MotifFlavour.Lines, +0.5f, OpenColor.Pink8, SystemColors.Control);
        graphics.FillMotif(box.AdjustSides(-2.0f), motif);
      }
      else
      {
        graphics.DrawImage(image, box.ToOuterRectangle(image.Size));
      }
    }

    private void DrawInfo(Graphics graphics, RectangleF box)
    {
      var backgroundColour = OpenColor.Lime3;
      var foregroundColour = OpenColor.Lime9;

      // Modified is checked first, so a modified empty document still gets the yellow band.
      if (Document.Modified)
      {
        backgroundColour = OpenColor.Yellow8;
        foregroundColour = OpenColor.Yellow1;
      }
      else if (Document.IsEmpty)
      {
        backgroundColour = OpenColor.Gray3;
        foregroundColour = OpenColor.Gray7;
      }

      graphics.FillRectangle(backgroundColour, box);
      graphics.DrawText(SystemFonts.Bold(), new SolidBrush(foregroundColour), box.AdjustSides(0.0f, -5.0f, 0.0f, -32.0f),
        Document.File.DisplayText, FormattedTextWrapMode.Character, FormattedTextAlignment.Center,
        FormattedTextTrimming.CharacterEllipsis);

      var mdfm = Document.Modifications;
      string text;

      // Example: 0 shows "No unsaved changes.", 1 shows "One unsaved change.", 2 to 12 are spelled
      // out by `ToEnglishNumeral`, and 13 shows "13 unsaved changes."
      switch (mdfm)
      {
        case 0:
          text = @"No unsaved changes.";
          break;

        case 1:
          text = @"One unsaved change.";
          break;

        default:
          if (mdfm > 12)
            text = $@"{mdfm} unsaved changes.";
          else
            text = mdfm.ToEnglishNumeral() + @" unsaved changes.";
          break;
      }

      graphics.DrawText(
        SystemFonts.Label(), new SolidBrush(foregroundColour.WithA(0.5f)),
        box.AdjustSides(0.0f, -(box.Height - 32.0f), 0.0f, 0.0f),
        text, FormattedTextWrapMode.None, FormattedTextAlignment.Center, FormattedTextTrimming.CharacterEllipsis);
    }
  }
}
