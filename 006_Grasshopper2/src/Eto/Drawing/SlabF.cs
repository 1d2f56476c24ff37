using System;
using Grasshopper2.Extensions;

namespace Eto.Drawing;

public struct SlabF
{
    /// <summary>
    /// Constructs a slab with the given scalar values.
    /// </summary>
    private SlabF(CornerRadii corners, float thickness, RectangleF bounds)
    {
        Bounds = bounds;
        Corners = corners;
        Thickness = thickness;
    }

    /// <summary>
    /// Constructs a slab from a rectangle, with no rounded corners.
    /// </summary>
    public SlabF(RectangleF bounds)
        : this(bounds, 0f, (CornerRadii)0f)
    {
    }

    /// <summary>
    /// Constructs a slab with the given properties.
    /// </summary>
    public SlabF(RectangleF bounds, float thickness, CornerRadii corners)
    {
        // Bounds are normalised first, so negative widths or heights cannot yield a negative
        // corner limit.
        Bounds = bounds.MakeIncreasing();
        // A radius can be at most half the shorter side. Bounds of 40 by 20 cap every corner at
        // 10.
        var MAX_CORNER = 0.5f * Math.Min(Bounds.Width, Bounds.Height);
        Corners = corners.Clip(0, MAX_CORNER);
        var HL = Bounds.Height - Corners.UpperLeft - Corners.LowerLeft;
        var HR = Bounds.Height - Corners.UpperRight - Corners.LowerRight;
        // Thickness is capped by the straight vertical run left on each side after the corner
        // radii.
        var MaxThickness = Math.Min(HL, HR);
        // A negative thickness becomes 0, which the shadow members treat as a flat slab.
        Thickness = thickness.Clip(0f,MaxThickness);
    }

    /// <summary>
    /// Minimum bounds that fit this slab.
    /// </summary>
    public RectangleF Bounds
    {
        get;
    }

    /// <summary>
    /// Component of the slab rising from the edge shadow.
    /// </summary>
    public RectangleF Apex
    {
        get
        {
            // With no thickness the face fills the whole bounds.
            if (Thickness <= 0)
            {
                // Degenerate case -- slab has no depth and consists entirely of the 'edge'.
                return Bounds;
            }
            else
            {
                return new RectangleF
                    (
                        Bounds.X,
                        Bounds.Y,
                        Bounds.Width,
                        Bounds.Height - Thickness
                    );
            }
        }
    }

    /// <summary>
    /// Component of the slab describing the edge shadow.
    /// </summary>
    public RectangleF Side
    {
        get
        {
            if (Thickness <= 0)
                return new RectangleF(Bounds.Left, Bounds.Bottom, Bounds.Width, 0.0f);  // horizontal degenerate segment along LowerEdge
            else
                return new RectangleF(Bounds.X, Bounds.Bottom - Thickness, Bounds.Width, Thickness);
        }
    }

    /// <summary>
    /// Corner curvatures for the rounded rectangle silhouetting the slab.
    /// </summary>
    public CornerRadii Corners
    {
        get;
    }

    /// <summary>
    /// Vertical thickness across the slab.
    /// </summary>
    public float Thickness
    {
        get;
    }

    /// <summary>
    /// Constructs a derivative with new corners.
    /// </summary>
    public SlabF WithCorners(CornerRadii corners)
    {
        // Corners passed here are not clipped to the bounds.
        return new SlabF(corners, Thickness, Bounds);
    }

    /// <summary>
    /// Filled silhouette for the slab.
    /// </summary>
    public GraphicsPath FormPath
    {
        get { return Bounds.ToRoundedRectangle(Corners); }
    }

