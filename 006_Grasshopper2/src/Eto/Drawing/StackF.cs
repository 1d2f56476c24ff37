using System;
using Grasshopper2.Extensions;

namespace Eto.Drawing;

/// <summary>
/// Describes a horizontal stack of rectangles within some region.
/// - The stack provides a series of sequential positions within a bounding rectangle.
/// </summary>
public readonly struct StackF
{
    private readonly float[]? _split;

    private StackF(RectangleF bounds, float[]? splits)
    {
        Bounds = bounds;
        // With no splits the two bounds edges become the only split pair.
        _split = splits ?? new[] { bounds.Left, bounds.Right };
    }

    /// <summary>
    /// Create flat stack with a single element.
    /// </summary>
    public static StackF CreateSingular(RectangleF bounds)
    {
        return new StackF(bounds, null);
    }

    /// <summary>
    /// Create a flat stack starting at the given anchor, with the given height and widths.
    /// </summary>
    public static StackF CreateFromTopLeft(PointF anchor, float height, params float[] widths)
    {
        var Left = anchor.X;
        // N widths give N+1 split positions. An anchor at 10 with widths 5 and 7 gives 10, 15 and
        // 22.
        var Splits = new float[widths.Length + 1];
        Splits[0] = Left;
        for (var i = 0; i < widths.Length; i++)
        {
            Left += widths[i];
            Splits[i + 1] = Left;
        }

        return new StackF
            (
                new RectangleF
                (
                    anchor.X,
                    anchor.Y,
                    Left - anchor.X,
                    height
                ),
                Splits
            );
    }

    /// <summary>
    /// Create a flat stack from the given sizes.
    /// </summary>
    public static StackF CreateFromTopLeft(PointF anchor, params SizeF[] sizes)
    {
        var Height = 0f;
        var X = anchor.X;
        var Splits = new float[sizes.Length + 1];
        Splits[0] = anchor.X;
        for (var i = 0; i < sizes.Length; i++)
        {
            // The stack's height is the tallest member. Shorter members still receive the full
            // height.
            Height = Math.Max(Height, sizes[i].Height);
            X += sizes[i].Width;
            Splits[i + 1] = X;
        }

        return new StackF
            (
                new RectangleF
                    (
                        anchor.X,
                        anchor.Y,
                        X - anchor.X,
                        Height
                    ),
                Splits
            );
    }

    /// <summary>
    /// Create a flat stack from the given sizes.
    /// </summary>
    public static StackF CreateFromMiddleLeft(PointF anchor, params SizeF[] sizes)
    {
        var Height = 0f;
        var X = anchor.X;
        var Splits = new float[sizes.Length + 1];
        Splits[0] = X;
        for (var i = 0; i < sizes.Length; i++)
        {
            Height = Math.Max(Height, sizes[i].Height);
            X += sizes[i].Width;
            Splits[i + 1] = X;
        }

        return new StackF
        (
            new RectangleF
            (
                anchor.X,
                anchor.Y - 0.5f * Height,
                X - anchor.X,
                Height
            ),
            Splits
        );
    }

    /// <summary>
    /// The region confining the stack.
    /// </summary>
    public RectangleF Bounds { get; }

    /// <summary>
    /// Number of members in the stack.
    /// </summary>
    public int Count
    {
        get
        {
            if (_split == null) return 1;
            return _split.Length - 1;
        }
    }

    /// <summary>
    /// Returns the x-value separating elements <paramref name="index"/> and <paramref name="index"/> +1.
    /// </summary>
    public float Transition(int index)
    {
        if (index == 0) return Bounds.Left;
        if (index == Count) return Bounds.Right;
        return _split[index];
    }

    /// <summary>
    /// Fetch the rectangle at position <paramref name="index"/> within the stack. Indices outside of the
    /// index assumes zero width and are positioned at the stack's limits.
    /// </summary>
    public RectangleF this[int index]
    {
        get
        {
            // If there is no splitter -- the stack has only one member -- return the bounds.
            if (_split.IsNullOrEmpty()) return Bounds;

            // Simple case uses output bounds.
            if (index < 0)
            {
                // 0-width match at the left.
                return new RectangleF
                    (
                        Bounds.Left,
                        Bounds.Top,
                        0,
                        Bounds.Height
                    );
            }

            // Indices past the end give a zero-width rectangle at the right edge, and negative
            // indices one at the left, instead of throwing.
            if (index >= Count)
            {
                // 0-width match at the right.
                return new RectangleF
                    (
                        Bounds.Right,
                        Bounds.Top,
                        0,
                        Bounds.Height
                    );
            }

            // Member i spans from split i to split i+1.
            var XL = _split[index];
            var XR = _split[index + 1];
            return new RectangleF
                (
                    XL,
                    Bounds.Y,
                    XR - XL,
                    Bounds.Height
                );
        }
    }

    /// <summary>
    /// Duplicate and move the stack by the given components.
    /// </summary>
    public StackF Move(float dx, float dy)
    {
        if (_split.IsNullOrEmpty())
            return new StackF
                (
                    Bounds.Move(dx, dy),
                    null
                );
        
        // A copy is shifted, so the original stack's array is never mutated.
        var SP = _split.Duplicate();
        for (var i = 0; i < SP.Length; i++)
            SP[i] += dx;

        return new StackF
            (
                Bounds.Move(dx, dy),
                SP
            );
    }

    /// <summary>
    /// Returns a derivative that increments the span of the stack and that of the element at the given
    /// position.
    /// </summary>
    public StackF Grow(int index, float width)
    {
        // Growth always widens the bounds on the right side.
        var BP = Bounds.AdjustSides(0f, 0f, width, 0f);

        // When there is no splitter, the stack has a length of 1, a wider stack is its only outcome.
        if (_split.IsNullOrEmpty())
        {
            if (index == 0) return new StackF
                (
                    BP,
                    null
                );
            // A stack without splits has only index 0. Any other index throws.
            throw new IndexOutOfRangeException(nameof(index));
        }

        var Splits = _split.Duplicate();
        // Splits after the index shift, which widens that member and pushes every later
        // member right.
        for (var i = index + 1; i < Splits.Length; i++)
            Splits[i] += width;

        return new StackF
            (
                BP,
                Splits
            );
    }

    /// <summary>
    /// Returns a derivative that appends a member to the end of the stack.
    /// </summary>
    public StackF Append(float width)
    {
        var BP = Bounds.AdjustSides(0f, 0f, width, 0f);

        // When there is one element in the stack, append at the top.
        if (Count == 1)
        {
            return new StackF
                (
                    BP,
                    new[] { Bounds.Left, Bounds.Right, Bounds.Right + width }
                );
        }
        return new StackF
        (
            BP,
            _split.Insert(_split.Length, _split[_split.Length - 1] + width)
        );
    }

    /// <summary>
    /// Returns a derivative with the indicated element replaced by an item with the given width.
    /// </summary>
    public StackF Adjust(int index, float width)
    {
        if (_split.IsNullOrEmpty())
        {
            if (index == 0) return new StackF
                (
                    new RectangleF
                        (
                            Bounds.X,
                            Bounds.Y,
                            width,
                            Bounds.Height
                        ),
                    null
                );
            throw new IndexOutOfRangeException(nameof(index));
        }

        // Only the difference in width propagates. An unchanged width returns this stack itself.
        var dx = width - this[index].Width;
        if (dx.Equals(0)) return this;
        var Splits = _split.Duplicate();
        for (var i = index + 1; i < Splits.Length; i++)
            Splits[i] += dx;

        return new StackF
            (
                Bounds.AdjustSides(0f, 0f, dx, 0f),
                Splits
            );
    }

    /// <summary>
    /// Returns a derivative whose splits and bounds are rounded up to whole values.
    /// </summary>
    public StackF Ceiling()
    {
        if (_split.IsNullOrEmpty())
            return new StackF
                (
                    Bounds.Ceiling(),
                    null
                );

        var dx = 0f;
        var Splits = new float[_split.Length];
        for (var i = 0; i < Splits.Length; i++)
        {
            // Every split rounds up. dx adds up the rounding so the bounds widen by the same total
            // before being rounded up themselves.
            Splits[i] = (float)Math.Ceiling(_split[i]);
            dx += Splits[i] - _split[i];
        }

        return new StackF
            (
                Bounds
                    .AdjustSides(0f, 0f, dx, 0f)
                    .Ceiling(),
                Splits
            );
    }

    /// <summary>
    /// Returns a derivative whose bounding height is set to the new value.
    /// </summary>
    /// <param name="newHeight">New height.</param>
    public StackF WithHeight(float newHeight)
    {
        // Bounds is a struct copy, so the change touches only the new stack. The split array is
        // shared rather than copied.
        var BR = Bounds;
        BR.Height = newHeight;
        return new StackF
            (
                BR,
                _split
            );
    }

    /// <summary>
    /// Returns a derivative whose bounding top is set to the new value.
    /// </summary>
    /// <param name="newTop">New top.</param>
    public StackF WithTop(float newTop)
    {
        var BR = Bounds;
        BR.Y = newTop;
        return new StackF
            (
                BR,
                _split
            );
    }

    public StackF WithVertical(float newTop, float newHeight)
    {
        var BR = Bounds;
        BR.Y = newTop;
        BR.Height = newHeight;
        return new StackF
            (
                BR,
                _split
            );
    }
}
