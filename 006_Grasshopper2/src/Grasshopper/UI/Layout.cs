/*
 * Computes positions for UI boxes. LayoutPadding holds the gaps before, after and between items,
 * and Bounds finds the rectangle enclosing a set of boxes. StackHorizontal and StackVertical lay
 * sizes out in a row or column from a pivot point, and the Align methods shift existing boxes so
 * one edge or centre line coincides. The stack methods return a new array, whereas the Align
 * methods overwrite entries of the array they are given. The fixed-arity stack overloads pack
 * their sizes into an array, call the params version and unpack the boxes into out parameters.
 */
using Eto.Drawing;
using System;
using Grasshopper.Extensions;
using Grasshopper.Special;

namespace Grasshopper.UI
{
    /// <summary>
    /// Immutable set of gaps; each With method returns a copy with one or two values replaced.
    /// </summary>
    public struct LayoutPadding
    {
        /// <summary>
        /// Uses one value for both Before and After.
        /// </summary>
        public LayoutPadding(float beforeAndAfter, float between) : 
            this(beforeAndAfter, beforeAndAfter, between) { }
        public LayoutPadding(float before, float after, float between)
        {
            Before = before;
            After = after;
            Between = between;
        }
        public float Before { get; }
        public float After { get; }
        public float Between { get; }

        public LayoutPadding WithBefore(float before) => new LayoutPadding(before, After, Between);
        public LayoutPadding WithAfter(float after) => new LayoutPadding(Before, after, Between);
        public LayoutPadding WithBeforeAndAfter(float beforeAndAfter) => new LayoutPadding(beforeAndAfter, beforeAndAfter, Between);
        public LayoutPadding WithBetween(float between) => new LayoutPadding(Before, After, between);
    }

    public static class Layout
    {
        /// <summary>
        /// Takes the smallest left and top and the largest right and bottom across all boxes. For
        /// (0,0,10,10) and (5,-2,10,4) the result spans left 0, top -2, right 15, bottom 10.
        /// </summary>
        public static RectangleF Bounds(params RectangleF[] boxes)
        {
            // Arrays for which IsNullOrEmpty is true raise ArgumentException.
            if (boxes.IsNullOrEmpty())
                throw new ArgumentException("Boxes array must contain at least one box.");

            // A single box is returned unchanged, skipping the scan.
            if (boxes.Length == 1)
                return boxes[0];

            // Seeded with the extreme values so the first box always replaces them.
            float left = float.MaxValue;
            float right = float.MinValue;
            float top = float.MaxValue;
            float bottom = float.MinValue;

            for (int i = 0; i < boxes.Length; i++)
            {
                var box = boxes[i];
                left = Math.Min(left, box.Left);
                right = Math.Max(right, box.Right);
                top = Math.Min(top, box.Top);
                bottom = Math.Max(bottom, box.Bottom);
            }

            return RectangleF.FromSides(left, top, right, bottom);
        }
        /// <summary>
        /// Integer counterpart of the RectangleF overload, using the same min/max scan.
        /// </summary>
        public static Rectangle Bounds(params Rectangle[] boxes)
        {
            if (boxes.IsNullOrEmpty())
                throw new ArgumentException("Boxes array must contain at least one box.");

            if (boxes.Length == 1)
                return boxes[0];

            int left = int.MaxValue;
            int right = int.MinValue;
            int top = int.MaxValue;
            int bottom = int.MinValue;

            for (int i = 0; i < boxes.Length; i++)
            {
                var box = boxes[i];
                left = Math.Min(left, box.Left);
                right = Math.Max(right, box.Right);
                top = Math.Min(top, box.Top);
                bottom = Math.Max(bottom, box.Bottom);
            }

            return Rectangle.FromSides(left, top, right, bottom);
        }

