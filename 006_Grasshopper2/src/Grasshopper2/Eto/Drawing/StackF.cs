/*
 * Divides a rectangle into side-by-side cells along x. It stores the bounds together with an array
 * of absolute cell-edge x positions, whose first and last entries match the bounds' left and right
 * sides. The factories build the edges by adding widths one after another from an anchor, and the
 * indexer returns the span between two neighbouring edges at the full bounds height. Every
 * operation returns a new StackF instead of changing this one. Grow, Adjust and Append shift the
 * later edges and widen the bounds by the same amount, which keeps the last edge on the right
 * side.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Eto.Drawing
{
  public readonly struct StackF
  {
    private StackF(RectangleF bounds, float[] splits)
    {
      _bounds = bounds;
      // A null split array becomes the two bounds edges, which is one cell covering the whole
      // bounds.
      _split = splits ?? new float[] {bounds.Left, bounds.Right}; // [Left, Right] 
    }


    public static StackF CreateSingular(RectangleF bounds)
    {
      return new StackF(bounds, null);
    }

    /// <summary>
    /// Widths 10 and 20 from x = 5 give edges [5, 15, 35] and a bounds 30 wide. With no widths
    /// there is a single edge, zero width and a Count of 0.
    /// </summary>
    public static StackF CreateFromTopLeft(PointF anchor, float height, params float[] widths)
    {
      float x = anchor.X;
      var split = new float[widths.Length + 1];
      split[0] = x;

      for (int i = 0; i < widths.Length; i++)
      {
        x += widths[i];
        split[i + 1] = x;
      }

      return new StackF(new RectangleF(anchor.X, anchor.Y, x - anchor.X, height), split);
    }

    public static StackF CreateFromTopLeft(PointF anchor, params SizeF[] sizes)
    {
      float height = 0;
      float x = anchor.X;

      var split = new float[sizes.Length + 1];
      split[0] = anchor.X;

      for (int i = 0; i < sizes.Length; i++)
      {
        // The tallest size sets the height, so shorter cells still get the full stack height from
        // the indexer.
        height = Math.Max(height, sizes[i].Height);
        x += sizes[i].Width;
        split[i + 1] = x;
      }

      return new StackF(new RectangleF(anchor.X, anchor.Y, x - anchor.X, height), split);
    }

    public static StackF CreateFromMiddleLeft(PointF anchor,params SizeF[] sizes)
    {
      float height = 0;
      float x = anchor.X;

      var split = new float[sizes.Length + 1];
      split[0] = x;

      for (int i = 0; i < sizes.Length; i++)
      {
        height = Math.Max(height, sizes[i].Height);
        x += sizes[i].Width;
        split[i + 1] = x;
      }

      // The anchor's y becomes the vertical middle: a tallest height of 20 puts the top 10 above
      // the anchor.
      return new StackF(new RectangleF(anchor.X, anchor.Y - 0.5f * height, x - anchor.X, height), split);
    }
    

    public RectangleF Bounds => _bounds;

    /// <summary>
    /// There is one cell fewer than edges. A null array, as in a default StackF, counts as 1.
    /// </summary>
    public int Count => _split?.Length - 1 ?? 1;


    /// <summary>
    /// Transition points span from bounds.Left to bounds.Right, returning the value of the nth transition.
    /// For instance if transition(0) is requested, bounds.Left is returned; if transition(Count) is requested bounds.Right is returned.
    /// If the index exceeds the transition range index>Count the last transition is returned.
    /// </summary>
    public float Transition(int index) => index == 0 ? Bounds.Left : index == Count ? Bounds.Right : _split[Math.Min(index, Count)];

    /// <summary>
    /// An index below zero or at or beyond Count does not throw. It returns a zero-width sliver on
    /// the left or right side.
    /// </summary>
    public RectangleF this[int index]
    {
      get
      {
        if (_split.IsNullOrEmpty()) return Bounds;
        if (index < 0) return new RectangleF(Bounds.Left, Bounds.Top, 0, Bounds.Height);
        if (index >= Count) return new RectangleF(Bounds.Right, Bounds.Top, 0, Bounds.Height);

        // With edges [5, 15, 35], index 1 spans x from 15 to 35.
        float left = _split[index];
        float right = _split[index + 1];
        return  new RectangleF(left, Bounds.Y, right - left, Bounds.Height);
      }
    }

    

    public StackF Move(float dx, float dy)
    {
      if (_split.IsNullOrEmpty())
      {
        return new StackF(Bounds.Move(dx,dy), null);
      }

      // Edges are absolute x positions, so a horizontal move must shift each one along with the
      // bounds. A vertical move leaves them alone.
      var work = _split.Duplicate();
      for (int i = 0; i < work.Length; i++)
      {
        work[i] += dx;
      }

      return new StackF(Bounds.Move(dx, dy), work);
    }

    /// <summary>
    /// Every edge after index moves right by width, so the cell at index grows and the ones after
    /// it shift over.
    /// </summary>
    public StackF Grow(int index, float width)
    {
      var width2rect = Bounds.AdjustSides(0, 0, width, 0);
      if (_split.IsNullOrEmpty())
      {
        if (index == 0) return new StackF(width2rect, null);
        throw new IndexOutOfRangeException(nameof(index));
      }

      var work = _split.Duplicate();
      // With edges [5, 15, 35], Grow(0, 4) gives [5, 19, 39] and cell 0 becomes 14 wide.
      for (int i = index + 1; i < work.Length; i++)
      {
        work[i] += width;
      }

      return new StackF(width2rect, work);
    }

    public StackF Append(float width)
    {
      var width2rect = Bounds.AdjustSides(0, 0, width, 0);
      // A singular row gets its left and right edges and the new right edge as its split array.
      if (Count == 1) return new StackF(width2rect, new[] {Bounds.Left, Bounds.Right, Bounds.Right + width});
      // The new last edge sits width past the current last edge, which adds one cell to the right.
      return new StackF(width2rect, _split.Insert(_split.Length, _split[_split.Length - 1] + width));
    }

    public StackF Adjust(int index, float width)
    {
      if (_split.IsNullOrEmpty())
      {
        if (index == 0) return new StackF(new RectangleF(Bounds.X, Bounds.Y, width, Bounds.Height), null);
        throw new IndexOutOfRangeException(nameof(index));
      }

      // Later edges move by the difference, not by the target width: setting cell 0 of [5, 15, 35]
      // to 4 gives dx = -6 and edges [5, 9, 29].
      var currentWidth = this[index].Width;
      var dx = width - currentWidth;
      if (dx.Equals(0f)) return this;

      var work = _split.Duplicate();
      for (int i = index + 1; i < work.Length; i++)
      {
        work[i] += dx;
      }

      return new StackF(Bounds.AdjustSides(0, 0, dx, 0), work);
    }

    public StackF Ceiling()
    {
      if (_split.IsNullOrEmpty()) return new StackF(Bounds.Ceiling(),null);

      // Each edge rounds up on its own, and adjust sums those increments so the right side can be
      // widened before the bounds are rounded. Edges [0.5, 10.2] become [1, 11] with adjust = 1.3.
      float adjust = 0;
      var work = new float[_split.Length];
      for (int i = 0; i < work.Length; i++)
      {
        work[i] = (float)Math.Ceiling(_split[i]);
        adjust += work[i] - _split[i];
      }
      return new StackF(Bounds.AdjustSides(0,0,adjust,0).Ceiling(), work);
    }

    /// <summary>
    /// These three helpers change only the vertical extent and pass the same edge array on, so the
    /// cells' x positions stay as they are.
    /// </summary>
    public StackF WithHeight(float newHeight)
    {
      var rect = Bounds;
      rect.Height = newHeight;
      return new StackF(rect, _split);
    }

    public StackF WithTop(float newTop)
    {
      var rect = Bounds;
      rect.Y = newTop;
      return new StackF(rect, _split);
    }

    

    public StackF WithVertical(float newTop, float newHeight)
    {
      var rect = Bounds;
      rect.Y = newTop;
      rect.Height = newHeight;
      return new StackF(rect, _split);
    }



    private readonly RectangleF _bounds;

    /// <summary>
    /// Count + 1 absolute x positions of the cell edges. They ascend when built from non-negative
    /// widths.
    /// </summary>
    private readonly float[] _split;
  }
}