    /// <summary>
    /// Unfilled curve bounding the thickness of the slab, otherwise known as the 'edge shadow' from which the
    /// face thickness is extruded. Null when the object has no Thickness.
    /// </summary>
    public GraphicsPath EdgePath
    {
        get
        {
            // Callers must handle a null path when the slab is flat.
            if (Thickness.Equals(0f)) return null;
            var EP = new GraphicsPath();
            // With square lower corners the edge shadow is a single horizontal line at the face's
            // bottom.
            if (Corners.LowerLeft.Equals(0f) && Corners.LowerRight.Equals(0f))
            {
                EP.AddLine(Bounds.Left, Bounds.Bottom - Thickness, Bounds.Right, Bounds.Bottom - Thickness);
            }
            else
            {
                // These are the lower corner arcs lifted by Thickness. PointAt(90) yields their
                // lowest points, which the straight run joins.
                var AR = ArcAt(SlabArc.EdgeRight);
                var AL = ArcAt(SlabArc.EdgeLeft);
                var PR = AR.PointAt(90);
                var PL = AL.PointAt(90);
                if (Corners.LowerRight > 0) EP.AddArc(AR);
                EP.AddLine(PR, PL);
                if (Corners.LowerLeft > 0) EP.AddArc(AL);
            }

            return EP;
        }
    }

    /// <summary>
    /// Silhouette of the top surface of the slab.
    /// </summary>
    public GraphicsPath ApexPath
    {
        get { return Apex.ToRoundedRectangle(Corners); }
    }

    /// <summary>
    /// Silhouettes the edge surface of the slab.
    /// </summary>
    public GraphicsPath SidePath
    {
        get
        {
            if (Thickness.Equals(0f))
                return null;
            else
                return Side.AdjustSides
                        (
                            0f,
                            Math.Max(Corners.LowerLeft, Corners.LowerRight),
                            0f,
                            0f
                        )
                        .ToRoundedRectangle
                        (
                            new CornerRadii
                            (
                                0f,
                                Corners.LowerLeft,
                                0f,
                                Corners.LowerRight
                            )
                        );
        }
    }

    /// <summary>
    /// Precisely silhouettes the edge surface of the slab.
    /// </summary>
    public GraphicsPath SidePathExact
    {
        get
        {
            if (Thickness.Equals(0f)) return null;
            var SP = new GraphicsPath();
            if (Corners.LowerLeft.Equals(0f) && Corners.LowerRight.Equals(0f))
            {
                // With square lower corners the side is just the rectangle of the Side band.
                SP.AddRectangle(Side);
            }
            else
            {
                // DESCRIBE THE TOP EDGE OF THE SURFACE...
                var LeftShoulderInner = Bounds.Left;        // left edge of outer bounds
                var RightShoulderInner = Bounds.Right;      // right edge of outer bounds
                var LeftShoulderOuter = LeftShoulderInner + Corners.LowerLeft;
                var RightShoulderOuter = RightShoulderInner - Corners.LowerRight;
                var LowerEdgeBottom = Bounds.Bottom;        // bottom edge of outer bounds
                var LowerEdgeTop = LowerEdgeBottom - Corners.LowerLeft;
                var UpperEdgeBottom = LowerEdgeBottom - Corners.LowerRight;

                // PROCESSING CASES...
                //      Degenerate edge sides, shoulders omitted.
                //      Left absent, right absent, both present.

                // LOWER LEFT SHOULDER, TOP EDGE...
                if (!LeftShoulderInner.Equals(LeftShoulderOuter))
                {
                    // The arcs run only for non-zero radii, because a zero-radius arc would add a
                    // degenerate segment.
                    SP.AddArc
                        (
                            new ArcF
                                (
                                    LeftShoulderOuter,
                                    LowerEdgeTop,
                                    Corners.LowerLeft,
                                    180,
                                    -90
                                )
                        );
                }

                // TOP EDGE...
                SP.AddLine(LeftShoulderOuter, LowerEdgeBottom, RightShoulderOuter, LowerEdgeBottom);

                // LOWER RIGHT CORNER...
                if (!RightShoulderOuter.Equals(RightShoulderInner))
                {
                    SP.AddArc
                        (
                            new ArcF
                                (
                                    RightShoulderOuter,
                                    UpperEdgeBottom,
                                    Corners.LowerRight,
                                    90,
                                    -90
                                )
                        );
                }

                // LOWER RIGHT INNER CORNER...
                SP.AddLine
                    (
                        RightShoulderInner,
                        UpperEdgeBottom,
                        RightShoulderInner,
                        UpperEdgeBottom - Thickness
                    );
                if (!RightShoulderOuter.Equals(RightShoulderInner))
                {
                    SP.AddArc
                        (
                            new ArcF
                                (
                                    RightShoulderOuter,
                                    UpperEdgeBottom - Thickness,
                                    Corners.LowerRight,
                                    0f,
                                    90f
                                )
                        );
                }

                // BOTTOM EDGE...
                SP.AddLine
                    (
                        RightShoulderOuter,
                        LowerEdgeBottom - Thickness,
                        LeftShoulderOuter,
                        LowerEdgeBottom - Thickness
                    );

                // LEFT SHOULDER, TOP EDGE...
                if (!LeftShoulderInner.Equals(LeftShoulderOuter))
                {
                    SP.AddArc
                        (
                            new ArcF
                                (
                                    LeftShoulderOuter,
                                    LowerEdgeBottom - Thickness - Corners.LowerLeft,
                                    Corners.LowerLeft,
                                    90,
                                    90
                                )
                        );
                }

                // LOWER CORNER
                SP.AddLine(LeftShoulderInner, LowerEdgeTop - Thickness, LeftShoulderInner, LowerEdgeTop);
            }
            return SP;
        }
    }

