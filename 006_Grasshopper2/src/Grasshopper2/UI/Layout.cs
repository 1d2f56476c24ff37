using System;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI;

/// <summary>
/// Box layout utilities for arranging rectangles in horizontal and vertical stacks.
/// </summary>
public static class Layout
{
  #region Bounds

  /// <summary>
  /// Calculates the combined bounding box of multiple rectangles.
  /// </summary>
  public static RectangleF Bounds(params RectangleF[] boxes)
  {
    if (boxes.IsNullOrEmpty())
      throw new ArgumentException("Boxes array must contain at least one box.");

    // A single box is returned as is, skipping the fold below; the result is the same as the loop
    // would give.
    if (boxes.Length == 1)
      return boxes[0];

    // Start from the opposite extremes so the first box always replaces every side. The empty
    // check above keeps these sentinels from ever reaching the result.
    float left = float.MaxValue;
    float right = float.MinValue;
    float top = float.MaxValue;
    float bottom = float.MinValue;

    for (int i = 0; i < boxes.Length; i++)
    {
      RectangleF b = boxes[i];
      left = Math.Min(left, b.Left);
      right = Math.Max(right, b.Right);
      top = Math.Min(top, b.Top);
      bottom = Math.Max(bottom, b.Bottom);
    }

    return RectangleF.FromSides(left, top, right, bottom);
  }

  /// <summary>
  /// Calculates the combined bounding box of multiple rectangles.
  /// </summary>
  public static Rectangle Bounds(params Rectangle[] boxes)
  {
    if (boxes.IsNullOrEmpty())
      throw new ArgumentException("Boxes array must contain at least one box.");

    if (boxes.Length == 1)
      return boxes[0];

    // Same sentinel scheme as the float overload, using the int extremes.
    int left = int.MaxValue;
    int right = int.MinValue;
    int top = int.MaxValue;
    int bottom = int.MinValue;

    for (int i = 0; i < boxes.Length; i++)
    {
      Rectangle b = boxes[i];
      left = Math.Min(left, b.Left);
      right = Math.Max(right, b.Right);
      top = Math.Min(top, b.Top);
      bottom = Math.Max(bottom, b.Bottom);
    }

    return Rectangle.FromSides(left, top, right, bottom);
  }

  #endregion

  #region Stack

  #region Horizontal

  /// <summary>
  /// Stacks multiple rectangles horizontally starting at a pivot point.
  /// </summary>
  public static RectangleF[] StackHorizontal(PointF pivot, LayoutPadding padding, params SizeF[] sizes)
  {
    // The result has one box per size, in input order. An empty sizes array gives an empty result.
    RectangleF[] result = new RectangleF[sizes.Length];
    // Only Before is applied here; After is never added, so the caller must add it to the overall
    // width itself.
    float before = padding.Before;
    float between = padding.Between;
    // The pivot is the left edge at the vertical centre. For example, pivot (10, 50) with Before 4
    // places a 20x8 box at x 14, y 46.
    float x = pivot.X + before;
    float y = pivot.Y;

    for (int i = 0; i < sizes.Length; i++)
    {
      float w = sizes[i].Width;
      float h = sizes[i].Height;
      // Each box is centred on the pivot's Y, so boxes of different heights share a common middle
      // line.
      result[i] = new RectangleF(x, y - 0.5f * h, w, h);

      // Empty boxes in horizontal layouts are rarely needed in practice, and double padding
      // prevents many invisible sockets resulting in a bad layout. However, where they are
      // necessary, they do need to be manually flagged as empty.
      if (!w.Equals(0f))
        x += w + between;
    }

    return result;
  }

  /// <summary>
  /// Stacks multiple rectangles horizontally starting at a pivot point.
  /// </summary>
  public static void StackHorizontal(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1)
  {
    // The out overloads forward to the params version and unpack the array, so any layout rule
    // lives in one place.
    RectangleF[] boxes = StackHorizontal(pivot, padding, size1);
    box1 = boxes[0];
  }

  /// <summary>
  /// Stacks multiple rectangles horizontally starting at a pivot point.
  /// </summary>
  public static void StackHorizontal(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1, SizeF size2, out RectangleF box2)
  {
    RectangleF[] boxes = StackHorizontal(pivot, padding, size1, size2);
    box1 = boxes[0];
    box2 = boxes[1];
  }

  /// <summary>
  /// Stacks multiple rectangles horizontally starting at a pivot point.
  /// </summary>
  public static void StackHorizontal(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1, SizeF size2, out RectangleF box2,
    SizeF size3, out RectangleF box3)
  {
    RectangleF[] boxes = StackHorizontal(pivot, padding, size1, size2, size3);
    box1 = boxes[0];
    box2 = boxes[1];
    box3 = boxes[2];
  }

