/*
 * Fills a rounded slab with shades of one fixed colour, sized to the frame's inner square.
 */
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Icon
{
  [SuppressMessage("Performance", "CA1812", Justification = "Used in the Skinning Class")]
  internal class ColourSwatchIcon : AbstractIcon
  {
    private readonly Color _colour;

    public ColourSwatchIcon(Color colour)
      : base(IconType.Code)
    {
      this._colour = colour;
    }

    protected override void DrawInternal(IconContext context)
    {
      var outerDims = context.Frame.ToInnerSquare();
      outerDims.Width--;
      outerDims.Height--;

      // Example: a 33 pixel square shrinks to 32, giving a radius of 2 and a second slab argument
      // of 4.
      float radius = outerDims.Width / 16f;
      var outerBox = new SlabF(outerDims, radius, 2f * radius);

      var shade = new Skinning.Shade(this._colour);

      context.Context.Graphics.DrawShape(outerBox, shade);
    }
  }
}
