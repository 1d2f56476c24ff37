/*
 * A toolbar element with no sub-elements; it exists only to take up between minimum and maximum
 * width in the bar layout. It passes 0 to the base where the single-grip elements pass 1, so no
 * index is valid, and every per-sub-element override throws if it is reached.
 */
using System;
using Eto.Drawing;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Skinning;

#pragma warning disable CS1591

namespace Grasshopper.UI.Toolbar
{
  public sealed class Spacer : BarElement
  {
    public Spacer(Nomen nomen, int minimum, int maximum) : base(null, nomen, 0)
    {
      SetSizeLimits(minimum, maximum);
    }


    protected override CornerRadii SubElementRadii(int subElementIndex, RectangleF globalBounds)
    {
      throw new IndexOutOfRangeException(nameof(subElementIndex));
    }

    protected override RectangleF SubElementBounds(int subElementIndex, RectangleF globalBounds)
    {
      throw new IndexOutOfRangeException(nameof(subElementIndex));
    }

    protected override Response RespondToMouseDown(Eto.Forms.MouseEventArgs e, int subElementIndex)
    {
      throw new IndexOutOfRangeException(nameof(subElementIndex));
    }

    protected override void DrawSubElement(Context context, int index, SlabF slab, Shade shade)
    {
      throw new IndexOutOfRangeException(nameof(index));
    }
  }
}