    /// <summary>
    /// Defines path for a message bar that crosses the corners.
    /// </summary>
    public bool MessageBar(float height, out GraphicsPath path, out RectangleF bounds)
    {
        // A non-positive height yields no bar. The out values are null and empty, and the return
        // is false.
        if (height <= 0)
        {
            path = null;
            bounds = RectangleF.Empty;
            return false;
        }

        // The bar may not reach into the lower corner arcs. Height 50 with a lower radius of 8
        // caps it at 42.
        var dyMax = Bounds.Height - Math.Max(Corners.LowerLeft, Corners.LowerRight);
        height = Math.Min(height, dyMax);

        // Transform to a barrier with a constant height.
        var QS = new PointF[6];
        QS[0] = VertexAt(SlabVertex.UpperLeftdx);
        QS[1] = VertexAt(SlabVertex.UpperRightdx);
        QS[2] = VertexAt(SlabVertex.UpperRightdy);
        QS[3] = VertexAt(SlabVertex.UpperRight00).Move(0, height);
        QS[4] = VertexAt(SlabVertex.UpperLeft00).Move(0, height);
        QS[5] = VertexAt(SlabVertex.UpperLeftdy);

        // Apply constraint to the right side first, short-circuits prior to the test geometry.
        if (height < Corners.UpperRight)
        {              // short-circuit -- message bar cuts through the top right corner
            // A bar shorter than the corner ends inside the arc, so its lower right point sits on
            // the arc rather than on the side.
            var dXRight = FilletHalfWidth(Corners.UpperRight, height);
            QS[2] = new PointF(QS[1].X + dXRight, QS[1].Y + height);
            // Both right points collapse to one, which later selects the tangent-arc branch.
            QS[3] = QS[2];
        }

        // Apply constraint to the left side.
        if (height < Corners.UpperLeft)
        {              // perform only when the left side corner is involved
            // Same collapse on the left, mirrored by moving the point toward the left edge.
            var dXLeft = FilletHalfWidth(Corners.UpperLeft, height);
            QS[4] = new PointF(QS[0].X - dXLeft, QS[0].Y + height);
            QS[5] = QS[4];
        }

        path = new GraphicsPath();
        if (!QS[0].Equals(QS[1])) path.AddLine(QS[0], QS[1]);                   // short-circuit -- only present after short circuit
        if (Corners.UpperRight > 0)
        {                       // short-circuit -- no corner radius
            if (QS[2].Equals(QS[3]))
                path.AddArc(ArcF.CreateTangent(QS[1], QS[2], new SizeF(1f, 0f)));  // short-circuit -- message bar looks like a corner fillet above the main arc, transition to point QS[3]
            else path.AddArcUpperRight(Bounds, Corners.UpperRight, true);     // message bar crosses the corner fillet, path runs 'in reverse'
        }

        if (QS[2].Y < QS[3].Y) path.AddLine(QS[2], QS[3]);                          // short-circuit -- region QS[2]-QS[3] is degenerate
        path.AddLine(QS[3], QS[4]);
        if (QS[5].Y < QS[4].Y) path.AddLine(QS[4], QS[5]);                          // short-circuit -- region QS[4]-QS[5] is degenerate
        if (Corners.UpperLeft > 0)
        {                         // short-circuit -- no corner radius
            if (QS[4].Equals(QS[5]))
                path.AddArc(ArcF.CreateTangent(QS[0], QS[5], new SizeF(-1f, 0f)).Reverse()); // short-circuit -- message bar looks like a corner fillet above the main arc, transition to point QS[5]
            else path.AddArcUpperLeft(Bounds, Corners.UpperLeft, true);       // message bar crosses the corner fillet
        }

        // The bar's bounds run from its lower left point to its lower right point, beneath the top
        // edge.
        bounds = RectangleF.FromSides(QS[4].X, QS[0].Y, QS[2].X, QS[3].Y);
        return true;
    }

