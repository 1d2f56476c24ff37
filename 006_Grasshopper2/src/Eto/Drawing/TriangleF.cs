/*
 * Models an upright equilateral triangle whose base-edge midpoint is Base, optionally standing on
 * a rectangular slab Thickness pixels deep and with corners rounded by radius Corners. The
 * constructor clips the inputs and precomputes Bounds, and each later member derives its points
 * from Base, Size, Thickness and Corners. VertexAt returns named points for either the sharp or
 * the rounded shape, and FormPath, ApexPath and EdgePath join those points into new GraphicsPath
 * objects on every access. Contains hit-tests against the sharp outline only.
 */
using Grasshopper2.Extensions;

namespace Eto.Drawing;

/// <summary>
/// Immutable triangle structure.
/// </summary>
public readonly struct TriangleF
{
    /// <summary>
    /// All distances are in pixels
    /// </summary>
    /// <param name="base">The midpoint of the lower edge of the triangle.</param>
    /// <param name="size">The width of the triangle.</param>
    /// <param name="thickness">The height of the slab below the triangle.</param>
    /// <param name="corners">The corner radius.</param>
    public TriangleF(PointF @base, float size, float thickness, float corners)
    {
        // Every vertex offset scales with Size, so a zero size would collapse all points onto
        // Base.
        if (size <= 0)
            throw new ArgumentException("size must be strictly positive.");

        Base = @base;
        Size = size;
        // Capping Corners at a quarter of Size keeps each rounding's tangent distance, Corners·√3,
        // at most 0.433·Size, under half an edge, so two roundings on one edge never overlap; for
        // Size 10 and Corners 4 the stored value is 2.5.
        Corners = FloatingPointExtensionMethods.Clip(corners, 0, 0.25f * Size);
        Thickness = FloatingPointExtensionMethods.Clip(thickness, 0, thickness);

        // It's a pain to try and get the corners right, but 
        // the bounds rectangle always applies (the triangle's
        // only 86.6% of its height).
        float left = @base.X - 0.5f * Size;
        float right = @base.X + 0.5f * Size;
        // 0.866·Size is the height of an equilateral triangle with side Size; for Base (10, 20),
        // Size 10 and Thickness 2 the bounds run from x 5 to 15 and from y 11.34 to 22.
        float top = @base.Y - 0.866f * Size;
        float bottom = @base.Y + Thickness;
        Bounds = RectangleF.FromSides(left, top, right, bottom);
    }
    public PointF Base { get; }
    /// <summary>
    /// All distances are in pixels.
    /// </summary>
    public float Size { get; }
    public float Corners { get; }
    public float Thickness { get; }
    public RectangleF Bounds { get; }
    
    public bool Contains(PointF point)
    {
        // This cheap rejection skips the barycentric arithmetic for points outside the box that
        // encloses both the triangle and the slab.
        if (!Bounds.Contains(point, 0f))
            return false;
        
        // not using edge radii for the sake of simplicity

        var vertex1 = VertexAtNoCorners(TriangleVertex.ApexUpperTip);
        var vertex2 = VertexAtNoCorners(TriangleVertex.ApexLowerLeft);
        var vertex3 = VertexAtNoCorners(TriangleVertex.ApexLowerRight);

        // The three vertices are relabelled so that point 2 is the lower-right corner and point 3
        // the lower-left one, which the barycentric formulas below rely on.
        var x1 = vertex1.X;
        var y1 = vertex1.Y;
        var x2 = vertex3.X;
        var y2 = vertex3.Y;
        var x3 = vertex2.X;
        var y3 = vertex2.Y;

        var producta = (y2 - y3) * (point.X - x3) +
                          (x3 - x2) * (point.Y - y3);

        var productb = (y3 - y1) * (point.X - x3) +
                          (x1 - x3) * (point.Y - y3);

        // The denominator is twice the signed area of the triangle and is nonzero for any positive
        // Size.
        var denominator = (y2 - y3) * (x1 - x3) +
                              (x3 - x2) * (y1 - y3);

        // barycentric coordinates
        var alpha = producta / denominator;
        var beta = productb / denominator;
        var gamma = 1f - alpha - beta;
        // A point lies inside or on the triangle when all three weights fall in [0, 1], so points
        // on the edges count as hits.
        if (alpha >= 0 && alpha <= 1 && beta >= 0 && beta <= 1 && gamma >= 0 && gamma <= 1)
            return true;

        // Check the bottom of the triangle
        var bottomRectangle = new RectangleF(vertex3, vertex2.Move(0, Thickness));
        // Points below the base line can still hit the slab, the rectangle between the base
        // corners and the line Thickness pixels lower.
        return bottomRectangle.Contains(point, 0f);
    }
    
    public TriangleF Move(float dx, float dy)
    {
        // The moved copy passes through the constructor again, so Bounds is recomputed; the stored
        // values already lie within the clip ranges.
        return new TriangleF(
            Base.Move(dx, dy), Size, Thickness, Corners);
    }
    
    public TriangleF MoveTo(PointF newBase)
    {
        return Move(newBase.X - Base.X, newBase.Y - Base.Y);
    }
    public PointF VertexAt(TriangleVertex vertex)
    {
        // The comparison is exact, so any nonzero Corners, however small, selects the rounded
        // geometry.
        if (Corners.Equals(0))
            return VertexAtNoCorners(vertex);
        return VertexAtWithCorners(vertex);
    }

    private PointF VertexAtNoCorners(TriangleVertex vertex)
    {
        switch (vertex)
        {
            case TriangleVertex.Centroid:
                return new PointF(Base.X, Base.Y - 0.33333f * Size);
            // Without rounding, the clockwise and anticlockwise variants and the slab's upper
            // corners all fall on the plain base vertex.
            case TriangleVertex.ApexLowerLeft:
            case TriangleVertex.ApexLowerLeftClockwise:
            case TriangleVertex.ApexLowerLeftAnticlockwise:
            case TriangleVertex.SlabUpperLeft:
                return new PointF(Base.X - 0.5f * Size, Base.Y);
            case TriangleVertex.ApexLowerRight:
            case TriangleVertex.ApexLowerRightClockwise:
            case TriangleVertex.ApexLowerRightAnticlockwise:
            case TriangleVertex.SlabUpperRight:
                return new PointF(Base.X + 0.5f * Size, Base.Y);
            case TriangleVertex.ApexUpperTip:
            case TriangleVertex.ApexUpperTipClockwise:
            case TriangleVertex.ApexUpperTipAnticlockwise:
                return new PointF(Base.X, Base.Y - 0.86603f * Size);
            case TriangleVertex.SlabLowerLeft:
            case TriangleVertex.BottomEdgeLeft:
                return new PointF(Base.X - 0.5f * Size, Base.Y + Thickness);
            case TriangleVertex.SlabLowerRight:
            case TriangleVertex.BottomEdgeRight:
                return new PointF(Base.X + 0.5f * Size, Base.Y + Thickness);
            default:
                throw new ArgumentOutOfRangeException(nameof(vertex), vertex, null);
        }
    }
    private PointF VertexAtWithCorners(TriangleVertex vertex)
    {
        var apexLowerLeft = new PointF(Base.X - 0.5f * Size, Base.Y);
        var apexLowerRight = new PointF(Base.X + 0.5f * Size, Base.Y);
        var apexUpper = new PointF(Base.X, Base.Y - 0.86603f * Size);
        // Dividing by 0.28868·Size, the radius of the inscribed circle, makes edgeRatio·0.5·Size
        // equal Corners·√3, the distance from a 60° corner to where a circle of radius Corners
        // touches both edges; for Size 10 and Corners 1, edgeRatio is about 0.346 and the offset
        // about 1.73.
        var edgeRatio = Corners / Size / 0.28868f; //Kludge for SQRT(3)/6

        switch (vertex)
        {
            case TriangleVertex.Centroid:
                return new PointF(Base.X, Base.Y - 0.33333f * Size);
            case TriangleVertex.ApexLowerLeft:
                return apexLowerLeft;
            case TriangleVertex.ApexLowerLeftClockwise:
                // This moves the same tangent distance up the left edge, whose direction is (0.5,
                // −0.866).
                return apexLowerLeft.Move(edgeRatio * 0.25f * Size, -edgeRatio * 0.43301f * Size);
            case TriangleVertex.ApexLowerLeftAnticlockwise:
                return apexLowerLeft.Move(edgeRatio * 0.5f * Size, 0);
            case TriangleVertex.ApexLowerRight:
                return apexLowerRight;
            case TriangleVertex.ApexLowerRightClockwise:
                return apexLowerRight.Move(-edgeRatio * 0.5f * Size, 0);
            case TriangleVertex.ApexLowerRightAnticlockwise:
                return apexLowerRight.Move(-edgeRatio * 0.25f * Size, -edgeRatio * 0.43301f * Size);
            case TriangleVertex.ApexUpperTip:
                return apexUpper;
            case TriangleVertex.ApexUpperTipClockwise:
                return apexUpper.Move(edgeRatio * 0.25f * Size, edgeRatio * 0.43301f * Size);
            case TriangleVertex.ApexUpperTipAnticlockwise:
                return apexUpper.Move(-edgeRatio * 0.25f * Size, edgeRatio * 0.43301f * Size);
            case TriangleVertex.SlabUpperLeft:
                // The offset works out to (0.732·Corners, −Corners), the leftmost point of the
                // corner circle, whose center sits Corners·√3 in from the corner and Corners above
                // the base, so the slab's vertical side meets the rounding tangentially.
                return apexLowerLeft.Move(edgeRatio * 0.21132f * Size, -edgeRatio * 0.28868f * Size);
            case TriangleVertex.SlabUpperRight:
                return apexLowerRight.Move(-edgeRatio * 0.21132f * Size, -edgeRatio * 0.28868f * Size);
            case TriangleVertex.SlabLowerLeft:
                return apexLowerLeft.Move(edgeRatio * 0.21132f * Size, -edgeRatio * 0.28868f * Size + Thickness);
            case TriangleVertex.SlabLowerRight:
                return apexLowerRight.Move(-edgeRatio * 0.21132f * Size, -edgeRatio * 0.28868f * Size + Thickness);
            case TriangleVertex.BottomEdgeLeft:
                // The bottom-edge points are inset by the same tangent distance, so the slab's
                // lower corners are rounded by quarter arcs from SlabLowerLeft and SlabLowerRight.
                return apexLowerLeft.Move(edgeRatio * 0.5f * Size, Thickness);
            case TriangleVertex.BottomEdgeRight:
                return apexLowerRight.Move(-edgeRatio * 0.5f * Size, Thickness);
            default:
                throw new ArgumentOutOfRangeException(nameof(vertex), vertex, null);
        }
    }
    public GraphicsPath FormPath
    {
        get
        {
            // With no slab, the full form is just the triangle outline.
            if (Thickness.Equals(0))
                return ApexPath;
            var path = new GraphicsPath();
            if (Corners.Equals(0))
            {
                path.AddLines(
                    VertexAt(TriangleVertex.ApexLowerLeft),
                    VertexAt(TriangleVertex.ApexUpperTip),
                    VertexAt(TriangleVertex.ApexLowerRight),
                    VertexAt(TriangleVertex.SlabLowerRight),
                    VertexAt(TriangleVertex.SlabLowerLeft));
            }
            else
            {
                // The ten points trace the outline up the left edge, over the tip, down the right
                // edge and slab side, along the bottom, and back up the slab's left side.
                var points = new[]
                {
                    VertexAt(TriangleVertex.SlabUpperLeft),
                    VertexAt(TriangleVertex.ApexLowerLeftClockwise),
                    VertexAt(TriangleVertex.ApexUpperTipAnticlockwise),
                    VertexAt(TriangleVertex.ApexUpperTipClockwise),
                    VertexAt(TriangleVertex.ApexLowerRightAnticlockwise),
                    VertexAt(TriangleVertex.SlabUpperRight),
                    VertexAt(TriangleVertex.SlabLowerRight),
                    VertexAt(TriangleVertex.BottomEdgeRight),
                    VertexAt(TriangleVertex.BottomEdgeLeft),
                    VertexAt(TriangleVertex.SlabLowerLeft),
                };
                
                // Each SizeF matches the direction of travel at the arc's first point, for example
                // (0, −1), straight up, at the slab's vertical left side.
                path.AddArc(points[0], points[1], new SizeF(0, -1));
                path.AddLine(points[1], points[2]);
                path.AddArc(points[2], points[3], new SizeF(0.5f, -0.86603f));
                path.AddLine(points[3], points[4]);
                path.AddArc(points[4], points[5], new SizeF(0.5f, 0.86603f));
                path.AddLine(points[5], points[6]);
                path.AddArc(points[6], points[7], new SizeF(0, 1));
                path.AddLine(points[7], points[8]);
                path.AddArc(points[8], points[9], new SizeF(-1, 0));
                path.AddLine(points[9], points[0]);
            }

            path.CloseFigure();
            return path;
        }
    }
    public GraphicsPath ApexPath
    {
        get
        {
            var path = new GraphicsPath();
            if (Corners.Equals(0))
            {
                path.AddLines(
                    VertexAt(TriangleVertex.ApexLowerLeft),
                    VertexAt(TriangleVertex.ApexUpperTip),
                    VertexAt(TriangleVertex.ApexLowerRight));
            }
            else
            {
                // The outline runs from the base point of the lower-left rounding, around all
                // three rounded corners, and back along the base.
                var points = new[]
                {
                    VertexAt(TriangleVertex.ApexLowerLeftAnticlockwise),
                    VertexAt(TriangleVertex.ApexLowerLeftClockwise),
                    VertexAt(TriangleVertex.ApexUpperTipAnticlockwise),
                    VertexAt(TriangleVertex.ApexUpperTipClockwise),
                    VertexAt(TriangleVertex.ApexLowerRightAnticlockwise),
                    VertexAt(TriangleVertex.ApexLowerRightClockwise),
                };
                
                path.AddArc(points[0], points[1], new SizeF(-1, 0));
                path.AddLine(points[1], points[2]);
                path.AddArc(points[2], points[3], new SizeF(0.5f, -0.86603f));
                path.AddLine(points[3], points[4]);
                path.AddArc(points[4], points[5], new SizeF(0.5f, 0.86603f));
                path.AddLine(points[5], points[0]);
            }
            path.CloseFigure();
            return path;
        }
    }
    public GraphicsPath EdgePath
    {
        get
        {
            var path = new GraphicsPath();
            // With no slab there is no seam to draw, so an empty path is returned.
            if (Thickness.Equals(0))
                return path;
            if (Corners.Equals(0))
            {
                path.AddLine(
                    VertexAt(TriangleVertex.ApexLowerLeft),
                    VertexAt(TriangleVertex.ApexLowerRight));
            }
            else
            {
                // The seam follows the lower roundings from the slab's sides down to the base and
                // across it, and it stays open because it is only a stroked line.
                var points = new[]
                {
                    VertexAt(TriangleVertex.SlabUpperLeft),
                    VertexAt(TriangleVertex.ApexLowerLeftAnticlockwise),
                    VertexAt(TriangleVertex.ApexLowerRightClockwise),
                    VertexAt(TriangleVertex.SlabUpperRight)
                };
                
                path.AddArc(points[0], points[1], new SizeF(0, 1));
                path.AddLine(points[1], points[2]);
                path.AddArc(points[2], points[3], new SizeF(1, 0));
            }
            return path;
        }
    }
}
