using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Attributes
{
  internal sealed class PresetMarker
  {
    public PresetMarker(IPreset preset, int index)
    {
      Preset = preset;
      Index = index;
      // Starts already finished at the initial index, so a new marker appears in place instead of
      // sliding in.
      IndexUx = Animation.Animators.Finished((float)index, Animation.Duration.Normal, Animation.Motion.EaseInOut);
      DragWeighting = Animation.Animators.Finished(0.0f, Animation.Duration.Normal, Animation.Motion.EaseOut);
    }

    public IPreset Preset { get; }

    public int Index { get; private set; }

    public Animation.Animated<float> IndexUx { get; private set; }

    /// <summary>
    /// With immediate false the index animates from its current on-screen position to the new one;
    /// with true it jumps.
    /// </summary>
    public void SetIndex(int index, bool immediate)
    {
      Index = index;
      if (immediate)
        IndexUx = Animation.Animators.Finished((float)index, Animation.Duration.Normal, Animation.Motion.EaseInOut);
      else
        IndexUx += index;
    }

    public PointF DragLocation { get; private set; }

    public Animation.Animated<float> DragWeighting { get; private set; }

    public void Drag(PointF location)
    {
      DragLocation = location;
      // Dragging snaps the weighting straight to 1 so the pill follows the pointer with no lag.
      DragWeighting = Animation.Animators.Finished(1.0f);
    }
    public void Release()
    {
      // On release the weighting eases back to 0, sliding the pill from the drag point into its
      // stack slot.
      DragWeighting = DragWeighting.Chain(0.0f, Animation.Duration.Fast, Animation.Motion.SnapIn);
    }

    /// <summary>
    /// <para>Determines whether this marker is functionally the same as another marker.</para>
    /// <para>Markers can be resurrected as the underlying data source shifts, sorts or mutates.</para>
    /// <para>Matches will say whether or not both markers can always be used interchangeably.</para>
    /// <para>Equality relies on reference equality, which will always fail when the underlying data source is edited.
    /// </para>
    /// </summary>
    /// <param name="other">Other marker to test against.</param>
    /// <returns>True if both markers are functionally equivalent.</returns>
    public bool Matches(PresetMarker other)
    {
      if (other is null)
        return false;
      // Names are compared ordinally and case-sensitively; a null other never matches.
      return string.Equals(Preset.Name, other.Preset.Name, StringComparison.Ordinal);
    }

    public RectangleF Bounds { get; private set; }

    public void DrawInert(PresetMarkerGraphics context, Shade shade)
    {
      Color ghost = shade.Apex;
      Color chr = shade.Text;
      // The neutral colour is halfway between the apex and text shades.
      ghost = ghost.MoveTo(chr, 0.5f, true);

      // If the preset provides a tint, then we use that to paint the pill.
      Color tint = Preset.Tint ?? ghost;
      tint = tint.Desaturate(0.5f, LuminanceMetric.YCbCrGammaAdjusted);

      // Inert markers are drawn without index animation or drag offset, at their integer slot.
      Bounds = DrawInternal(context, Index, 0, ghost.Contrast(0.8f), ghost, tint);
    }

    public void DrawActive(PresetMarkerGraphics context, Shade shade)
    {
      Color chr = shade.Text;
      Color ghost = shade.Apex;

      // If the preset provides a tint, then we use that to paint the pill.
      if (Preset.Tint.HasValue)
      {
        chr = Preset.Tint.Value;
        ghost = chr.Contrast(0.8f);
      }

      float ix = context.Context.Animate(IndexUx);
      float mix = context.Context.Animate(DragWeighting);
      // Bounds record the resting slot, not the animated or dragged position, so hit-testing uses
      // the final layout.
      Bounds = context.StackSlot(Index);

      DrawInternal(context, ix, mix, ghost, chr, chr);
    }


    private RectangleF DrawInternal(PresetMarkerGraphics context, float index, float dragFactor,
      Color text, Color fill0, Color fill1)
    {
      // Compute scroll stack slot for this marker.
      RectangleF slot = context.StackSlot(index);

      // If there is a drag weighting, mix the positions.
      if (dragFactor > 0.99f)
        slot = new RectangleF(DragLocation, slot.Size);
      else if (dragFactor > 0.01f)
      {
        // The drag weight linearly interpolates between slot and pointer: with weight 0.25, a 40
        // pixel gap moves the pill 10 pixels.
        float dx = DragLocation.X - slot.X;
        float dy = DragLocation.Y - slot.Y;
        slot = slot.Move(dragFactor * dx, dragFactor * dy);
      }

      var gfx = context.Context.Graphics;

      var pillRect = slot.AdjustSides(-1.0f);

      using (var pill = pillRect.ToRoundedRectangle(2.0f))
        gfx.FillPath(fill0, pill);

      // Optional right edge cap.
      if (fill0 != fill1)
      {
        // A 5 pixel strip on the right edge, rounded only on its right corners, so it merges with
        // the pill's rounded end.
        using (var cap = RectangleF.FromSides(pillRect.Right - 5, pillRect.Top, pillRect.Right, pillRect.Bottom)
          .ToRoundedRectangle(new CornerRadii(0.0f, 0.0f, 2.0f, 2.0f)))
        {
          gfx.FillPath(fill1, cap);
        }
      }

      // Text rectangle within the pill
      var textRect = pillRect.AdjustSides(-3, 0);
      // The prefix zone is drawn only when a prefix width above 1 is given.
      if (context.PrefixWidth > 1)
      {
        textRect.SplitHorizontal(textRect.X + context.PrefixWidth, out RectangleF icon, out textRect);
        textRect = textRect.AdjustSides(-4, 0, 0, 0);

        // A negative index draws a delete icon in place of the number.
        if (Index < 0)
        {
          var ctx = new IconContext(context.Context, icon.AdjustSides(1.0f), fill0);
          StandardIcons.Delete().Draw(ctx);
        }
        else
        {
          // Draw numeric <x>.prefix
          string numeric = (Index + 1) + ".";
          // Numbers are shown one-based, so index 0 reads "1.".
          gfx.DrawTextInFrame(context.Font, text.WithA(0.5f), numeric, icon, TextAlignment.Right);
        }
      }

      gfx.DrawTextInFrame(context.Font, text, Preset.Name, textRect);

      return slot;
    }
  }

  internal readonly struct PresetMarkerGraphics
  {
    public PresetMarkerGraphics(Eto.Drawing.Context context, RectangleF column, float scroll, int prefix, Font font)
    {
      Font = font;
      Context = context;
      Column = column;
      ScrollOffset = scroll;
      PrefixWidth = prefix;
    }

    public Font Font { get; }

    #region Contextual drawing state
    public Eto.Drawing.Context Context { get; }

    /// <summary>Rectangle deemed the persistent data column.</summary>
    public RectangleF Column { get; }

    /// <summary>Offset to add to all marker positions, representing scrolling.</summary>
    public float ScrollOffset { get; }

    /// <summary>Width of tiny icons / prefix zone for markers. If the column is too small.
    /// the prefix zone should be skipped.</summary> 
    public int PrefixWidth { get; }
    #endregion

    public RectangleF StackSlot(int index)
    {
      float l = Column.X;
      // Each slot is 20 pixels high; negative indices clamp to the top slot. Index 3 with scroll
      // -10 starts 50 pixels below the column top.
      float t = Column.Y + (Math.Max(index, 0) * 20) + ScrollOffset;
      return new RectangleF(l, t, Column.Width, 20);
    }

    public RectangleF StackSlot(float index)
    {
      // Float overload used for animated, fractional indices between slots.
      float l = Column.X;
      float t = Column.Y + (Math.Max(index, 0f) * 20) + ScrollOffset;
      return new RectangleF(l, t, Column.Width, 20);
    }
  }
}