        /// <summary>
        /// Places boxes left to right, each vertically centred on pivot.Y, with the first starting
        /// Before to the right of pivot.X.
        /// </summary>
        public static RectangleF[] StackHorizontal(PointF pivot, LayoutPadding padding, params SizeF[] sizes)
        {
            var boxes = new RectangleF[sizes.Length];
            float before = padding.Before;
            float between = padding.Between;
            float x = pivot.X + before;
            float ty = pivot.Y;

            for (int i = 0; i < sizes.Length; i++)
            {
                float w = sizes[i].Width;
                float h = sizes[i].Height;
                boxes[i] = new RectangleF(x, ty - 0.5f * h, w, h);
                // A zero-width box adds neither its width nor a Between gap, so the next box
                // starts at the same x. With pivot (0,0), Before 2, Between 3 and widths 10, 0 and
                // 5, the boxes start at x = 2, 15 and 15.
                if (!(w.Equals(0f)))
                    x += w + between;
            }
            return boxes;
        }
        public static void StackHorizontal(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1)
        {
            // The single size binds to the params array, giving a one-element result.
            var boxes = StackHorizontal(pivot, padding, (size1));
            box1 = boxes[0];
        }
        public static void StackHorizontal(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1,
            SizeF size2, out RectangleF box2)
        {
            var boxes = StackHorizontal(pivot, padding, new[] { size1, size2 });
            box1 = boxes[0];
            box2 = boxes[1];
        }
        public static void StackHorizontal(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1,
            SizeF size2, out RectangleF box2,
            SizeF size3, out RectangleF box3)
        {
            var boxes = StackHorizontal(pivot, padding, new[] { size1, size2, size3 });
            box1 = boxes[0];
            box2 = boxes[1];
            box3 = boxes[2];
        }
        public static void StackHorizontal(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1,
            SizeF size2, out RectangleF box2,
            SizeF size3, out RectangleF box3,
            SizeF size4, out RectangleF box4)
        {
            var boxes = StackHorizontal(pivot, padding, new[] { size1, size2, size3, size4 });
            box1 = boxes[0];
            box2 = boxes[1];
            box3 = boxes[2];
            box4 = boxes[3];
        }
        public static void StackHorizontal(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1,
            SizeF size2, out RectangleF box2,
            SizeF size3, out RectangleF box3,
            SizeF size4, out RectangleF box4,
            SizeF size5, out RectangleF box5)
        {
            var boxes = StackHorizontal(pivot, padding, new[] { size1, size2, size3, size4, size5 });
            box1 = boxes[0];
            box2 = boxes[1];
            box3 = boxes[2];
            box4 = boxes[3];
            box5 = boxes[4];
        }

        /// <summary>
        /// Column counterpart of StackHorizontal: boxes run downward from pivot.Y + Before, each
        /// horizontally centred on pivot.X.
        /// </summary>
        public static RectangleF[] StackVertical(PointF pivot, LayoutPadding padding, params SizeF[] sizes)
        {
            var boxes = new RectangleF[sizes.Length];
            float lx = pivot.X;
            float y = pivot.Y + padding.Before;
            for (int i = 0; i < sizes.Length; i++)
            {
                float w = sizes[i].Width;
                float h = sizes[i].Height;
                boxes[i] = new RectangleF(lx - 0.5f * w, y, w, h);
                // A zero-height box advances neither y nor a Between gap.
                if (!(h.Equals(0f)))
                    y += h + padding.Between;
            }
            return boxes;
        }
        public static void StackVertical(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1)
        {
            var boxes = StackVertical(pivot, padding, (size1));
            box1 = boxes[0];
        }
        public static void StackVertical(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1,
            SizeF size2, out RectangleF box2)
        {
            var boxes = StackVertical(pivot, padding, new[] { size1, size2 });
            box1 = boxes[0];
            box2 = boxes[1];
        }
        public static void StackVertical(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1,
            SizeF size2, out RectangleF box2,
            SizeF size3, out RectangleF box3)
        {
            var boxes = StackVertical(pivot, padding, new[] { size1, size2, size3 });
            box1 = boxes[0];
            box2 = boxes[1];
            box3 = boxes[2];
        }
        public static void StackVertical(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1,
            SizeF size2, out RectangleF box2,
            SizeF size3, out RectangleF box3,
            SizeF size4, out RectangleF box4)
        {
            var boxes = StackVertical(pivot, padding, new[] { size1, size2, size3, size4 });
            box1 = boxes[0];
            box2 = boxes[1];
            box3 = boxes[2];
            box4 = boxes[3];
        }
        public static void StackVertical(PointF pivot, LayoutPadding padding,
            SizeF size1, out RectangleF box1,
            SizeF size2, out RectangleF box2,
            SizeF size3, out RectangleF box3,
            SizeF size4, out RectangleF box4,
            SizeF size5, out RectangleF box5)
        {
            var boxes = StackVertical(pivot, padding, new[] { size1, size2, size3, size4, size5 });
            box1 = boxes[0];
            box2 = boxes[1];
            box3 = boxes[2];
            box4 = boxes[3];
            box5 = boxes[4];
        }

