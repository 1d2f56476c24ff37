/*
 * Collects the bounding boxes of document objects and uses them to suggest snapping moves for a
 * rectangle being dragged on the canvas. The factory methods filter the document's objects into a
 * fixed array of boxes. SnapRectangle then runs a series of edge, centre and gap tests over that
 * array, each built on FindAdjacentBoxes, and keeps at most one action per axis. SnapObject adds a
 * wire-straightening test, which works from the connected parameters' inlets and outlets rather
 * than from the boxes, and merges its result into the vertical action.
 */
using GrasshopperIO;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using OpenColor = Grasshopper2.Eto.Drawing.OpenColor;
using Grasshopper2.Parameters;
using Grasshopper2.SpecialObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI.Canvas
{
  public sealed class SnappingConstraints
  {
    /// <summary>
    /// Box array fixed at construction; the indices FindAdjacentBoxes returns refer to positions in
    /// this array.
    /// </summary>
    private readonly RectangleF[] _boxes;

    /// <summary>
    /// Every id in filterIds is excluded along with any group that contains it, while both selected
    /// and unselected objects are kept; duplicate ids collapse in the set.
    /// </summary>
    public static SnappingConstraints CreateFromDocument(Document document, params Guid[] filterIds)
    {
      var filter = new HashSet<Guid>();
      filter.UnionWith(filterIds);

      return CreateFromDocument(document, true, true, filter);
    }

    /// <summary>
    /// Objects are visited in the document's forward order, so box indices follow that order. A
    /// null filter is treated as empty.
    /// </summary>
    public static SnappingConstraints CreateFromDocument(Document document, bool includeSelected, bool includeUnselected, HashSet<Guid> filter = null)
    {
      filter = filter ?? new HashSet<Guid>();
      var boxes = new List<RectangleF>();
      foreach (var obj in document.Objects.Forwards)
      {
        if (!IncludeObject(obj, includeSelected, includeUnselected, filter))
          continue;

        boxes.Add(obj.Attributes.AggregateBounds);
      }

      return new SnappingConstraints(boxes.ToArray());
    }

    /// <summary>
    /// Rejects an object if its selection state is switched off by the flags, if it is not
    /// Snappable, if its id is in the filter, if it is a group holding a filtered id at any depth,
    /// or if it is a pin with a non-empty PinningTarget.
    /// </summary>
    private static bool IncludeObject(IDocumentObject obj, bool includeSelected, bool includeUnselected, HashSet<Guid> filter)
    {
      if (obj.Selected && !includeSelected)
        return false;

      if (!obj.Selected && !includeUnselected)
        return false;

      if (!obj.Attributes.Snappable)
        return false;

      if (filter.Contains(obj.InstanceId))
        return false;

      // Every filtered id is tested against the group, so the cost grows with the filter size for
      // each group in the document.
      if (obj is GroupObject group)
      {
        foreach (var childId in filter)
        {
          if (group.IsContentRecursive(childId))
            return false;
        }
      }

      if (obj is IPin pin && pin.PinningTarget != Guid.Empty)
        return false;

      return true;
    }

    /// <summary>
    /// A null array becomes an empty one, so Count is 0 and every snap query finds no candidates.
    /// </summary>
    public SnappingConstraints(RectangleF[] boxes)
    {
      _boxes = boxes ?? new RectangleF[0];
      Count = _boxes.Length;
    }

    public int Count { get; }

    /// <summary>
    /// Each box gets a 3-pixel Cyan2 stroke with a 1-pixel Cyan8 stroke drawn over it. The using
    /// blocks dispose both pens after the loop.
    /// </summary>
    public void DrawSnappingBoxes(Graphics graphics)
    {
      using (var cyan = new Pen(OpenColor.Cyan2, 3.0f))
      using (var white = new Pen(OpenColor.Cyan8, 1.0f))
      {
        foreach (var box in _boxes)
        {
          graphics.DrawRectangle(cyan, box);
          graphics.DrawRectangle(white, box);
        }
      }
    }

    /// <summary>
    /// Among the boxes that intersect limit, finds the nearest one on each side according to
    /// measure. For a negative result it keeps the value closest to zero, and for a zero or
    /// positive result it keeps the smallest. An index of -1 means no box qualified on that side.
    /// For example, measures of -40, -5, 0 and 12 give before = the box at -5 and after = the box
    /// at 0.
    /// </summary>
    private void FindAdjacentBoxes(RectangleF limit, Func<RectangleF, float> measure, out int indexBefore, out int indexAfter)
    {
      indexBefore = -1;
      indexAfter = -1;

      float distBefore = float.NegativeInfinity;
      float distAfter = float.PositiveInfinity;

      for (int i = 0; i < _boxes.Length; i++)
      {
        if (!limit.Intersects(_boxes[i]))
          continue;

        float dist = measure(_boxes[i]);
        // Returning NaN from measure is how callers reject a box; infinite values are discarded as
        // well.
        if (float.IsNaN(dist))
          continue;

        if (float.IsInfinity(dist))
          continue;

        // Zero counts as "after", so a box exactly level with the target can only fill the after
        // slot.
        if (dist < 0.0f && dist > distBefore)
        {
          distBefore = dist;
          indexBefore = i;
        }
        else if (dist >= 0.0f && dist < distAfter)
        {
          distAfter = dist;
          indexAfter = i;
        }
      }
    }

    /// <summary>
    /// The wire test gets the same unsnapped bounds, so it sees no vertical shift. Its action
    /// competes only with the vertical result and can replace it.
    /// </summary>
    public void SnapObject(IDocumentObject target, SnappingSettings settings, RectangleF visibleLimit, out SnappingAction snapX, out SnappingAction snapY)
    {
      var bounds = target.Attributes.AggregateBounds;
      SnapRectangle(bounds, settings, visibleLimit, out snapX, out snapY);

      var wireAction = SnapWires(target, bounds, settings);
      snapY = SnappingAction.SmallerMagnitude(snapY, wireAction);
    }

    /// <summary>
    /// Tests run in a fixed order: left, right, top, bottom, middles, vertical gaps, horizontal
    /// gaps. Each enabled test can replace the current action on its axis if it moves the target
    /// less. Either output stays null if no test produces an action.
    /// </summary>
    public void SnapRectangle(RectangleF target, SnappingSettings settings, RectangleF visibleLimit, out SnappingAction snapX, out SnappingAction snapY)
    {
      snapX = null;
      snapY = null;

      float xMotion = float.PositiveInfinity;
      float yMotion = float.PositiveInfinity;
      // A candidate wins only if its absolute motion beats the current best by more than 0.01.
      // Ties therefore go to the earlier test. For example, with a left snap of -3 in place, a
      // right snap of 2.995 is rejected because 2.995 is not below 2.99.
      bool IsSmallerXMotion(float x)
      {
        float dist = Math.Abs(x);
        if (dist < xMotion - 0.01)
        {
          xMotion = dist;
          return true;
        }

        return false;
      }
      bool IsSmallerYMotion(float y)
      {
        float dist = Math.Abs(y);
        if (dist < yMotion - 0.01)
        {
          yMotion = dist;
          return true;
        }

        return false;
      }

      // These flags are cleared when a right-edge or top-edge snap is accepted. They stay cleared
      // even if a later test replaces that snap.
      bool addLessBelow = true;
      bool addMoreAbove = true;

      // Once an axis has an action of 0.5 or less, the remaining tests on that axis are skipped.
      if (settings.AlignLeftEdges && xMotion > 0.5f)
      {
        var left = SnapLeftEdges(visibleLimit, target, settings.EdgeRadius);
        if (left != null && IsSmallerXMotion(left.Magnitude))
          snapX = left;
      }

      if (settings.AlignRightEdges && xMotion > 0.5f)
      {
        var right = SnapRightEdges(visibleLimit, target, settings.EdgeRadius);
        if (right != null && IsSmallerXMotion(right.Magnitude))
        {
          snapX = right;
          // Once a right-edge alignment is accepted, the vertical gap test builds its action with
          // the OnLeft variant instead of OnRight.
          addMoreAbove = false;
        }
      }

      if (settings.AlignTopEdges && yMotion > 0.5f)
      {
        var top = SnapTopEdges(visibleLimit, target, settings.EdgeRadius);
        if (top != null && IsSmallerYMotion(top.Magnitude))
        {
          snapY = top;
          // Once a top-edge alignment is accepted, the horizontal gap test builds its action with
          // the Below variant instead of Above.
          addLessBelow = false;
        }
      }

      if (settings.AlignBottomEdges && yMotion > 0.5f)
      {
        var bottom = SnapBottomEdges(visibleLimit, target, settings.EdgeRadius);
        if (bottom != null && IsSmallerYMotion(bottom.Magnitude))
          snapY = bottom;
      }

      if (settings.AlignMiddles && xMotion > 0.5f)
      {
        var middle = SnapMiddles(visibleLimit, target, settings.EdgeRadius);
        if (middle != null && IsSmallerXMotion(middle.Magnitude))
          snapX = middle;
      }

      if (settings.SpaceVerticalGaps && yMotion > 0.5f)
      {
        var gap = SnapVerticalGaps(visibleLimit, target, settings.EdgeRadius, settings.VerticalGapSize, addMoreAbove);
        if (gap != null && IsSmallerYMotion(gap.Magnitude))
          snapY = gap;
      }

      if (settings.SpaceHorizontalGaps && xMotion > 0.5f)
      {
        var gap = SnapHorizontalGaps(visibleLimit, target, settings.EdgeRadius, settings.HorizontalGapSize, addLessBelow);
        if (gap != null && IsSmallerXMotion(gap.Magnitude))
          snapX = gap;
      }
    }

    /// <summary>
    /// Keeps only boxes whose Left lies within radius of the target's Left. It ranks them by
    /// vertical centre offset and takes the nearest box above and the nearest below. For example,
    /// with target.Left 100, radius 10 and a box at Left 94, the box qualifies and its action
    /// offset is 94 - 100 = -6.
    /// </summary>
    internal SnappingAction SnapLeftEdges(RectangleF limit, RectangleF target, float radius)
    {
      FindAdjacentBoxes(limit, (source) =>
      {
        if (source.Left < target.Left - radius)
          return float.NaN;
        if (source.Left > target.Left + radius)
          return float.NaN;

        return source.MiddleY - target.MiddleY;
      }, out int before, out int after);

      // Both neighbours produce an action, and SmallerMagnitude picks between them.
      SnappingAction actionBefore = null, actionAfter = null;
      if (before >= 0)
      {
        actionBefore = SnappingAction.CreateLeftAlignAction(_boxes[before], target, _boxes[before].Left - target.Left);
      }
      if (after >= 0)
      {
        actionAfter = SnappingAction.CreateLeftAlignAction(_boxes[after], target, _boxes[after].Left - target.Left);
      }
      return SnappingAction.SmallerMagnitude(actionBefore, actionAfter);
    }

    /// <summary>
    /// Same scheme as the left-edge test, applied to Right edges.
    /// </summary>
    internal SnappingAction SnapRightEdges(RectangleF limit, RectangleF target, float radius)
    {
      FindAdjacentBoxes(limit, (source) =>
      {
        if (source.Right < target.Right - radius)
          return float.NaN;
        if (source.Right > target.Right + radius)
          return float.NaN;

        return source.MiddleY - target.MiddleY;
      }, out int before, out int after);

      SnappingAction actionBefore = null, actionAfter = null;
      if (before >= 0)
      {
        actionBefore = SnappingAction.CreateRightAlignAction(_boxes[before], target, _boxes[before].Right - target.Right);
      }
      if (after >= 0)
      {
        actionAfter = SnappingAction.CreateRightAlignAction(_boxes[after], target, _boxes[after].Right - target.Right);
      }
      return SnappingAction.SmallerMagnitude(actionBefore, actionAfter);
    }

    /// <summary>
    /// Compares Top edges and ranks candidates by horizontal centre offset, so it picks the nearest
    /// box to each side in X.
    /// </summary>
    internal SnappingAction SnapTopEdges(RectangleF limit, RectangleF target, float radius)
    {
      FindAdjacentBoxes(limit, (source) =>
      {
        if (source.Top < target.Top - radius)
          return float.NaN;
        if (source.Top > target.Top + radius)
          return float.NaN;

        return source.MiddleX - target.MiddleX;
      }, out int before, out int after);

      SnappingAction actionBefore = null, actionAfter = null;
      if (before >= 0)
      {
        actionBefore = SnappingAction.CreateTopAlignAction(_boxes[before], target, _boxes[before].Top - target.Top);
      }
      if (after >= 0)
      {
        actionAfter = SnappingAction.CreateTopAlignAction(_boxes[after], target, _boxes[after].Top - target.Top);
      }
      return SnappingAction.SmallerMagnitude(actionBefore, actionAfter);
    }

    /// <summary>
    /// Same scheme as the top-edge test, applied to Bottom edges.
    /// </summary>
    internal SnappingAction SnapBottomEdges(RectangleF limit, RectangleF target, float radius)
    {
      FindAdjacentBoxes(limit, (source) =>
      {
        if (source.Bottom < target.Bottom - radius)
          return float.NaN;
        if (source.Bottom > target.Bottom + radius)
          return float.NaN;

        return source.MiddleX - target.MiddleX;
      }, out int before, out int after);

      SnappingAction actionBefore = null, actionAfter = null;
      if (before >= 0)
      {
        actionBefore = SnappingAction.CreateBottomAlignAction(_boxes[before], target, _boxes[before].Bottom - target.Bottom);
      }
      if (after >= 0)
      {
        actionAfter = SnappingAction.CreateBottomAlignAction(_boxes[after], target, _boxes[after].Bottom - target.Bottom);
      }
      return SnappingAction.SmallerMagnitude(actionBefore, actionAfter);
    }

    /// <summary>
    /// Matches horizontal centres within radius and ranks by vertical centre offset, as the
    /// left-edge test does.
    /// </summary>
    internal SnappingAction SnapMiddles(RectangleF limit, RectangleF target, float radius)
    {
      FindAdjacentBoxes(limit, (source) =>
      {
        if (source.MiddleX < target.MiddleX - radius)
          return float.NaN;
        if (source.MiddleX > target.MiddleX + radius)
          return float.NaN;

        return source.MiddleY - target.MiddleY;
      }, out int before, out int after);

      SnappingAction actionBefore = null, actionAfter = null;
      if (before >= 0)
      {
        actionBefore = SnappingAction.CreateCentreAlignAction(_boxes[before], target, _boxes[before].MiddleX - target.MiddleX);
      }
      if (after >= 0)
      {
        actionAfter = SnappingAction.CreateCentreAlignAction(_boxes[after], target, _boxes[after].MiddleX - target.MiddleX);
      }
      return SnappingAction.SmallerMagnitude(actionBefore, actionAfter);
    }

    /// <summary>
    /// Only boxes that overlap the target horizontally count. A box wholly at lower Y gives a
    /// negative distance, and one wholly at higher Y gives a positive one. Boxes overlapping or
    /// exactly touching the target vertically give NaN and are ignored.
    /// </summary>
    internal SnappingAction SnapVerticalGaps(RectangleF limit, RectangleF target, float radius, int size, bool onRight)
    {
      FindAdjacentBoxes(limit, (source) =>
      {
        if (source.Right < target.Left)
          return float.NaN;
        if (source.Left > target.Right)
          return float.NaN;

        if (source.Bottom < target.Top)
          return source.Bottom - target.Top;
        if (source.Top > target.Bottom)
          return source.Top - target.Bottom;

        return float.NaN;
      }, out int before, out int after);

      SnappingAction actionBefore = null, actionAfter = null;
      if (before >= 0)
      {
        var box = _boxes[before];
        // gapDelta is the vertical move that makes the space between box and target equal size.
        // For example, with box.Bottom 100, size 20 and target.Top 125, it is -5, which is
        // accepted when radius is 5 or more.
        var gapDelta = box.Bottom + size - target.Top;
        if (Math.Abs(gapDelta) <= radius)
        {
          if (onRight)
            actionBefore = SnappingAction.CreateVerticalGapActionOnRight(box, target, size, gapDelta);
          else
            actionBefore = SnappingAction.CreateVerticalGapActionOnLeft(box, target, size, gapDelta);
        }
      }
      if (after >= 0)
      {
        var box = _boxes[after];
        // Mirror case: for the box past the target, with box.Top 300, size 20 and target.Bottom
        // 275, the result is 300 - 20 - 275 = 5.
        var gapDelta = box.Top - size - target.Bottom;
        if (Math.Abs(gapDelta) <= radius)
        {
          if (onRight)
            actionAfter = SnappingAction.CreateVerticalGapActionOnRight(box, target, size, gapDelta);
          else
            actionAfter = SnappingAction.CreateVerticalGapActionOnLeft(box, target, size, gapDelta);
        }
      }

      return SnappingAction.SmallerMagnitude(actionBefore, actionAfter);
    }

    /// <summary>
    /// Horizontal counterpart of the vertical gap test. It needs vertical overlap and measures
    /// along X from target.Left and target.Right.
    /// </summary>
    internal SnappingAction SnapHorizontalGaps(RectangleF limit, RectangleF target, float radius, int size, bool onTop)
    {
      FindAdjacentBoxes(limit, (source) =>
      {
        if (source.Bottom < target.Top)
          return float.NaN;
        if (source.Top > target.Bottom)
          return float.NaN;
        if (source.Right < target.Left)
          return source.Right - target.Left;
        if (source.Left > target.Right)
          return source.Left - target.Right;

        return float.NaN;
      }, out int before, out int after);

      SnappingAction actionBefore = null, actionAfter = null;
      if (before >= 0)
      {
        var box = _boxes[before];
        var gapDelta = box.Right + size - target.Left;
        if (Math.Abs(gapDelta) <= radius)
        {
          if (onTop)
            actionBefore = SnappingAction.CreateHorizontalGapActionAbove(box, target, size, gapDelta);
          else
            actionBefore = SnappingAction.CreateHorizontalGapActionBelow(box, target, size, gapDelta);
        }
      }
      if (after >= 0)
      {
        var box = _boxes[after];
        // For example, with box.Left 300, size 20 and target.Right 270, gapDelta is 10, which is
        // applied only if radius is at least 10.
        var gapDelta = box.Left - size - target.Right;
        if (Math.Abs(gapDelta) <= radius)
        {
          if (onTop)
            actionAfter = SnappingAction.CreateHorizontalGapActionAbove(box, target, size, gapDelta);
          else
            actionAfter = SnappingAction.CreateHorizontalGapActionBelow(box, target, size, gapDelta);
        }
      }

      return SnappingAction.SmallerMagnitude(actionBefore, actionAfter);
    }

    public static SnappingAction SnapWires(IDocumentObject target, SnappingSettings settings)
    {
      if (target == null)
        return null;

      return SnapWires(target, target.Attributes.AggregateBounds, settings);
    }

    /// <summary>
    /// Finds the connection whose two ends are closest in Y, and returns a straightening action if
    /// that difference is within WireRadius. Only the vertical gap between ends is considered,
    /// never the horizontal distance.
    /// </summary>
    public static SnappingAction SnapWires(IDocumentObject target, RectangleF boundsOverride, SnappingSettings settings)
    {
      if (target == null)
        return null;

      if (!settings.AlignWires)
        return null;

      var doc = target.Document;
      if (doc == null)
        return null;

      (PointF, PointF) wire = default;
      float dy = float.PositiveInfinity;
      var bounds = target.Attributes.AggregateBounds;
      // The target's own inlets and outlets are shifted by how far the override moves it
      // vertically, while the connected ends stay put. For example, with bounds.Top 100 and
      // boxesOverride.Top 112, every local pin is tested 12 units lower.
      float verticalAdjust = boundsOverride.Top - bounds.Top;

      void HandleParameter(IParameter parameter)
      {
        // dy is shared across all parameters visited, so the search stops early once any
        // connection is within 0.2.
        if (Math.Abs(dy) < 0.2f)
          return; // Already found a very good match, don't bother looking for more

        var attributes = parameter.Attributes as IParameterAttributes;
        if (attributes != null)
        {
          if (parameter.Inputs.Count > 0)
          {
            var thisInlet = attributes.Inlet.Move(0, verticalAdjust);
            foreach (var sourceId in parameter.Inputs.Forwards)
            {
              var source = doc.Objects.FindParameter(sourceId)?.Attributes as IParameterAttributes;
              if (source != null)
              {
                var sourceOutlet = source.Outlet;
                var localDy = Math.Abs(sourceOutlet.Y - thisInlet.Y);
                if (localDy < dy)
                {
                  dy = localDy;
                  // Each stored tuple puts the connected parameter's point first and the target's
                  // own point second.
                  wire = (sourceOutlet, thisInlet);
                }
              }
            }
          }

          if (parameter.Outputs.Count > 0)
          {
            var thisOutlet = attributes.Outlet.Move(0, verticalAdjust);
            foreach (var targetId in parameter.Outputs.Forwards)
            {
              var targetAttr = doc.Objects.FindParameter(targetId)?.Attributes as IParameterAttributes;
              if (targetAttr != null)
              {
                var targetInlet = targetAttr.Inlet;
                var localDy = Math.Abs(targetInlet.Y - thisOutlet.Y);
                if (localDy < dy)
                {
                  dy = localDy;
                  // Same layout as the input case: the downstream inlet first, the local outlet
                  // second.
                  wire = (targetInlet, thisOutlet);
                }
              }
            }
          }
        }
      }

      // Every parameter in EntireFamily is checked, so both the object itself and its related
      // parameters can supply the closest wire.
      foreach (var obj in target.EntireFamily)
      {
        if (obj is IParameter param)
          HandleParameter(param);
      }

      // Pin cushions also offer their pins; each pin is cast to IParameter before it is searched.
      if (target is IPinCushion cushion)
      {
        foreach (var pin in cushion.Pins.AboveAndBelow)
        {
          HandleParameter((IParameter)pin);
        }
      }

      // If no connection was found, dy remains positive infinity and a finite WireRadius yields
      // null.
      if (dy <= settings.WireRadius)
      {
        return SnappingAction.CreateStraightenWireAction(wire.Item1, wire.Item2);
      }

      return null;
    }
  }
}
