/*
 * Draws a rounded slab in one colour, outlines it with a pen that scales with the icon, and can
 * then draw an inner icon inside the slab's apex area. The size hint divides the inner square's
 * height to give one unit, which sets the slab depth, the corner radius and the outline width.
 */
namespace Grasshopper.UI.Icon;

internal sealed class CapsuleIcon : AbstractIcon
{
  public CapsuleIcon(IIcon icon, Vector.Kel fill, float sizeHint)
    : base(IconType.Code)
  {
    Colour = fill;
    SizeHint = sizeHint;
    InternalIcon = icon;
  }

  private Vector.Kel Colour { get; }
  private IIcon InternalIcon { get; }
  private float      SizeHint { get; }

  protected override void DrawInternal(IconContext context)
  {
    // Frames of two pixels or less are too small to draw anything.
    if (context.FrameVisualSize <= 2)
      return;

    var inner = context.Frame.ToInnerSquare();

    float delta = inner.Height / SizeHint;
    // Example: a 24 pixel square with SizeHint 16 gives a delta of 1.5. The floor of 0.5 stops the
    // depth and the corners from collapsing on tiny frames.
    delta = Math.Max(delta, 0.5f);

    var slab = new SlabF(inner, delta * 2, (CornerRadii)(delta * 3));
    var shad = new Shade(Colour.Resolve(context));

    using var slabPath = slab.FormPath;
    using var apexPath = slab.ApexPath;

    context.Context.Graphics.FillPath(shad.Slab, slabPath);
    context.Context.Graphics.FillPath(shad.Apex, apexPath);

    int linew = Math.Max((int)delta, 1);
    using var linePart = new Pen(shad.Edge, linew);
    context.Context.Graphics.DrawPath(linePart, slabPath);

    if (InternalIcon is null)
      return;

    // The inner icon gets a context limited to the apex square, and the apex shade is passed with
    // it.
    var cr = context.Modify(slab.Apex.ToInnerSquare(), shad.Apex);
    InternalIcon.Draw(cr);
  }
}