  /// <summary>
  /// Stacks multiple rectangles horizontally starting at a pivot point.
  /// </summary>
  public static void StackHorizontal(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1, SizeF size2, out RectangleF box2,
    SizeF size3, out RectangleF box3, SizeF size4, out RectangleF box4)
  {
    RectangleF[] boxes = StackHorizontal(pivot, padding, size1, size2, size3, size4);
    box1 = boxes[0];
    box2 = boxes[1];
    box3 = boxes[2];
    box4 = boxes[3];
  }

  /// <summary>
  /// Stacks multiple rectangles horizontally starting at a pivot point.
  /// </summary>
  public static void StackHorizontal(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1, SizeF size2, out RectangleF box2,
    SizeF size3, out RectangleF box3, SizeF size4, out RectangleF box4, SizeF size5, out RectangleF box5)
  {
    RectangleF[] boxes = StackHorizontal(pivot, padding, size1, size2, size3, size4, size5);
    box1 = boxes[0];
    box2 = boxes[1];
    box3 = boxes[2];
    box4 = boxes[3];
    box5 = boxes[4];
  }

  #endregion

  #region Vertical

  /// <summary>
  /// Stacks multiple rectangles vertically starting at a pivot point.
  /// </summary>
  public static RectangleF[] StackVertical(PointF pivot, LayoutPadding padding, params SizeF[] sizes)
  {
    // Mirrors StackHorizontal with the axes swapped. Here the pivot is the top edge at the
    // horizontal centre.
    RectangleF[] result = new RectangleF[sizes.Length];
    float x = pivot.X;
    float y = pivot.Y + padding.Before;

    for (int i = 0; i < sizes.Length; i++)
    {
      float w = sizes[i].Width;
      float h = sizes[i].Height;
      // Boxes are centred on pivot X. For example, pivot (100, 0) with Before 2 places a 40x10 box
      // at x 80, y 2, and the next at y 12 + Between.
      result[i] = new RectangleF(x - 0.5f * w, y, w, h);

      // Extra padding for empty boxes in vertical layouts is useful and relatively invisible
      // in the context of determining overall node dimensions.
      // Also see comment in horizontal layout function above...
      y += h + padding.Between;
    }

    return result;
  }

  /// <summary>
  /// Stacks multiple rectangles vertically starting at a pivot point.
  /// </summary>
  public static void StackVertical(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1)
  {
    RectangleF[] boxes = StackVertical(pivot, padding, size1);
    box1 = boxes[0];
  }

  /// <summary>
  /// Stacks multiple rectangles vertically starting at a pivot point.
  /// </summary>
  public static void StackVertical(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1, SizeF size2, out RectangleF box2)
  {
    RectangleF[] boxes = StackVertical(pivot, padding, size1, size2);
    box1 = boxes[0];
    box2 = boxes[1];
  }

  /// <summary>
  /// Stacks multiple rectangles vertically starting at a pivot point.
  /// </summary>
  public static void StackVertical(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1, SizeF size2, out RectangleF box2,
    SizeF size3, out RectangleF box3)
  {
    RectangleF[] boxes = StackVertical(pivot, padding, size1, size2, size3);
    box1 = boxes[0];
    box2 = boxes[1];
    box3 = boxes[2];
  }

  /// <summary>
  /// Stacks multiple rectangles vertically starting at a pivot point.
  /// </summary>
  public static void StackVertical(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1, SizeF size2, out RectangleF box2,
    SizeF size3, out RectangleF box3, SizeF size4, out RectangleF box4)
  {
    RectangleF[] boxes = StackVertical(pivot, padding, size1, size2, size3, size4);
    box1 = boxes[0];
    box2 = boxes[1];
    box3 = boxes[2];
    box4 = boxes[3];
  }

  /// <summary>
  /// Stacks multiple rectangles vertically starting at a pivot point.
  /// </summary>
  public static void StackVertical(
    PointF pivot, LayoutPadding padding, SizeF size1, out RectangleF box1, SizeF size2, out RectangleF box2,
    SizeF size3, out RectangleF box3, SizeF size4, out RectangleF box4, SizeF size5, out RectangleF box5)
  {
    RectangleF[] boxes = StackVertical(pivot, padding, size1, size2, size3, size4, size5);
    box1 = boxes[0];
    box2 = boxes[1];
    box3 = boxes[2];
    box4 = boxes[3];
    box5 = boxes[4];
  }

  #endregion

  #endregion

  #region Align

  #region Vertical

  /// <summary>
  /// Aligns all boxes to the topmost of the original bounding boxes.
  /// </summary>
  public static void AlignTop(RectangleF[] boxes)
  {
    // An empty array leaves top at float.MaxValue, but the loop in the overload then does nothing,
    // so no box moves.
    float top = float.MaxValue;
    for (int i = 0; i < boxes.Length; i++)
    {
      top = Maths.Min(top, boxes[i].Top);
    }
    AlignTop(boxes, top);
  }

