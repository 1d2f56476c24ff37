/*
 * Lays out and draws a group frame on the canvas, and reports where its drag border is. Layout
 * builds the frame from the bounds of the group's content objects, their pins and any nested
 * groups. It caches the frame per layout pass key, moves the pivot to the content centre, and lays
 * out the group's own pins again when the frame changes. Draw fills the frame, the optional name
 * bar and an animated border band. Draw stores the band's inner edge in DraggingBounds, so
 * IsOnDraggingBorder and CursorAt reflect the most recent Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;

using static System.Environment;

using Cursor = Eto.Forms.Cursor;
using Cursors = Eto.Forms.Cursors;
using TextAlignment = Eto.Forms.TextAlignment;

namespace Grasshopper2.SpecialObjects
{
  public class GroupAttributes : Attributes<GroupObject>, ICursorAwareAttributes
  {
    /// <summary>
    /// Key of the layout pass that produced _cacheBounds; a key of zero or less never hits the
    /// cache.
    /// </summary>
    long _cacheKey;

    RectangleF _cacheBounds;
    /// <summary>
    /// Frame seen by the previous Layout, used to skip pin layout when nothing moved;
    /// InvalidateLayout resets it so the next Layout lays out pins.
    /// </summary>
    RectangleF _lastBounds;

    public GroupAttributes(GroupObject owner)
      : base(owner)
    {
    }

    /// <summary>
    /// The frame is the union of the content bounds, grown for the name bar and then padded. Nested
    /// groups are asked with the same key, so within one keyed pass each group computes only once.
    /// Example: content 100 units wide with a name gets 18 more on top, then the 14-unit padding.
    /// </summary>
    RectangleF InferredBounds(long cacheKey)
    {
      if (_cacheKey == cacheKey && _cacheKey > 0)
        return _cacheBounds;

      // Zero-size seed at the current pivot; a group without content keeps this position.
      var unit = new RectangleF(Pivot, new SizeF(0.0f, 0.0f));
      foreach (var obj in Owner.Content)
      {
        var content_bounds = obj.Attributes.Bounds;

        if (obj is IPinCushion rig)
          foreach (var pin in rig.Pins.AboveAndBelow)
            content_bounds.Union(pin.PinAttributes.Bounds);

        if (obj is GroupObject @group)
        {
          content_bounds = ((GroupAttributes)@group.Attributes).InferredBounds(cacheKey);
          // A nested group's own pin rows, 20 units per pin, sit above and below its frame and are
          // counted as part of its extent.
          content_bounds = content_bounds.AdjustSides(0, @group.Pins.AboveCount * 20, 0, 0);
          content_bounds = content_bounds.AdjustSides(0, 0, 0, @group.Pins.BelowCount * 20);
        }

        // The first content bounds replace the empty seed, so the old pivot does not stretch the
        // union.
        if (unit.IsEmpty)
          unit = content_bounds;
        else
          unit = RectangleF.Union(unit, content_bounds);
      }

      // The pivot follows the centre of the content, taken before the name bar and padding are
      // added.
      Pivot = unit.Center;

      if (!String.IsNullOrWhiteSpace(Owner.DisplayName))
        unit = unit.AdjustSides(0, 18, 0, 0);

      // Content with zero width, such as an empty group, gets larger padding than the regular 14.
      if (unit.Width == 0)
        unit = unit.AdjustSides(42, 14);
      else
        unit = unit.AdjustSides(14);

      Bounds = unit;

      _cacheKey = cacheKey;
      _cacheBounds = unit;
      return unit;
    }

    public override bool ShowTooltipAt(PointF point)
    {
      if (!DefaultTooltipContent(point, out var icon, out var name, out var category, out object subject, out bool classic, out bool extended))
        return false;

      // Appends a hint to the category line that grabbing happens at the border.
      category += NewLine + "Select or drag the group by grabbing it by the border.";

      Frame.Show(icon, name, category, TooltipContentDetails(), classic, extended);
      return true;
    }

    protected LazyStrings[] TooltipContentDetails()
    {
      var content_details = new List<LazyStrings>();
      int i = 1;
      foreach (var id in Owner.ContentIds)
      {
        var obj = Owner.Document?.Objects.Find(id);
        if (obj is null)
          continue;

        var name = obj.Nomen.Name;
        if (obj is IParameter && obj.Attributes is Doc.Attributes.FloatingParameterAttributes)
          name += " parameter";

        content_details.Add(new LazyStrings($"{i}.{name}", obj.DisplayName));
        i++;
      }

      // Objects that cannot be found are skipped without using up a number. Lists over 12 keep the
      // first 10, an ellipsis and the last entry. Example: 15 found items show entries 1 to 10,
      // "…" and item 15.
      if (content_details.Count == 0)
        content_details.Add(new LazyStrings("Empty Group", null));
      else if (content_details.Count > 12)
      {
        var last_one = content_details.Last();
        content_details.RemoveRange(10, content_details.Count - 10);
        content_details.Add(new LazyStrings("…", null));
        content_details.Add(last_one);
      }

      return content_details.ToArray();
    }

    public override void InvalidateLayout()
    {
      _lastBounds = RectangleF.Empty;
    }

    protected override bool IntegerPivot => false;

    /// <summary>
    /// Lays out the pins unconditionally after an uncached frame pass.
    /// </summary>
    public override void Layout(Shape shape)
    {
      Layout(shape, 0L);
      PinAttributes.LayoutPins(Owner);
    }
    /// <summary>
    /// cacheKey is passed to InferredBounds, where 0 always recomputes; the canvas layout process
    /// timer brackets the work.
    /// </summary>
    public void Layout(Shape shape, long cacheKey)
    {
      Editor.Instance?.Canvas._layoutProcess.Start();

      // Pins are laid out again only when the frame changed or InvalidateLayout cleared
      // _lastBounds.
      var unit = InferredBounds(cacheKey);
      if (unit != _lastBounds)
        PinAttributes.LayoutPins(Owner);
      _lastBounds = unit;

      Editor.Instance?.Canvas._layoutProcess.Stop();
    }

    /// <summary>
    /// Border visibility from 0 (hidden) to 1 (fully shown).
    /// </summary>
    Animated<float> _uxDragBorder = Animators.Finished(0.0f, Duration.Fast, Motion.EaseOut);
    public RectangleF DraggingBounds { get; private set; }

    /// <summary>
    /// Both branches retarget the border animation; the result is true only when the animation had
    /// settled at a different value, so a visible change has just begun.
    /// </summary>
    public bool HideDraggingBorder()
    {
      if (_uxDragBorder.State == State.Finished && _uxDragBorder.Value1 != 0.0)
      {
        _uxDragBorder += 0.0f;
        return true;
      }
      _uxDragBorder += 0.0f;
      return false;
    }

    public bool ShowDraggingBorder()
    {
      if (_uxDragBorder.State == State.Finished && _uxDragBorder.Value1 != 1.0)
      {
        _uxDragBorder += 1.0f;
        return true;
      }
      _uxDragBorder += 1.0f;
      return false;
    }

    /// <summary>
    /// True only while the border is fully shown and the point lies inside the frame but outside
    /// the inner DraggingBounds set by Draw.
    /// </summary>
    public bool IsOnDraggingBorder(PointF point)
    {
      return _uxDragBorder.Value1 == 1 && (Bounds.Contains(point) && !DraggingBounds.Contains(point));
    }

    Cursor ICursorAwareAttributes.CursorAt(PointF point)
    {
      if (IsOnDraggingBorder(point))
        return Cursors.Move;

      return Cursors.Default;
    }

    public override void Draw(Context context, Skin skin)
    {
      // Shade 3 fills, shade 8 draws the name bar and outline, and shade 4 at half alpha fills the
      // drag border. Selection swaps in the skin's selected shades.
      var primary_color = OpenColor.Create(Owner.GroupColour, 3);
      var alt_color     = OpenColor.Create(Owner.GroupColour, 8);
      var outline_color = OpenColor.Create(Owner.GroupColour, 4).WithA(0.5f);

      if (Owner.Selected)
      {
        primary_color = skin.Shades[ShadeKind.NormalSelected].Apex;
        alt_color     = skin.Shades[ShadeKind.NormalSelected].Edge;
        outline_color = primary_color.Darken(0.2f).WithA(0.5f);
      }

      // Pins are drawn before the frame; each side that has pins gets two of its corner radii
      // zeroed.
      var pin_count = PinAttributes.DrawPinsAbove(context, skin, Owner);
      var pin_bcount = PinAttributes.DrawPinsBelow(context, skin, Owner);

      var corners = skin.Shape.Corners;
      if (pin_count > 0)
        corners = corners.WithRadii(new float?(0.0f), new float?(), new float?(0.0f), new float?());
      if (pin_bcount > 0)
        corners = corners.WithRadii(new float?(), new float?(0.0f), new float?(), new float?(0.0f));

      // Without an animated border the inner edge equals the frame, so IsOnDraggingBorder finds no
      // border area.
      DraggingBounds = Bounds;

      using var path = Bounds.ToRoundedRectangle(corners);

      context.Graphics.FillPath(primary_color.WithA(0.7f), path);

      var border_value = context.Animate(_uxDragBorder);
      if (border_value > 0.0)
      {
        using var test_path = new GraphicsPath();
        // The band width scales with the animation: at 0.5 it is 6 units on each side, and 24 at
        // the top when an 18-unit name bar is present.
        float end = (float)(border_value * 12.0);
        float endt = end;
        if (!String.IsNullOrWhiteSpace(Owner.DisplayName))
          endt += 18.0f;

        DraggingBounds = Bounds.AdjustSides(-end, -endt, -end, -end);
        test_path.AddRectangle(DraggingBounds);
        // Fills a path made of the inner rectangle and the group outline together.
        test_path.AddPath(path, false);

        context.Graphics.FillPath(outline_color, test_path);
      }

      var name = Owner.DisplayName;
      if (!String.IsNullOrWhiteSpace(name))
      {
        var bounds = Bounds;
        bounds.Height = 18.0f;

        // The name bar is the top 18 units of the frame, with the same two radii zeroed as for
        // pins below.
        using (var pathn = bounds.ToRoundedRectangle(corners.WithRadii(new float?(), new float?(0.0f), new float?(), new float?(0.0f)))) 
          context.Graphics.FillPath(alt_color, pathn);

        bounds.AdjustSides(-3, 0);

        var font = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
        var size = font.MeasureString(name);

        bool visible = true;
        // On a canvas the label is clipped horizontally to the visible frame, and skipped when it
        // lies entirely outside it.
        if (context.Control is UI.Canvas.Canvas canvas) 
        {
          const int pad = 3;
          var vis_bounds = canvas.VisibleFrame.AdjustSides(-pad, 0);
          if (bounds.Right < vis_bounds.Left || bounds.Left > vis_bounds.Right)
            visible = false;
          else
            bounds = RectangleF.FromSides(System.Math.Max(bounds.Left, vis_bounds.Left), bounds.Top, System.Math.Min(bounds.Right, vis_bounds.Right), bounds.Bottom);
        }

        if (visible)
          context.Graphics.DrawTextInFrame(font, primary_color, name, bounds, TextAlignment.Center);
      }

      // The outline is drawn last so it lies over the fills and the name bar.
      context.Graphics.DrawPath(alt_color, path);
    }
  }
}
