using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
namespace Grasshopper.UI.Toolbar
{
  public sealed class DropButtonSelectionChangedEventArgs : EventArgs
  {
    public DropButtonSelectionChangedEventArgs(DropButton button, DropItem? item)
    {
      Button  = button ?? throw new ArgumentNullException(nameof(button));
      NewItem = item;
    }

    public DropButton Button { get; }

    /// <summary>
    /// Get the new item selection. If the new selection is null, then the button has been
    /// unset and currently has no item active.
    /// </summary>
    public DropItem? NewItem { get; }
  }

  /// <summary>
  /// Represents an item contained inside a dropdown button.
  /// </summary>
  public sealed class DropItem
  {
    public DropItem(string name, Guid id = default(Guid), IIcon? icon = null)
    {
      Name = name ?? String.Empty;
      Id   = id;
      Icon = icon;
    }

    public static implicit operator DropItem(string name)
    {
      name = name ?? String.Empty;

      // Two hashes of the same name in different casings are combined, so the resulting id depends
      // on the name's characters and casing rules, and string hash codes are not stable across
      // processes on every runtime.
      int identical = name.ToLowerInvariant().GetHashCode();
      int invariant = name.ToUpperInvariant().GetHashCode();

      // We want a guid of:
      // {Identical}-{Identical}-{Invariant}-{Invariant}
      var bytes = new byte[16];
      // Each hash fills two of the four 4-byte slots to make up the 16 bytes a Guid needs.
      Array.Copy(BitConverter.GetBytes(identical), 0, bytes,  0, 4);
      Array.Copy(BitConverter.GetBytes(identical), 0, bytes,  4, 4);
      Array.Copy(BitConverter.GetBytes(invariant), 0, bytes,  8, 4);
      Array.Copy(BitConverter.GetBytes(invariant), 0, bytes, 12, 4);
      var guid = new Guid(bytes);

      return new DropItem(name, guid);
    }

    public string Name { get; }

    public Guid Id { get; }

    public IIcon? Icon { get; }
  }

  /// <summary>
  /// Represents a dropdown button inside the Grasshopper toolbar.<br/>
  /// 
  /// A dropdown button does not have any On/Off state, and only comes with a single on state.
  /// </summary>
  public sealed class DropButton : BarElement
  {
    static int CumulativeWidth(IEnumerable<DropItem> items)
    {
      var font  = ItemFont;
      // Tracks the widest measured name; with no non-blank names the result is 0.
      var maxim = new Maths.MaximumSearch<int>((Double.MinValue, Double.MaxValue), 0.0, 0);
      foreach (var item in items)
      {
        if (String.IsNullOrWhiteSpace(item.Name)) continue;
        float s = font.MeasureString(item.Name).Width;
        // The measured float width is rounded up by one to an int, so 40.3 becomes 41.
        maxim.Consider(s, (int) (s + 1));
      }
      return (int) maxim;
    }

    public event EventHandler<DropButtonSelectionChangedEventArgs>? SelectionChanged;

    /// <summary>
    /// The index parameter sets the initial selection, clipped to the range of the items.
    /// </summary>
    public DropButton(IIcon? icon, Nomen nomen, int index, params DropItem[] items)
      : base(icon, nomen, 3)
    {
      // Items must be non-null before LoadNewItems reads the previous selection.
      Items    = new DropItem[0];
      Index    = index;
      LoadNewItems(false, items);
    }

    int Index { get; set; }
    DropItem[] Items { get; set; }

    static Font ItemFont => SystemFonts.Default();