  /// <summary>
  /// Aligns all boxes to a specified top coordinate.
  /// </summary>
  public static void AlignTop(RectangleF[] boxes, float top)
  {
    for (int i = 0; i < boxes.Length; i++)
    {
      // Only the vertical offset changes, so each box keeps its size and X. Boxes already in place
      // are skipped to avoid a needless copy.
      float d = top - boxes[i].Top;
      if (!d.Equals(0f))
        boxes[i] = boxes[i].Move(0f, d);
    }
  }

  /// <summary>
  /// Aligns all boxes to a weighted middle position.
  /// </summary>
  public static void AlignMiddleY(RectangleF[] boxes)
  {
    // Returning early here avoids the division by zero that 1 / Length would otherwise cause.
    if (boxes.Length == 0)
      return;

    // An equal-weight mean of the box centres. For example, middles 10, 20 and 60 align to 30.
    float w = 1f / boxes.Length;
    float middle = 0f;

    for (int i = 0; i < boxes.Length; i++)
    {
      middle += w * boxes[i].MiddleY;
    }
    AlignMiddleY(boxes, middle);
  }

  /// <summary>
  /// Aligns all boxes to a specified middle coordinate.
  /// </summary>
  public static void AlignMiddleY(RectangleF[] boxes, float middle)
  {
    for (int i = 0; i < boxes.Length; i++)
    {
      float d = middle - boxes[i].MiddleY;
      if (!d.Equals(0f))
        boxes[i] = boxes[i].Move(0f, d);
    }
  }

  /// <summary>
  /// Aligns all boxes to the bottommost of the original bounding boxes.
  /// </summary>
  public static void AlignBottom(RectangleF[] boxes)
  {
    // An empty array leaves bottom at float.MinValue, and the loop below then moves nothing.
    float bottom = float.MinValue;
    for (int i = 0; i < boxes.Length; i++)
    {
      bottom = Maths.Max(bottom, boxes[i].Bottom);
    }
    AlignBottom(boxes, bottom);
  }

  /// <summary>
  /// Aligns all boxes to a specified bottom coordinate.
  /// </summary>
  public static void AlignBottom(RectangleF[] boxes, float bottom)
  {
    for (int i = 0; i < boxes.Length; i++)
    {
      float d = bottom - boxes[i].Bottom;
      if (!d.Equals(0f))
        boxes[i] = boxes[i].Move(0f, d);
    }
  }

  #endregion

  #region Horizontal

  /// <summary>
  /// Aligns all boxes to the leftmost of the original bounding boxes.
  /// </summary>
  public static void AlignLeft(RectangleF[] boxes)
  {
    // Same scheme as AlignTop on the X axis. An empty array moves nothing.
    float left = float.MaxValue;
    for (int i = 0; i < boxes.Length; i++)
    {
      left = Maths.Min(left, boxes[i].Left);
    }
    AlignLeft(boxes, left);
  }

  /// <summary>
  /// Aligns all boxes to a specified left coordinate.
  /// </summary>
  public static void AlignLeft(RectangleF[] boxes, float left)
  {
    for (int i = 0; i < boxes.Length; i++)
    {
      float d = left - boxes[i].Left;
      if (!d.Equals(0f))
        boxes[i] = boxes[i].Move(d, 0f);
    }
  }

  /// <summary>
  /// Aligns all boxes to a weighted middle position.
  /// </summary>
  public static void AlignMiddleX(RectangleF[] boxes)
  {
    // Returning early here avoids the division by zero that 1 / Length would otherwise cause.
    if (boxes.Length == 0)
      return;

    // An equal-weight mean of the box centres on X.
    float w = 1f / boxes.Length;
    float middle = 0f;
    for (int i = 0; i < boxes.Length; i++)
    {
      middle += w * boxes[i].MiddleX;
    }
    AlignMiddleX(boxes, middle);
  }

  /// <summary>
  /// Aligns all boxes to a specified middle coordinate.
  /// </summary>
  public static void AlignMiddleX(RectangleF[] boxes, float middle)
  {
    for (int i = 0; i < boxes.Length; i++)
    {
      float d = middle - boxes[i].MiddleX;
      if (!d.Equals(0f))
        boxes[i] = boxes[i].Move(d, 0f);
    }
  }

  /// <summary>
  /// Aligns all boxes to the rightmost of the original bounding boxes.
  /// </summary>
  public static void AlignRight(RectangleF[] boxes)
  {
    // Same scheme as AlignBottom on the X axis.
    float right = float.MinValue;
    for (int i = 0; i < boxes.Length; i++)
    {
      right = Maths.Max(right, boxes[i].Right);
    }
    AlignRight(boxes, right);
  }

  /// <summary>
  /// Aligns all boxes to a specified right coordinate.
  /// </summary>
  public static void AlignRight(RectangleF[] boxes, float right)
  {
    for (int i = 0; i < boxes.Length; i++)
    {
      float d = right - boxes[i].Right;
      if (!d.Equals(0f))
        boxes[i] = boxes[i].Move(d, 0f);
    }
  }

  #endregion

  #endregion
}
