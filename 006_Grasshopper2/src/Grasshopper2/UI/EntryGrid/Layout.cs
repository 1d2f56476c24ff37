/*
 * Splits one grid entry's rectangle into index, name, item, icon, pick and meta boxes. Index and
 * name are laid out from the left edge, meta, pick and icon from the right edge, and the item
 * fills whatever lies between them.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper2.UI.EntryGrid
{
  internal readonly struct Layout
  {
    public const int Spacing = 8;
    public const int LineHeight = 20;

    public Layout(
      RectangleF bounds,
      float indexWidth, float nameWidth,
      float iconWidth, float button1Width, float button2Width)
    {
      EntryBounds = bounds;

      IndexBounds = new RectangleF(bounds.X, bounds.Y, indexWidth, bounds.Height);
      NameBounds  = new RectangleF(IndexBounds.Right + Spacing, bounds.Y, nameWidth, bounds.Height);
      MetaBounds  = new RectangleF(bounds.Right - button2Width, bounds.Y, button2Width, bounds.Height);
      PickBounds  = new RectangleF(MetaBounds.Left - button1Width, bounds.Y, button1Width, bounds.Height);
      IconBounds  = new RectangleF(PickBounds.Left - iconWidth, bounds.Y, iconWidth, bounds.Height);

      // The item starts 13 units past the name, or flush with it when there is no name. For
      // example, bounds 0..300, index 30, name 80 and icon, pick and meta 20 each give name
      // 38..118, icon 240..260 and item 131..236.
      var gap = nameWidth == 0.0f ? 0 : Spacing + 5;
      ItemBounds = RectangleF.FromSides(NameBounds.Right + gap, bounds.Y, IconBounds.Left - 4, bounds.Bottom);
    }

    public RectangleF EntryBounds { get; }
    public RectangleF IndexBounds { get; }
    public RectangleF NameBounds { get; }
    public RectangleF ItemBounds { get; }
    public RectangleF IconBounds { get; }
    public RectangleF PickBounds { get; }
    public RectangleF MetaBounds { get; }

    /// <summary>
    /// Any unlisted part maps to a zero-width box at the entry's left edge instead of throwing.
    /// </summary>
    public RectangleF Box(EntryPart part)
    {
      return part switch
      {
        EntryPart.Index => IndexBounds,
        EntryPart.Name => NameBounds,
        EntryPart.Item => ItemBounds,
        EntryPart.Icon => IconBounds,
        EntryPart.Pick => PickBounds,
        EntryPart.Meta => MetaBounds,
        _ => new RectangleF(EntryBounds.Left, EntryBounds.Top, 0.0f, EntryBounds.Height),
      };
    }

    /// <summary>
    /// Moves the entry's top-left corner to the anchor and keeps every width, so all boxes are
    /// recomputed at the new position.
    /// </summary>
    public Layout Rebase(PointF anchor)
    {
      return new Layout(
        new RectangleF(anchor, EntryBounds.Size),
        IndexBounds.Width,
        NameBounds.Width,
        IconBounds.Width,
        PickBounds.Width,
        MetaBounds.Width);
    }

    /// <summary>
    /// Makes the icon square by using the entry height as its width, which moves the item's right
    /// edge left by the same amount.
    /// </summary>
    public Layout WithIcon()
    {
      return new Layout(
        EntryBounds,
        IndexBounds.Width,
        NameBounds.Width,
        EntryBounds.Height,
        PickBounds.Width,
        MetaBounds.Width);
    }

    public Layout WithoutIcon()
    {
      return new Layout(
        EntryBounds,
        IndexBounds.Width,
        NameBounds.Width,
        0.0f,
        PickBounds.Width,
        MetaBounds.Width);
    }
  }
}