    /// <summary>
    /// Loads new items into the dropdown button.
    /// </summary>
    public void LoadNewItems(bool tryRetainIndexedName, params DropItem[] items)
    {
      if (items ==  null)
        items = new DropItem[0];

      // Attempt to keep the index name prior to loading new items.
      string? name = null;
      if (!Items.IsNullOrEmpty() && Index >= 0 && Index < Items.Length)
        name = Items[Index].Name;

      // Duplicate the new items.
      Items = items.Duplicate();

      // Recompute size limits, but do remember to set aside space for the drop button arrow.
      int longest = CumulativeWidth(Items);
      // 28 for the icon piece, 24 + text width + 6 for the label piece and 10 for the arrow; a
      // 50-wide name gives 118, with a maximum of 150.
      int width   = 28 + (24 + longest + 6) + 10;
      SetSizeLimits(width, width + 32);

      // Only reset name if it has changed name, and we were asked to try finding it again.
      int index = Index.Clip(0, Items.Length - 1);
      if (tryRetainIndexedName && name is not null)
      {
        for (int i = 0; i < Items.Length; i++)
          if (String.Equals(Items[i].Name, name, StringComparison.Ordinal))
          {
            index = i;
            break;
          }
      }
      Index = index;
    }

    protected override Response RespondToMouseDown(MouseEventArgs e, int subElementIndex)
    {
      switch (subElementIndex)
      {
        // The icon piece captures the mouse but does not animate.
        case 0:  return Response.Capture;
        case 1: Animate(1, Pressed); return Response.Capture;
        case 2: Animate(2, Pressed); return Response.Capture;
        default: throw new IndexOutOfRangeException(nameof(subElementIndex));
      }
    }

    public override Response RespondToMouseUp(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        // Both animated pieces pop back regardless of which one was pressed.
        Animate(1, Popped);
        Animate(2, Popped);
        return Response.Handled;
      }
      return base.RespondToMouseUp(e);
    }

    protected override RectangleF SubElementBounds(int subElementIndex, RectangleF bnds)
    {
      switch (subElementIndex)
      {
        // Pieces are a 28-wide icon strip, a middle body and a 12-wide arrow strip at the right
        // edge; they touch but do not overlap.
        case 0:  return RectangleF.FromSides(bnds.X, bnds.Y, bnds.X + 28, bnds.Bottom);
        case 1:  return RectangleF.FromSides(bnds.X + 28, bnds.Y, bnds.Right - 12, bnds.Bottom);
        case 2:  return RectangleF.FromSides(bnds.Right - 12, bnds.Y, bnds.Right, bnds.Bottom );
        default: throw new IndexOutOfRangeException(nameof(subElementIndex));
      }
    }
    protected override CornerRadii SubElementRadii(int subElementIndex, RectangleF globalBounds)
    {
      var bar = Bar;
      int small, large;
      if (bar is null)
      {
        var st = BarStyle.Default;
        small  = st.SmallRadius;
        large  = st.LargeRadius;
      }
      else
      {
        small  = bar.Style.SmallRadius;
        large  = bar.Style.LargeRadius;
      }
      switch (subElementIndex)
      {
        // Only the outer edges of the first and last pieces are rounded large; inner joins stay
        // small.
        case 0:  return new CornerRadii(large, large, small, small);
        case 1:  return new CornerRadii(small, small, small, small);
        case 2:  return new CornerRadii(small, small, large, large);
        default: throw new IndexOutOfRangeException(nameof(subElementIndex));
      }
    }
    protected override void DrawSubElement(Context context, int index, SlabF slab, Shade shade)
    {
      switch (index)
      {
        // Indices outside 0 to 2 draw nothing here, unlike bounds and radii which throw.
        case 0:  DrawSub0(context, slab); break;
        case 1:  DrawSub1(context, slab); break;
        case 2:  DrawSub2(context, slab); break;
      }
    }

    private void DrawSub0(Context context, SlabF slab)
    {
      context.Graphics.DrawShape(slab, SystemColors.Control);
    }
    private void DrawSub1(Context context, SlabF slab)
    {
      context.Graphics.DrawShape(slab, SystemColors.Control);
    }
    private void DrawSub2(Context context, SlabF slab)
    {
      context.Graphics.DrawShape(slab, SystemColors.Control);
    }
  }
}
