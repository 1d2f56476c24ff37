using Eto.Drawing;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// Attributes for <see cref="PlaceholderComponent"/>: the ordinary component layout, widened back to
  /// the original width where that was wider, drawn hatched with a dashed edge.
  /// </summary>
  internal sealed class PlaceholderComponentAttributes : ComponentAttributes
  {
    public PlaceholderComponentAttributes(PlaceholderComponent owner) : base(owner) { }

    protected override void LayoutCentralBox(Font font)
    {
      base.LayoutCentralBox(font);
      if (Owner is not PlaceholderComponent placeholder || !placeholder.TryGetOriginalWidth(out float width)) return;

      //The original width is restored where it is wider than the current layout.
      float plugs = 0.0f;
      // Each side with plugs takes 8 units out of the saved outer width.
      if (Owner.Parameters.InputCount > 0) plugs += 8f;
      if (Owner.Parameters.OutputCount > 0) plugs += 8f;

      // Example: a saved width of 120 with inputs and outputs gives a central box of 104.
      width -= plugs;
      // Only widens; a layout that is already wider than the saved width stays as it is.
      if (width > CentralBox.Width)
        CentralBox = RectangleF.FromCenter(CentralBox.Center, new SizeF(width, CentralBox.Height));
    }

    public override bool ShowTooltipAt(PointF point)
    {
      // Tooltips only appear while the point is over this object.
      return IsCoincident(point) && PlaceholderUi.ShowTooltip(this, point);
    }

    protected override void DrawBackground(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      // Only plugs are drawn here; the interior fill and hatch come next, and the dashed edge is
      // drawn later in the foreground.
      capsule.Draw(context.Graphics, Parts.Plugs, shade, skin);
      PlaceholderPainting.DrawInterior(context, shade, capsule);
    }

    protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
    {
    }

    protected override void DrawForeground(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      PlaceholderPainting.DrawEdge(context, shade, capsule);
    }
  }
}
