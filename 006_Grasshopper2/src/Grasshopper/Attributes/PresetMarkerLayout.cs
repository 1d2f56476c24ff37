using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Attributes
{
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

    // Layout owner
    public PresetPickerObject Owner { get; }

    // Marker stacks
    public PresetMarkerStack Stack0 { get; }
    public PresetMarkerStack Stack1 { get; }

    // Layout is maintained between full invalidations.
    // This makes sure that we know the active scroll bar layout.
    public RectangleF Scroll0Rail { get; private set; }
    public RectangleF Scroll0Grip { get; private set; }
    public RectangleF Scroll1Rail { get; private set; }
    public RectangleF Scroll1Grip { get; private set; }

    /// <summary>
    /// Determine whether this layout is still valid.
    /// A layout should be discarded when:
    /// - The available preset collection has changed,
    /// - the selected collection has changed.
    /// 
    /// A layout should be reinvalidated quickly after loading a file,
    /// so performance of this method is not critical.
    /// </summary>
    /// <returns>True if the layout still matches the data source.</returns>
    public bool StillValid()
    {
      var avl = Owner.AvailablePresets;
      // Cheap count checks first; a count mismatch always forces recreation.
      if (avl.Presets.Length != Stack0.Count)
        return false;

      var sel = Owner.UserNames;
      if (sel.Length != Stack1.Count)
        return false;

      // Can not use sequence equals, because this requires many
      // more layouts to be recreated. When we sort and mutate available presets,
      // it is crucial that a layout is recreated, even if the Count did not change.
      var p0 = Stack0.Presets;
      for (int i = 0; i < p0.Length; i++)
      {
        // Reference comparison means any replaced or re-sorted preset object invalidates the
        // layout even when names match.
        if (!ReferenceEquals(p0[i], avl.Presets[i]))
          return false;
      }

      var p1 = Stack1.Presets;
      for (int i = 0; i < p1.Length; i++)
      {
        // We do not need to worry about mutation on the list of selected presets,
        // since we use names for comparison, not GUIDs.
        if (!string.Equals(p1[i].Name, sel[i]))
          return false;
      }

      // Layout is still identical to data source.
      return true;
    }

    public void Recreate()
    {
      // Stack1 is built from the resolved selection rather than the raw names, so only presets
      // that resolve get markers.
      Owner.SelectedPresets(out _, out var actualSelection);

      Stack0.Clear();
      Stack1.Clear();

      var avl = Owner.AvailablePresets;
      for (int i = 0; i < avl.Presets.Length; i++)
      {
        var preset = avl.Presets[i];
        Stack0.Append(new PresetMarker(preset, i));
      }

      for (int i = 0; i < actualSelection.Length; i++)
      {
        var preset = actualSelection[i];
        Stack1.Append(new PresetMarker(preset, i));
      }
    }

    public void Draw(Eto.Drawing.Context context, RectangleF bounds, Font font, Shade shade)
    {
      // Figure out where the stacks are
      bounds.SplitHorizontal(bounds.MiddleX, out RectangleF stack0slot, out RectangleF stack1slot);
      // Rounding then shrinking by half a pixel keeps one-pixel edges on pixel centres.
      stack0slot = stack0slot.Round().AdjustSides(-0.5f);
      stack1slot = stack1slot.Round().AdjustSides(-0.5f);

      Stack0.Column = stack0slot;
      Stack1.Column = stack1slot;

      // Figure out where the scroll bars are.
      // This will also update the stack columns to respect the bars or lack thereof.
      DrawScrollBars(context, shade);

      Stack0.DrawInert(context, font, shade, Owner.Scroll0);
      
      // Make sure that scroll bar is never overdrawn.
      bounds = stack0slot;
      // Widened by half a pixel so the shadow and divider sit on the column edge next to the
      // scroll bar.
      bounds.Width += 0.5f;
      context.Graphics.DrawInsideShadow(bounds, 20, 0.2f);

      context.Graphics.DrawLine(shade.Edge, bounds.TopRight, bounds.BottomRight);

      Stack1.DrawActive(context, font, shade, Owner.Scroll1);
    }

    /// <summary>
    /// Compute scroll-bar layout, and provide the updated layout information
    /// to draw the scroll bars. This layout must be immediately reflected
    /// in the underlying marker stacks.
    /// </summary>
    private void DrawScrollBars(Eto.Drawing.Context context, Shade shade)
    {
      if (LayoutScrollBar(Stack0.Column, Stack0.Count, Owner.Scroll0, out RectangleF rail, out RectangleF grip))
      {
        Scroll0Rail = rail;
        Scroll0Grip = grip;
        // Column gives up ScrollWidth pixels on the right for the rail.
        Stack0.Column = Stack0.Column.AdjustSides(0, 0, -ScrollWidth, 0);

        using (var pill = grip.AdjustSides(-1).ToRoundedRectangle(2))
          context.Graphics.FillPath(shade.Edge, pill);
      }

      if (LayoutScrollBar(Stack1.Column, Stack1.Count, Owner.Scroll1, out rail, out grip))
      {
        Scroll1Rail = rail;
        Scroll1Grip = grip;
        Stack1.Column = Stack1.Column.AdjustSides(0, 0, -ScrollWidth, 0);

        using (var pill = grip.AdjustSides(-1).ToRoundedRectangle(2))
          context.Graphics.FillPath(shade.Edge, pill);
      }
    }

    private static bool LayoutScrollBar(RectangleF bounds, int markerCount, float scrollFactor,
      out RectangleF rail, out RectangleF grip)
    {
      // Total stack height at 20 pixels per marker; a bar is needed only when it exceeds the
      // column height.
      float nswe = markerCount * 20;
      if (nswe <= bounds.Height)
      {
        // Zero-width rail and zero-height grip when no scrolling is needed; the method returns
        // false.
        rail = RectangleF.FromSides(bounds.Right, bounds.Top, bounds.Right, bounds.Bottom);
        grip = RectangleF.FromSides(bounds.Right, bounds.Top, bounds.Right, bounds.Top);
        return false;
      }

      float height = bounds.Height - 10;
      // Grip size is proportional to the visible share, with a 10 pixel minimum. Height 110 and 20
      // markers: 10 + 100*100/400 = 35.
      float gripHeight = 10 + (height * height / nswe);
      // A scroll factor from 0 to 1 moves the grip from the top to the bottom of the rail.
      float mu = scrollFactor * (bounds.Height - gripHeight);

      rail = RectangleF.FromSides(bounds.Right - 10, bounds.Top, bounds.Right, bounds.Bottom);
      grip = RectangleF.FromSides(rail.Left, rail.Top + mu, rail.Right, rail.Top + mu + gripHeight);
      return true;
    }
  }
}
