namespace Grasshopper2.Parameters.Special;

using System;
using global::Eto.Drawing;
using Extensions;

internal sealed class CurveGraphSegment
{
    private readonly double[] _xs;
    private readonly double[] _ys;

    // Cache the mapped points for the current mapping so redraws
    // don't re-run the X/Y projection every time.
    private PointF[] _cachedTrack;
    /// <summary>
    /// Compared by reference, so a mapping that is changed in place instead of replaced leaves a
    /// stale track.
    /// </summary>
    private CurveGraphMapping _cachedMapping;

    public CurveGraphSegment(double[] xs, double[] ys)
    {
        if (xs == null)
            throw new ArgumentNullException(nameof(xs));
        if (ys == null)
            throw new ArgumentNullException(nameof(ys));
        if (xs.Length != ys.Length)
            throw new ArgumentException("X and Y arrays must be the same length.");

        // The arrays are kept, not copied, so the caller must not change them afterwards.
        _xs = xs;
        _ys = ys;

        // Single pass computes the data-space bounding box, skipping samples
        // whose Y value is NaN or Infinity.
        MinX = MinY = double.PositiveInfinity;
        MaxX = MaxY = double.NegativeInfinity;
        for (var i = 0; i < xs.Length; i++)
        {
            var x = xs[i];
            var y = ys[i];

            // A sample with a non-finite Y is left out of both the X and the Y bounds, though it
            // is still drawn.
            if (double.IsNaN(y) || double.IsInfinity(y))
                continue;

            if (x < MinX) MinX = x;
            if (x > MaxX) MaxX = x;
            if (y < MinY) MinY = y;
            if (y > MaxY) MaxY = y;
        }

        // If no sample was usable, collapse the bounds to NaN.
        if (MinX > MaxX)
        {
            MinX = double.NaN;
            MaxX = double.NaN;
        }

        if (MinY > MaxY)
        {
            MinY = double.NaN;
            MaxY = double.NaN;
        }
    }

    public int Count => _xs.Length;

    public double MinX { get; }
    public double MaxX { get; }

    public double MinY { get; }
    public double MaxY { get; }

    /// <summary>
    /// Throws on an empty segment; callers must check Count first.
    /// </summary>
    public double FirstX  => _xs[0];
    public double LastX   => _xs[_xs.Length - 1];

    public double FirstY  => _ys[0];
    public double LastY   => _ys[_ys.Length - 1];

    public bool DiscontinuousAtStart { get; set; }
    public bool DiscontinuousAtEnd   { get; set; }

    public void Draw(Grasshopper2.Eto.Drawing.Context context, Pen edge, CurveGraphMapping mapping)
    {
        if (_xs.Length == 0)
            return;

        // Lazily (re)build the screen-space polyline. Reuse the cached array across redraws
        // when the mapping hasn't changed; only re-project when the mapping is replaced.
        if (_cachedTrack == null || _cachedMapping != mapping)
        {
            _cachedMapping = mapping;

            var track = new PointF[_xs.Length];
            for (var i = 0; i < _xs.Length; i++)
                track[i] = mapping.Map(_xs[i], _ys[i]);

            _cachedTrack = track;
        }

        // One sample cannot make a line, so it is shown as a circle with a radius of twice the pen
        // thickness.
        if (_cachedTrack.Length == 1)
        {
            context.Graphics.DrawCircle(edge, new(_cachedTrack[0], edge.Thickness * 2.0f));
        }
        else
        {
            context.Graphics.DrawLines(edge, _cachedTrack);
        }

        // Filled dots at a segment end mark a break in the plotted data at that end.
        if (DiscontinuousAtStart)
            context.Graphics.FillCircle(edge.Brush, new(_cachedTrack[0], edge.Thickness));

        if (DiscontinuousAtEnd)
            context.Graphics.FillCircle(edge.Brush, new(_cachedTrack[_cachedTrack.Length - 1], edge.Thickness));
    }
}
