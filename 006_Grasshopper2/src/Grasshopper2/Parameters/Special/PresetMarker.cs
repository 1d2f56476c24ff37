/*
 * Lays out and draws the two scrollable columns of a preset picker: the left column holds every
 * available preset and the right column the owner's selected presets. PresetMarkerLayout builds
 * one PresetMarker per entry into two stacks, lays out scroll bars from the owner's scroll
 * factors, and then asks each stack to draw. Each marker keeps an integer slot index plus animated
 * index and drag values. PresetMarkerGraphics carries the drawing context, column and scroll
 * offset, and maps slot indices to 20-unit-high rows.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Parameters.Special
{
  #region Markers

  internal sealed class PresetMarker
  {
    public PresetMarker(IPreset preset, int index)
    {
      Preset = preset;
      Index = index;
      // Starts with a finished animation at the initial slot, so a new marker draws in place
      // without sliding in.
      IndexUx = Animators.Finished((float)index, Duration.Normal, Motion.EaseInOut);
      DragWeighting = Animators.Finished(0f, Duration.Normal, Motion.EaseOut);
    }

    public IPreset Preset { get; }

    public int Index { get; private set; }
    public Animated<float> IndexUx { get; private set; }

    /// <summary>
    /// With immediate set, the animation is replaced by a finished one at the new slot; otherwise
    /// the new index is added to the existing animated value instead.
    /// </summary>
    public void SetIndex(int index, bool immediate)
    {
      Index = index;
      if (immediate)
        IndexUx = Animators.Finished((float)index, Duration.Normal, Motion.EaseInOut);
      else
        IndexUx += index;
    }

    public PointF DragLocation { get; private set; }
    public Animated<float> DragWeighting { get; private set; }

    public void Drag(PointF location)
    {
      DragLocation = location;
      // Dragging jumps straight to full weight, so the marker follows the pointer without easing
      // in.
      DragWeighting = Animators.Finished(1f);
    }

    public void Release()
    {
      // Release eases the weight from its current value back to zero, and DrawInternal slides the
      // marker back toward its slot over that time.
      DragWeighting = DragWeighting.Chain(0f, Duration.Fast, Motion.SnapIn);
    }

    public bool Matches(PresetMarker other)
    {
      if (other is null) return false;
      // Markers count as the same when their preset names match exactly under ordinal comparison;
      // a null other never matches.
      return string.Equals(Preset.Name, other.Preset.Name, StringComparison.Ordinal);
    }

    public RectangleF Bounds { get; private set; }

    public void DrawInert(PresetMarkerGraphics context, Shade shade)
    {
      var fill0 = shade.Apex.MoveTo(shade.Text, 0.5f);
      var fill1 = Preset.Tint ?? fill0;
      // With no tint, both fills start as the same colour, but fill1 is desaturated, so they can
      // still differ and DrawInternal may draw the side stripe.
      fill1 = fill1.Desaturate(0.3f);

      Bounds = DrawInternal(context, Index, 0f, fill0.Contrast(), fill0, fill1);
    }

    public void DrawActive(PresetMarkerGraphics context, Shade shade)
    {
      var fill0 = shade.Text;
      var fill1 = shade.Apex;
      if (Preset.Tint is { } tint)
      {
        fill0 = tint;
        fill1 = fill0.Contrast();
      }

      var index = context.Context.Animate(IndexUx);
      var dragging = context.Context.Animate(DragWeighting);

      // Bounds is the resting slot for the integer Index, not the animated or dragged rectangle
      // that is drawn.
      Bounds = context.StackSlot(Index);
      // fill0 is passed for both fills, so no side stripe is drawn for active markers.
      DrawInternal(context, index, dragging, fill1, fill0, fill0);
    }

    private RectangleF DrawInternal(PresetMarkerGraphics context, float index, float dragFactor, Color text, Color fill0, Color fill1)
    {
      var marker = context.StackSlot(index);
      // Above 0.99 the marker sits at the drag location. Between 0.01 and 0.99 it is moved that
      // fraction of the way from its slot. For example, a factor of 0.5 with the slot top at y 100
      // and the drag at y 160 moves it 30 down, to y 130.
      if (dragFactor > 0.99f)
      {
        marker = new RectangleF(DragLocation, marker.Size);
      }
      else if (dragFactor > 0.01f)
      {
        var dx = DragLocation.X - marker.X;
        var dy = DragLocation.Y - marker.Y;
        marker = marker.Move(dragFactor * dx, dragFactor * dy);
      }
      else
      {
        // Only perform cull test when not dragging, it's too much work otherwise
        if (marker.Bottom < context.Column.Top) return marker;
        // A marker wholly above or below the column is returned without drawing anything.
        if (marker.Top > context.Column.Bottom) return marker;
      }

      var graphics = context.Context.Graphics;
      var body = marker.AdjustSides(-1);
      using (var path = body.ToRoundedRectangle(2))
        graphics.FillPath(fill0, path);

      // The second fill only appears as a 5-unit strip along the right edge of the body.
      if (fill0 != fill1)
      {
        using var path = RectangleF.FromSides(body.Right - 5, body.Top, body.Right, body.Bottom).ToRoundedRectangle(new CornerRadii(0, 0, 2, 2));
        graphics.FillPath(fill1, path);
      }

      var content = body.AdjustSides(-3, 0); // Space between edge and text
      // The prefix column is used only when PrefixWidth exceeds 1; the name is then pushed a
      // further 4 units right of it.
      if (context.PrefixWidth > 1)
      {
        content.SplitHorizontal(content.X + context.PrefixWidth, out var prefix, out content);
        content = content.AdjustSides(-4, 0, 0, 0);

        // A negative index shows a delete icon instead of a number.
        if (Index < 0)
        {
          var icon = new IconContext(context.Context, prefix.AdjustSides(1), fill0);
          StandardIcons.Delete(null).Draw(icon);
        }
        else
        {
          // Numbers are shown 1-based, so Index 0 reads "1.", drawn at half alpha.
          var prefixText = (Index + 1) + ".";
          graphics.DrawTextInFrame(context.Font, text.WithA(0.5f), prefixText, prefix, global::Eto.Forms.TextAlignment.Right);
        }
      }

      graphics.DrawTextInFrame(context.Font, text, Preset.Name, content, global::Eto.Forms.TextAlignment.Left);

      return marker;
    }
  }

  internal readonly struct PresetMarkerGraphics
  {
    public PresetMarkerGraphics(Context context, RectangleF column, float scroll, int prefix, Font font)
    {
      Font = font;
      Context = context;
      Column = column;
      ScrollOffset = scroll;
      PrefixWidth = prefix;
    }

    public Font Font { get; }
    public Context Context { get; }
    public RectangleF Column { get; }
    public float ScrollOffset { get; }
    public int PrefixWidth { get; }

    /// <summary>
    /// Rows are 20 units high and negative indices clamp to the first row. For example, Column.Y
    /// 50, index 3 and scroll offset -40 give a top of 50 + 60 - 40 = 70.
    /// </summary>
    public RectangleF StackSlot(int index)
    {
      var l = Column.X;
      var t = Column.Y + Math.Max(index, 0) * 20 + ScrollOffset;
      return new RectangleF(l, t, Column.Width, 20f);
    }

    public RectangleF StackSlot(float index)
    {
      var l = Column.X;
      var t = Column.Y + Math.Max(index, 0f) * 20f + ScrollOffset;
      return new RectangleF(l, t, Column.Width, 20f);
    }
  }
  #endregion

  #region Presets setup

  internal sealed class PresetMarkerLayout
  {
    public const int ScrollWidth = 10;

    public PresetMarkerLayout(PresetPickerObject owner)
    {
      Owner = owner;
      Stack0 = new PresetMarkerStack();
      Stack1 = new PresetMarkerStack();
      Recreate();
    }

    public PresetPickerObject Owner { get; }

    /// <summary>
    /// Stack0 holds the available presets and Stack1 the selected ones, matching the left and right
    /// halves in Draw.
    /// </summary>
    public PresetMarkerStack Stack0 { get; }
    public PresetMarkerStack Stack1 { get; }
    public RectangleF Scroll0Rail { get; private set; }
    public RectangleF Scroll0Grip { get; private set; }
    public RectangleF Scroll1Rail { get; private set; }
    public RectangleF Scroll1Grip { get; private set; }

    /// <summary>
    /// Stack0 entries must be the very same preset objects in the same order, while Stack1 entries
    /// only need matching names.
    /// </summary>
    public bool StillValid()
    {
      var presets = Owner.AvailablePresets;
      if (presets.Presets.Length != Stack0.Count) return false;

      var names = Owner.UserNames;
      if (names.Length != Stack1.Count) return false;

      var p = Stack0.Presets;
      for (var i = 0; i < p.Length; i++)
      {
        if (!ReferenceEquals(p[i], presets.Presets[i])) return false;
      }

      p = Stack1.Presets;
      for (var i = 0; i < p.Length; i++)
      {
        if (!string.Equals(p[i].Name, names[i])) return false;
      }

      return true;
    }

    /// <summary>
    /// Existing stacks are cleared and rebuilt, so markers and their animation state are discarded.
    /// </summary>
    public void Recreate()
    {
      Owner.SelectedPresets(out _, out var userNames);
      Stack0.Clear();
      Stack1.Clear();

      var presets = Owner.AvailablePresets;
      for (var i = 0; i < presets.Presets.Length; i++)
      {
        var preset = presets.Presets[i];
        Stack0.Append(new PresetMarker(preset, i));
      }

      for (var i = 0; i < userNames.Length; i++)
      {
        Stack1.Append(new PresetMarker(userNames[i], i));
      }
    }

    public void Draw(Context context, RectangleF bounds, Font font, Shade shade)
    {
      bounds.SplitHorizontal(bounds.MiddleX, out var col0, out var col1);
      col0 = col0.Round().AdjustSides(-0.5f);
      col1 = col1.Round().AdjustSides(-0.5f);
      Stack0.Column = col0;
      Stack1.Column = col1;

      // Scroll bars go first because they narrow each stack's column by the bar width before the
      // markers are drawn into it.
      DrawScrollBars(context, shade);

      Stack0.DrawInert(context, font, shade, Owner.Scroll0);

      var edge = col0;
      // The left column is widened by half a unit so the shadow and separator line sit on its
      // right edge.
      edge.Width += 0.5f;
      context.Graphics.DrawInsideShadow(edge, ShadowEdge.Interior, ShadowSize.Narrow);
      context.Graphics.DrawLine(shade.Edge, edge.TopRight, edge.BottomRight);

      Stack1.DrawActive(context, font, shade, Owner.Scroll1);
    }

    private void DrawScrollBars(Context context, Shade shade)
    {
      if (LayoutScrollBar(Stack0.Column, Stack0.Count, Owner.Scroll0, out var rail, out var grip))
      {
        Scroll0Rail = rail;
        Scroll0Grip = grip;
        // The -10 here is the same as ScrollWidth, and it reserves the rail area on the right.
        Stack0.Column = Stack0.Column.AdjustSides(0, 0, -10, 0);
        using var path = grip.AdjustSides(-1).ToRoundedRectangle(2);
        context.Graphics.FillPath(shade.Edge, path);
      }

      if (LayoutScrollBar(Stack1.Column, Stack1.Count, Owner.Scroll1, out rail, out grip))
      {
        Scroll1Rail = rail;
        Scroll1Grip = grip;
        Stack1.Column = Stack1.Column.AdjustSides(0, 0, -10, 0);
        using var path = grip.AdjustSides(-1).ToRoundedRectangle(2);
        context.Graphics.FillPath(shade.Edge, path);
      }
    }

    private static bool LayoutScrollBar(RectangleF bounds, int markerCount, float scrollFactor, out RectangleF rail, out RectangleF grip)
    {
      // Every marker takes 20 units, so a stack needs a bar only when count × 20 exceeds the
      // column height; otherwise the rail has zero width and the grip is empty.
      var full = markerCount * 20;
      if (full <= bounds.Height)
      {
        rail = RectangleF.FromSides(bounds.Right, bounds.Top, bounds.Right, bounds.Bottom);
        grip = RectangleF.FromSides(bounds.Right, bounds.Top, bounds.Right, bounds.Top);
        return false;
      }

      var barMax = bounds.Height - ScrollWidth;
      // The grip is at least ScrollWidth tall and shrinks as content grows. For a height of 110
      // and 20 markers, full is 400, barMax is 100 and the grip is 10 + 10000/400 = 35 tall. A
      // scroll factor of 0.5 then offsets it by 0.5 × 75 = 37.5.
      var barHeight = ScrollWidth + barMax * barMax / full;
      var barOffset = scrollFactor * (bounds.Height - barHeight);

      rail = RectangleF.FromSides(bounds.Right - ScrollWidth, bounds.Top, bounds.Right, bounds.Bottom);
      grip = RectangleF.FromSides(rail.Left, rail.Top + barOffset, rail.Right, rail.Top + barOffset + barHeight);
      return true;
    }
  }
  #endregion
}