    /// <summary>
    /// Returns the length to move horizontally at the level of the message bar.
    /// </summary>
    private static float FilletHalfWidth(float radius, float height)
    {
        if (height >= radius)
            return 1;

        // Circle equation for the chord at the bar's depth. Radius 10 and height 4 give y = 0.6, x
        // = 0.8, so 8 is returned.
        double y = 1f - height / radius;
        var x = Math.Sqrt(-y * y + 1);
        return radius * (float)x;
    }

    /// <summary>
    /// Translates the slab along a directed axis.
    /// </summary>
    public SlabF Move(float dx, float dy)
    {
        var BR = Bounds.Move(dx, dy);
        // The private constructor keeps corners and thickness as they are, without clipping again.
        return new SlabF(Corners, Thickness, BR);
    }

    /// <summary>
    /// Translates the slab to place the upper left corner at the stated position.
    /// </summary>
    public SlabF MoveTo(PointF anchor)
    {
        return Move(anchor.X - Bounds.X, anchor.Y - Bounds.Y);
    }

    /// <summary>
    /// Returns a derivative by depressing the object in place by the given factor.
    /// </summary>
    public SlabF Depress(float factor)
    {
        // A zero factor or a flat slab leaves the slab unchanged.
        if (factor.Equals(0)) return this;
        if (Thickness.Equals(0)) return this;
        // The top moves down by dT while the bottom stays put. Thickness 6 with factor 0.5 moves
        // the top 3 lower and leaves thickness 3.
        var dT = Thickness * factor;
        var ThicknessR = Math.Max(0, Thickness - dT);

        var BR = new RectangleF(Bounds.X, Bounds.Y + dT, Bounds.Width, Bounds.Height - dT);
        return new SlabF(Corners, ThicknessR, BR);
    }

    /// <summary>
    /// Provides a point on the left edge of the slab face referenced by the provided parameter.
    /// </summary>
    public PointF PointOnLeftEdge(float parameter)
    {
        var X = Bounds.X;
        var Y = Bounds.Y;
        // The parameter runs over the face only, excluding the thickness band, so 0 is the top and
        // 1 the face bottom.
        Y += parameter * (Bounds.Height - Thickness);
        return new PointF(X, Y);
    }
    
    public PointF PointOnRightEdge(float parameter)
    {
        var X = Bounds.Right;
        var Y = Bounds.Y;
        Y += parameter * (Bounds.Height - Thickness);
        return new PointF(X, Y);
    }

    /// <summary>
    /// Describes a vertex at the given <see cref="SlabVertex"/> location.
    /// </summary>
    public PointF VertexAt(SlabVertex vertex)
    {
        var LR = Thickness;
        // The suffixes mark the corner itself (00) or the tangent points of its arc shifted along
        // x (dx) or y (dy).
        return vertex switch
        {
            SlabVertex.UpperLeft00 => Bounds.TopLeft,
            SlabVertex.UpperLeftdx => new PointF(Bounds.Left + Corners.UpperLeft, Bounds.Top),
            SlabVertex.UpperLeftdy => new PointF(Bounds.Left, Bounds.Top + Corners.UpperLeft),
            SlabVertex.LowerLeft00 => Bounds.BottomLeft,
            SlabVertex.LowerLeftdx => new PointF(Bounds.Left + Corners.LowerLeft, Bounds.Bottom),
            SlabVertex.LowerLeftdy => new PointF(Bounds.Left, Bounds.Bottom - Corners.LowerLeft),
            SlabVertex.UpperRight00 => Bounds.TopRight,
            SlabVertex.UpperRightdx => new PointF(Bounds.Right - Corners.UpperRight, Bounds.Top),
            SlabVertex.UpperRightdy => new PointF(Bounds.Right, Bounds.Top + Corners.UpperRight),
            SlabVertex.LowerRight00 => Bounds.BottomRight,
            SlabVertex.LowerRightdx => new PointF(Bounds.Right - Corners.LowerRight, Bounds.Bottom),
            SlabVertex.LowerRightdy => new PointF(Bounds.Right, Bounds.Bottom - Corners.LowerRight),
            SlabVertex.MiddleLeft =>
                new PointF
                (
                    Bounds.Left,
                    0.5f * (Bounds.Top + Corners.UpperLeft) + 0.5f * (Bounds.Bottom - LR - Corners.LowerLeft)
                ),
            SlabVertex.MiddleRight =>
                new PointF
                (
                    Bounds.Right,
                    0.5f * (Bounds.Top + Corners.UpperRight) + 0.5f * (Bounds.Bottom - LR - Corners.LowerRight)
                ),
            _ => throw new ArgumentOutOfRangeException(nameof(vertex), vertex, null)
        };
    }

