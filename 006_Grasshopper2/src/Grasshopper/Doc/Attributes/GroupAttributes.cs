/*
 * Frames a group around its contents and draws it as a translucent rounded box, with an optional
 * name header and pins above and below. InferredBounds unions the content bounds, recursing into
 * nested groups with room for their pins. It sets Pivot and Bounds as side effects and caches the
 * result per positive key. Layout re-lays the pins only when the inferred bounds differ from the
 * last layout. Invalidate clears that record, so the next Layout always re-lays the pins.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Skinning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Doc.Attributes
{
  public class GroupAttributes : Attributes<SpecialObjects.Group>
  {
    /// <summary>
    /// A key of 0 means no cache. Layout(Shape) passes 0, so that path always recomputes.
    /// </summary>
    private long _cacheKey = 0;
    private RectangleF _cacheBounds;
    private RectangleF _lastBounds;

    public GroupAttributes(SpecialObjects.Group owner)
      : base(owner) { }

    private RectangleF InferredBounds(long cacheKey)
    {
      // The cache hits only for the same positive key, so one layout pass with a shared key
      // computes each nested group once.
      if (_cacheKey == cacheKey && _cacheKey > 0L) return _cacheBounds;

      var bounds = new RectangleF(Pivot, new SizeF(0, 0));
      foreach (var d in Owner.Content)
      {
        var db = d.Attributes.Bounds;

        // If the object is a group, we need to calculate its bounds like this including its pins
        if (d is SpecialObjects.Group g)
        {
          db = ((GroupAttributes)g.Attributes).InferredBounds(cacheKey);
          // Nested groups grow by 20 for each pin above and below. For example, 2 pins above and 1
          // below add 40 at the top and 20 at the bottom.
          db = db.AdjustSides(0, g.Pins.AboveCount * 20, 0, 0);
          db = db.AdjustSides(0, 0, 0, g.Pins.BelowCount * 20);
        }

        // The seed rectangle at the pivot has zero size, so the first non-empty content bounds
        // replace it instead of being unioned with the pivot point.
        if (bounds.IsEmpty) { bounds = db; continue; }

        bounds = RectangleF.Union(bounds, db);
      }

      Pivot = bounds.Center;

      // The name tag gets 18 units above the content, the same height as the header drawn later.
      if (!string.IsNullOrWhiteSpace(Owner.DisplayName))
        bounds = bounds.AdjustSides(0, 18f, 0, 0); // name tag


      // A group whose bounds are still zero-width gets a minimum surround of 42 horizontally and
      // 14 vertically. Other groups get a 14-unit margin.
      if (bounds.Width == 0)
        bounds = bounds.AdjustSides(42f, 14f); // if the group is empty, we assert a minimum size surround
      else
        bounds = bounds.AdjustSides(14f);

      Bounds = bounds;

      // cache calculated bounds for subsequent calls with the same key
      _cacheKey = cacheKey;
      _cacheBounds = bounds;
      return bounds;
    }

    protected override object TooltipDetails(PointF point, ObjectSolutionState state)
    {
      // Content ids that cannot be found, or any id when the group has no document, are skipped.
      var contents = new List<LazyStrings>();
      foreach (var guid in Owner.ContentIds)
      {
        var obj = Owner.Document?.Objects.Find(guid);
        if (obj != null)
        {
          contents.Add(new LazyStrings(obj.Nomen.Name, obj.DisplayName));
        }
      }

      return contents.ToArray();
    }

    public override void Invalidate() => _lastBounds = RectangleF.Empty;

    public override void Layout(Shape shape) => Layout(shape, 0L);

    public void Layout(Shape shape, long cacheKey)
    {
      Editor.Instance?.Canvas._layoutProcess.Start();

      var next = InferredBounds(cacheKey);
      // Pin layout is the expensive part, so it runs only when the frame has changed.
      if (next != _lastBounds) PinAttributes.LayoutPins(Owner);
      _lastBounds = next;

      Editor.Instance?.Canvas._layoutProcess.Stop();
    }

    public override void Draw(Context context, Skin skin)
    {
      var fillG = OpenColor.Create(Owner.GroupColour, 3);
      var edgeG = OpenColor.Create(Owner.GroupColour, 8);

      if (Owner.Selected)
      {
        fillG = skin.Shades[ShadeKind.NormalSelected].Apex;
        edgeG = skin.Shades[ShadeKind.NormalSelected].Edge;
      }

      var above = PinAttributes.DrawPinsAbove(context, skin, Owner);
      var below = PinAttributes.DrawPinsBelow(context, skin, Owner);

      var rounded = skin.Shape.Corners;
      // The corners on a side that carries pins lose their rounding, so the box meets the pins
      // flush.
      if (above > 0) rounded = rounded.WithRadii(0, null, 0, null);
      if (below > 0) rounded = rounded.WithRadii(null, 0, null, 0);

      using (var path = Bounds.ToRoundedRectangle(rounded))
      {
        // The fill is 70% opaque so the content behind it stays visible.
        context.Graphics.FillPath(fillG.WithA(0.7f), path);

        var groupName = Owner.DisplayName;
        if (!string.IsNullOrWhiteSpace(groupName))
        {
          var headerRectangle = Bounds;
          headerRectangle.Height = 18;
          using (var headerPath = headerRectangle.ToRoundedRectangle(rounded.WithRadii(null, 0, null, 0)))
            context.Graphics.FillPath(edgeG, headerPath);

          headerRectangle = RectangleExtensionMethods.AdjustSides(headerRectangle, -3, 0);
          var font = skin.Shape.FontWord.WithStyle(FontStyle.Italic).ToEtoFont();
          font.MeasureString(groupName);

          var visible = true;
          // When drawing on a canvas, the header is clipped to the visible frame inset by 3. The
          // centred name then stays in view for a partly scrolled group and is skipped when the
          // header is fully off-screen.
          if (context.Control is Grasshopper.UI.Canvas.Canvas canvas)
          {
            // Do not draw outside the visible region
            var cutoff = RectangleExtensionMethods.AdjustSides(canvas.VisibleFrame, -3, 0);
            if (headerRectangle.Right < cutoff.Left || headerRectangle.Left > cutoff.Right)
              visible = false;
            else
              headerRectangle = RectangleF.FromSides(Math.Max(headerRectangle.Left, cutoff.Left), headerRectangle.Top,
                Math.Min(headerRectangle.Right, cutoff.Right), headerRectangle.Bottom);
          }

          if (visible)
            context.Graphics.DrawTextInFrame(font, fillG, groupName, headerRectangle, Eto.Forms.TextAlignment.Center);
        }

        // The edge is drawn last so it sits over both the fill and the header.
        context.Graphics.DrawPath(edgeG, path);
      }
    }
  }
}
