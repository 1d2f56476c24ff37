/*
 * Models an upward-pointing triangle standing on a base point, with optional rounded corners and a
 * rectangular slab of given thickness below its base; y grows downward. The constructor clamps the
 * inputs and fixes Bounds, and VertexAt yields named points, sharp or rounded depending on whether
 * Corners is zero. The three path properties join those points into outlines: ApexPath for the
 * triangle, FormPath for triangle plus slab, and EdgePath for the base edge. Contains hit-tests
 * against the sharp shape. Move and MoveTo return new instances, since every property is get-only.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Eto.Drawing
{
    /// <summary>
    /// Similar to Eto's RectangleF, TriangleF represents an equilateral triangle of a given size.
    /// Instances are immutable.
    /// </summary>
    public readonly struct TriangleF
    {
        /// <summary>
        /// Throws for a size of zero or less. Corners is clamped into 0 to a quarter of Size, and a
        /// non-negative thickness passes through unchanged. Bounds runs from the apex down to the
        /// slab underside. Example: base (0, 0), size 10, thickness 2 gives left -5, right 5, top
        /// -8.66, bottom 2.
        /// </summary>
        public TriangleF(PointF @base, float size, float thickness, float corners)
        {
            if (size <= 0) throw new ArgumentException("size must be strictly positive.");
            
            Base = @base;
            Size = size;
            Corners = corners.Clip(0, 0.25f * Size);
            Thickness = thickness.Clip(0, thickness);

            var left = (@base.X) - 0.5f * Size;
            var right = (@base.X) + 0.5f * Size;
            var top = (@base.Y) - 0.866f * Size;
            var bottom = (@base.Y) + Thickness;

            Bounds = RectangleF.FromSides(
                left,
                top,
                right,
                bottom);
        }
        
        /// <summary>
        /// Midpoint of the triangle's bottom side; the apex lies above it and the slab below.
        /// </summary>
        public PointF Base { get; }
        
        /// <summary>
        /// Side length of triangle.
        /// </summary>
        public float Size { get; }
        
        /// <summary>
        /// Corner rounding on apex (if larger than 0).
        /// </summary>
        public float Corners { get; }
        
        /// <summary>
        /// Thickness of slab, from base to slab underside (if larger than 0).
        /// </summary>
        public float Thickness { get; }
        
        public RectangleF Bounds { get; }


        /// <summary>
        /// Rejects points outside Bounds first, then computes barycentric weights of the point
        /// against the sharp apex, lower-right and lower-left vertices; all three within 0 to 1
        /// means inside the triangle. Otherwise the point is tested against the slab rectangle
        /// spanned by the lower-right base vertex and the lower-left vertex lowered by Thickness.
        /// Rounding is ignored, so points cut off by rounded corners still count as inside.
        /// </summary>
        public bool Contains(PointF point)
        {
            if (!Bounds.Contains(point, 0f))
                return false;
            
            var a = VertexAtNoCorners(TriangleVertex.ApexUpperTip);
            var b = VertexAtNoCorners(TriangleVertex.ApexLowerLeft);
            var c = VertexAtNoCorners(TriangleVertex.ApexLowerRight);
            var x1 = a.X;
            var y1 = a.Y;
            var x2 = c.X;
            var y2 = c.Y;
            var x3 = b.X;
            var y3 = b.Y;
            
            var s =
                (y2 - y3) * (point.X - x3) + (x3 - x2) * (point.Y - y3);
            var t =
                (y3 - y1) * (point.X - x3) + (x1 - x3) * (point.Y - y3);
            // With both lower vertices on Base.Y the first term vanishes and this equals
            // 0.866·Size², so the strictly positive size keeps it above zero.
            var denominator = (y2 - y3) * (x1 - x3) + (x3 - x2) * (y1 - y3);
            var u1 = s / denominator;
            var v1 = t / denominator;
            var w1 = 1 - u1 - v1;
            if (u1 >= 0  && u1 <= 1 && v1 >= 0 && v1 <= 1 && w1 >= 0 && w1 <= 1)
                return true;

            return new RectangleF(c, b.Move(0, Thickness)).Contains(point, 0f);
        }
        
        /// <summary>
        /// Adds a given offset to the base.
        /// </summary>
        public TriangleF Move(float dx, float dy)
        {
            // Rebuilds through the constructor so Bounds follows the new base; Corners was already
            // clamped and stays the same.
            return new TriangleF(Base.Move(dx, dy), Size, Thickness, Corners);
        }
        
        /// <summary>
        /// Moves the base to a new location.
        /// </summary>
        public TriangleF MoveTo(PointF newBase)
        {
            return Move(newBase.X - Base.X, newBase.Y - Base.Y);
        }
        
        /// <summary>
        /// Gets the location of a specified vertex.
        /// </summary>
        public PointF VertexAt(TriangleVertex vertex)
        {
            // Exact comparison with zero: any positive rounding, however small, switches to the
            // rounded vertex set.
            if (Corners.Equals(0))
                return VertexAtNoCorners(vertex);
            return VertexAtWithCorners(vertex);
        }

        /// <summary>
        /// Sharp coordinates: every Clockwise and Anticlockwise variant collapses onto its vertex,
        /// the slab upper corners coincide with the base vertices, and the slab lower and
        /// bottom-edge corners sit Thickness below them. Centroid is a third of Size above the
        /// base.
        /// </summary>
        private PointF VertexAtNoCorners(TriangleVertex vertex)
        {
            switch (vertex)
            {
                case TriangleVertex.Centroid:
                    return new PointF(Base.X, Base.Y - 0.33333f * Size);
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

        /// <summary>
        /// Rounding points lie on the sides next to each sharp vertex, and cornerMagnification
        /// grows with Corners; at the maximum Corners of 0.25·Size it is about 0.866. The Clockwise
        /// and Anticlockwise points of a vertex both sit cornerMagnification·Size/2 away from it,
        /// one along each adjoining side, since (0.25, 0.43301) is half a side's unit direction.
        /// Example: Size 10, Corners 2 gives about 0.693, so ApexLowerLeftAnticlockwise is 3.46
        /// right of the lower-left vertex.
        /// </summary>
        private PointF VertexAtWithCorners(TriangleVertex vertex)
        {
            var lowerLeft = new PointF(Base.X - 0.5f * Size, Base.Y);
            var lowerRight = new PointF(Base.X + 0.5f * Size, Base.Y);
            var upperTip = new PointF(Base.X, Base.Y - 0.86603f * Size);
            var cornerMagnification = Corners / Size / 0.28868f;
            switch (vertex)
            {
                case TriangleVertex.Centroid:
                    return new PointF(Base.X, Base.Y - 0.33333f * Size);
                case TriangleVertex.ApexLowerLeft:
                    return lowerLeft;
                case TriangleVertex.ApexLowerLeftClockwise:
                    return lowerLeft.Move(
                        cornerMagnification * 0.25f * Size,
                        -cornerMagnification * 0.43301f * Size);
                case TriangleVertex.ApexLowerLeftAnticlockwise:
                    return lowerLeft.Move(
                        cornerMagnification * 0.5f * Size,
                        0);
                case TriangleVertex.ApexLowerRight:
                    return lowerRight;
                case TriangleVertex.ApexLowerRightClockwise:
                    return lowerRight.Move(
                        -cornerMagnification * 0.5f * Size,
                        0);
                case TriangleVertex.ApexLowerRightAnticlockwise:
                    return lowerRight.Move(
                        -cornerMagnification * 0.25f * Size,
                        -cornerMagnification * 0.43301f * Size);
                case TriangleVertex.ApexUpperTip:
                    return upperTip;
                case TriangleVertex.ApexUpperTipClockwise:
                    return upperTip.Move(
                        cornerMagnification * 0.25f * Size,
                        cornerMagnification * 0.43301f * Size);
                case TriangleVertex.ApexUpperTipAnticlockwise:
                    return upperTip.Move(
                        -cornerMagnification * 0.25f * Size,
                        cornerMagnification * 0.43301f * Size);
                // Slab corners use a fixed offset scaled by the same factor; the lower ones add
                // Thickness downward, and the bottom-edge points share x with the base rounding
                // points.
                case TriangleVertex.SlabUpperLeft:
                    return lowerLeft.Move(
                        cornerMagnification * 0.21132f * Size,
                        -cornerMagnification * 0.28868f * Size);
                case TriangleVertex.SlabUpperRight:
                    return lowerRight.Move(
                        -cornerMagnification * 0.21132f * Size,
                        -cornerMagnification * 0.28868f * Size);
                case TriangleVertex.SlabLowerLeft:
                    return lowerLeft.Move(
                        cornerMagnification * 0.21132f * Size,
                        -cornerMagnification * 0.28868f * Size + Thickness);
                case TriangleVertex.SlabLowerRight:
                    return lowerRight.Move(
                        -cornerMagnification * 0.21132f * Size,
                        -cornerMagnification * 0.28868f * Size + Thickness);
                case TriangleVertex.BottomEdgeLeft:
                    return lowerLeft.Move(
                        cornerMagnification * 0.5f * Size,
                        Thickness);
                case TriangleVertex.BottomEdgeRight:
                    return lowerRight.Move(
                        -cornerMagnification * 0.5f * Size,
                        Thickness);
                default:
                    throw new ArgumentOutOfRangeException(nameof(vertex), vertex, null);
            }
            
        }

        public GraphicsPath FormPath
        {
            get
            {
                // Without a slab, the outline is just the triangle.
                if (Thickness.Equals(0))
                    return ApexPath;
                var path = new GraphicsPath();
                if (Corners.Equals(0))
                {
                    // Sharp outline: up the left side, down the right, then down to the slab
                    // underside and back across; the slab upper corners coincide with the base
                    // vertices and need no points of their own.
                    var p = new[]
                    {
                        VertexAt(TriangleVertex.ApexLowerLeft),
                        VertexAt(TriangleVertex.ApexUpperTip),
                        VertexAt(TriangleVertex.ApexLowerRight),
                        VertexAt(TriangleVertex.SlabLowerRight),
                        VertexAt(TriangleVertex.SlabLowerLeft),
                    };
                    path.AddLines(p);
                }
                else
                {
                    // Ten points walk the rounded outline from the left slab's upper corner, up
                    // the left side, over the apex, down the right side and along the bottom. Five
                    // AddArc calls, each given its own SizeF, alternate with five straight AddLine
                    // segments, and every arc ends where the next line starts.
                    var p = new[]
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
                    path.AddArc(p[0], p[1], new SizeF(0, -1));
                    path.AddLine(p[1], p[2]);
                    path.AddArc(p[2], p[3], new SizeF(0.5f, -0.86603f));
                    path.AddLine(p[3], p[4]);
                    path.AddArc(p[4], p[5], new SizeF(0.5f, 0.86603f));
                    path.AddLine(p[5], p[6]);
                    path.AddArc(p[6], p[7], new SizeF(0, 1));
                    path.AddLine(p[7], p[8]);
                    path.AddArc(p[8], p[9], new SizeF(-1, 0));
                    path.AddLine(p[9], p[0]);
                }
                // Closing the figure joins the last segment back to its start.
                path.CloseFigure();
                return path;    
            }
        }
        
        public GraphicsPath ApexPath
        {
            get
            {
                // Each access builds a new GraphicsPath.
                var path = new GraphicsPath();
                if (Corners.Equals(0))
                {
                    var p = new[]
                    {
                        VertexAt(TriangleVertex.ApexLowerLeft),
                        VertexAt(TriangleVertex.ApexUpperTip),
                        VertexAt(TriangleVertex.ApexLowerRight),
                    };
                    path.AddLines(p);
                }
                else
                {
                    // Six points, two per rounded vertex, joined by three arcs around the vertices
                    // and three lines along the sides.
                    var p = new[]
                    {
                        VertexAt(TriangleVertex.ApexLowerLeftAnticlockwise),
                        VertexAt(TriangleVertex.ApexLowerLeftClockwise),
                        VertexAt(TriangleVertex.ApexUpperTipAnticlockwise),
                        VertexAt(TriangleVertex.ApexUpperTipClockwise),
                        VertexAt(TriangleVertex.ApexLowerRightAnticlockwise),
                        VertexAt(TriangleVertex.ApexLowerRightClockwise),
                    };
                    path.AddArc(p[0], p[1], new SizeF(-1, 0));
                    path.AddLine(p[1], p[2]);
                    path.AddArc(p[2], p[3], new SizeF(0.5f, -0.86603f));
                    path.AddLine(p[3], p[4]);
                    path.AddArc(p[4], p[5], new SizeF(0.5f, 0.86603f));
                    path.AddLine(p[5], p[0]);
                }
                path.CloseFigure();
                return path;    
            }
        }
        
        public GraphicsPath EdgePath
        {
            get
            {
                // The edge path is left open, so it strokes only the base edge.
                var path = new GraphicsPath();
                // Without a slab there is no edge, and an empty path is returned.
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
                    // The rounded edge starts and ends at the slab upper corners, arcing onto the
                    // base between the two lower rounding points.
                    var p = new[]
                    {
                        VertexAt(TriangleVertex.SlabUpperLeft),
                        VertexAt(TriangleVertex.ApexLowerLeftAnticlockwise),
                        VertexAt(TriangleVertex.ApexLowerRightClockwise),
                        VertexAt(TriangleVertex.SlabUpperRight),
                    };
                    path.AddArc(p[0], p[1], new SizeF(0, 1));
                    path.AddLine(p[1], p[2]);
                    path.AddArc(p[2], p[3], new SizeF(1, 0));
                }
                return path;    
            }
        }
    }
}