    /// <summary>
    /// Describes an <see cref="ArcF"/> associated with the given <see cref="SlabArc"/> location.
    /// </summary>
    public ArcF ArcAt(SlabArc arc)
    {
        // Every arc is a 90-degree sweep centred a radius in from its corner. The Edge arcs are
        // the lower arcs raised by Thickness.
        var r = 0f;
        switch (arc)
        {
            case SlabArc.UpperLeft:
                r = Corners.UpperLeft;
                return new ArcF
                    (
                        Bounds.Left + r,
                        Bounds.Top + r,
                        r,
                        180,
                        90
                    );
            case SlabArc.LowerLeft:
                r = Corners.LowerLeft;
                return new ArcF
                    (
                        Bounds.Left + r,
                        Bounds.Bottom - r,
                        r,
                        90,
                        90
                    );
            case SlabArc.UpperRight:
                r=Corners.UpperRight;
                return new ArcF
                    (
                        Bounds.Right - r,
                        Bounds.Top + r,
                        r,
                        270,
                        90
                    );
            case SlabArc.LowerRight:
                r=Corners.LowerRight;
                return new ArcF
                    (
                        Bounds.Right - r,
                        Bounds.Bottom - r,
                        r,
                        0,
                        90
                    );
            case SlabArc.EdgeLeft:
                r = Corners.LowerLeft;
                return new ArcF
                    (
                        Bounds.Left + r,
                        Bounds.Bottom - Thickness - r,
                        r,
                        90,
                        90
                    );
            case SlabArc.EdgeRight:
                r = Corners.LowerRight;
                return new ArcF
                    (
                        Bounds.Right - r,
                        Bounds.Bottom - Thickness - r,
                        r,
                        0,
                        90
                    );
            default:
                throw new ArgumentOutOfRangeException(nameof(arc),arc,null);
        }
    }

    public bool Contains(PointF point)
    {
        // Points outside the bounds are rejected before any arc test. The 0 argument is a
        // tolerance.
        if (!Bounds.Contains(point, 0f)) return false;
        // Square corners make the bounds test sufficient.
        if (Corners.AllZero) return true;
        var r = Corners.UpperLeft;
        var X = Bounds.Left + r;
        var Y = Bounds.Top + r;
        // A point in a corner's square beyond the arc centre is inside only within the radius.
        // Each corner answers alone.
        if (point.X < X && point.Y < Y)
            return point.Distance(new PointF(X, Y)) <= r;
        r = Corners.LowerLeft;
        X = Bounds.Left + r;
        Y = Bounds.Bottom - r;
        if (point.X < X && point.Y > Y)
            return point.Distance(new PointF(X, Y)) <= r;
        r = Corners.UpperRight;
        X = Bounds.Right - r;
        Y = Bounds.Top + r;
        if (point.X > X && point.Y < Y)
            return point.Distance(new PointF(X, Y)) <= r;
        r = Corners.LowerRight;
        X = Bounds.Right - r;
        Y = Bounds.Bottom - r;
        // The last corner is the default when the point lies in none of the others.
        return !(point.X > X) || !(point.Y > Y) || point.Distance(new PointF(X, Y)) <= r;
    }
}