        /// <summary>
        /// Uses the smallest Top as the target; an empty array leaves nothing to move.
        /// </summary>
        public static void AlignTop(RectangleF[] boxes)
        {
            float ty = float.MaxValue;
            for (int i = 0; i < boxes.Length; i++)
                ty = Maths.Min(ty, boxes[i].Top);
            AlignTop(boxes, ty);
        }
        /// <summary>
        /// Boxes already on the target are left alone. The others are replaced in the array,
        /// because RectangleF is a value type and has to be written back.
        /// </summary>
        public static void AlignTop(RectangleF[] boxes, float top)
        {
            for (int i = 0; i < boxes.Length; i++)
            {
                float d = top - boxes[i].Top;
                if (!d.Equals(0f))
                    boxes[i] = boxes[i].Move(0f, d);
            }
        }

        /// <summary>
        /// Aligns on the mean of the vertical middles. Middles 10 and 20 get weight 0.5 each and a
        /// target of 15, so the boxes move by +5 and -5.
        /// </summary>
        public static void AlignMiddleY(RectangleF[] boxes)
        {
            // Returns before 1f / boxes.Length is computed for an empty array.
            if (boxes.Length == 0)
                return; 
            float w = 1f / boxes.Length;
            float y = 0f;
            for (int i = 0; i < boxes.Length; i++)
                y += w * boxes[i].MiddleY;
            AlignMiddleY(boxes, y);
        }
        /// <summary>
        /// Each box moves vertically by the target minus its own MiddleY.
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
        /// Uses the largest Bottom as the target.
        /// </summary>
        public static void AlignBottom(RectangleF[] boxes)
        {
            float b = float.MinValue;
            for (int i = 0; i < boxes.Length; i++)
                b = Maths.Max(b, boxes[i].Bottom);
            AlignBottom(boxes, b);
        }
        /// <summary>
        /// Each box moves vertically by the target minus its own Bottom.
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

        /// <summary>
        /// Uses the smallest Left as the target; boxes move horizontally only.
        /// </summary>
        public static void AlignLeft(RectangleF[] boxes)
        {
            float lx = float.MaxValue;
            for (int i = 0; i < boxes.Length; i++)
                lx = Maths.Min(lx, boxes[i].Left);
            AlignLeft(boxes, lx);
        }
        /// <summary>
        /// Each box moves horizontally by the target minus its own Left.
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
        /// Horizontal counterpart of AlignMiddleY, using the mean of the MiddleX values.
        /// </summary>
        public static void AlignMiddleX(RectangleF[] boxes)
        {
            if (boxes.Length == 0)
                return; 
            float w = 1f / boxes.Length;
            float x = 0f;
            for (int i = 0; i < boxes.Length; i++)
                x += w * boxes[i].MiddleX;
            AlignMiddleX(boxes, x);
        }
        /// <summary>
        /// Each box moves horizontally by the target minus its own MiddleX.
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
        /// Uses the largest Right as the target.
        /// </summary>
        public static void AlignRight(RectangleF[] boxes)
        {
            float rx = float.MinValue;
            for (int i = 0; i < boxes.Length; i++)
                rx = Maths.Max(rx, boxes[i].Right);
            AlignRight(boxes, rx);
        }
        /// <summary>
        /// Each box moves horizontally by the target minus its own Right.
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
    }
}
