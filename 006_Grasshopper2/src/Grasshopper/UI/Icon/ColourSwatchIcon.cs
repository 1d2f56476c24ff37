/*
 * Draws a single rounded slab in a fixed colour. The slab's depth is one sixteenth of the inner
 * square's width and its corner radius is twice that.
 */
namespace Grasshopper.UI.Icon;

internal class ColourSwatchIcon : AbstractIcon
{
  private readonly Color _colour;

  public ColourSwatchIcon(Color colour)
    : base(IconType.Code)
  {
    _colour = colour;
  }

  protected override void DrawInternal(IconContext context)
  {
    var sq = context.Frame.ToInnerSquare();
    sq.Width -= 1;
    sq.Height -= 1;

    float delta = sq.Width / 16.0f;
    var slab = new SlabF(sq, delta, (CornerRadii)(2 * delta));

    var shade = new Shade(_colour);
    context.Context.Graphics.DrawShape(slab, shade);
  }
}
