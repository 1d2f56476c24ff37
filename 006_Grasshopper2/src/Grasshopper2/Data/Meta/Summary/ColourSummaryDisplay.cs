/*
 * Draws a colour summary entry as a palette of swatches beside its label; its height comes from
 * laying the palette out at the given width, and Draw paints that palette into the display bounds.
 */
using Grasshopper2.Extensions;

using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Rectangle = Eto.Drawing.Rectangle;

namespace Grasshopper2.Data.Meta.Summary
{
  internal sealed class ColourSummaryDisplay : SummaryEntryDisplay
  {
    private readonly ColourSummaryPalette _palette;
    const int PaletteSize = 20;

    public ColourSummaryDisplay(ColourSummaryEntry entry) : base(entry, null)
    {
      _palette = new ColourSummaryPalette(entry);
    }

    protected override int ComputeHeight(int width)
    {
      _palette.Layout(new Size(width, 1000), PaletteSize, LabelWidth + 5);
      // Height is the bottom of the last laid-out palette box, with swatch size 20 and boxes
      // starting past the label.
      return _palette.Boxes.Last().Bottom;
    }

    protected override void Draw(Context context, Rectangle frame, Color back, Color text, Color fill)
    {
      _palette.Draw(context.Graphics, Bounds, text);
    }
  }
}
