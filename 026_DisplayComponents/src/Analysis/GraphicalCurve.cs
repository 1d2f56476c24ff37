/*
 * Declares the option sets, as enums, for curve analysis display, curvature measures and mesh or
 * surface element kinds. Each member carries a UiInfo description and a UiTint colour name, and
 * some also carry a UiName display label. The enums hold no logic, so each value's meaning is
 * given only by its attribute text.
 */
using System;

using Eto.Drawing;

using Rhino.Geometry;
using Rhino.Display;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.Types;

using DisplayComponents.Analysis;

namespace DisplayComponents.Analysis
{
    /// <summary>
    /// Chooses where connecting arrows join neighbouring curves. The first five members pick an
    /// anchor (nothing, starts, ends, middles, span transitions). The last four instead fix a count
    /// of arrows: three, five, nine and twenty, as their UiInfo text states.
    /// </summary>
    public enum GraphicalLinkStyle
    {
        [UiInfo("Connecting arrows are not drawn at all.")]
        [UiTint("Gray 3")]
        None,

        [UiInfo("Connecting arrows are drawn between the start points of neighbouring curves.")]
        [UiTint("Blue 3")]
        AtStart,

        [UiInfo("Connecting arrows are drawn between the start and end points of neighbouring curves.")]
        [UiTint("Blue 4")]
        AtEnds,

        [UiInfo("Connecting arrows are drawn between the midpoints of neighbouring curves.")]
        [UiTint("Blue 5")]
        AtMiddle,

        [UiInfo("Connecting arrows are drawn between span transitions of neighbouring curves.")]
        [UiTint("Blue 6")]
        AtSpans,

        [UiInfo("Three connecting arrows are drawn between neighbouring curves.")]
        [UiTint("Cyan 3")]
        Sparse,

        [UiInfo("Five connecting arrows are drawn between neighbouring curves.")]
        [UiTint("Cyan 4")]
        Light,

        [UiInfo("Nine connecting arrows are drawn between neighbouring curves.")]
        [UiTint("Cyan 5")]
        Medium,

        [UiInfo("Twenty connecting arrows are drawn between neighbouring curves.")]
        [UiTint("Cyan 6")]
        Dense,
    }

    /// <summary>
    /// Chooses how points one index apart (i and i+1) are joined: not at all, by a plain line, by
    /// an arrow at the tip, or by a line with an arrow at its midpoint.
    /// </summary>
    public enum GraphicalLineStyle
    {
        [UiInfo("Connecting edges are not drawn at all.")]
        [UiTint("Gray 3")]
        None,

        [UiInfo("Connecting lines are drawn between points one index apart.")]
        [UiTint("Blue 4")]
        Line,

        [UiInfo("Connecting arrows are drawn between points one index apart.")]
        [UiTint("Cyan 5")]
        TipArrow,

        [UiInfo("Connecting lines with arrows on their midpoints are drawn between points one index apart.")]
        [UiTint("Teal 6")]
        MidArrow,
    }

    /// <summary>
    /// Index and Fraction both draw text dots. They differ only in which label the UiInfo names,
    /// indices versus numbers, while Circle draws a small circle instead of text.
    /// </summary>
    public enum GraphicalPointStyle
    {
        [UiInfo("Points are not drawn at all.")]
        [UiTint("Gray 3")]
        None,

        [UiInfo("Points are drawn as little circles.")]
        [UiTint("Blue 4")]
        Circle,

        [UiInfo("Point indices are drawn as text dots.")]
        [UiTint("Cyan 5")]
        Index,

        [UiInfo("Point numbers are drawn as text dots.")]
        [UiTint("Teal 6")]
        Fraction,
    }

    /// <summary>
    /// Each non-None member combines a label kind (index or fraction) with a position (start or
    /// middle). UiName supplies a spaced label because the member names are compound words.
    /// </summary>
    public enum GraphicalCurveStyle
    {
        [UiInfo("Curve markers are not drawn at all.")]
        [UiTint("Gray 3")]
        None,

        [UiName("Index At Start"), UiInfo("Curve indices are drawn at the starts of curves.")]
        [UiTint("Blue 4")]
        IndexAtStart,

        [UiName("Index At Middle"), UiInfo("Curve indices are drawn in the middles of curves.")]
        [UiTint("Blue 6")]
        IndexAtMiddle,

        [UiName("Fraction At Start"), UiInfo("Curve numbers are drawn at the starts of curves.")]
        [UiTint("Teal 4")]
        FractionAtStart,

        [UiName("Fraction At Middle"), UiInfo("Curve numbers are drawn in the middles of curves.")]
        [UiTint("Teal 6")]
        FractionAtMiddle,
    }

    /// <summary>
    /// UiName on the enum itself gives the type its spaced display name.
    /// </summary>
    [UiName("Curvature Kind")]
    public enum CurvatureKind
    {
        [UiInfo("K2 curvature. The inverse of the radius of the largest osculating circle.")]
        [UiTint("Lime 9")]
        Minimum,

        [UiInfo("K1 curvature. The inverse of the radius of the largest smallest circle.")]
        [UiTint("Orange 9")]
        Maximum,

        [UiInfo("The average of all curvatures as defined by all possible osculating circles through a point.")]
        [UiTint("Yellow 9")]
        Mean,

        /// <summary>
        /// Taken as the absolute value of Mean, so this measure is never negative, unlike Mean and
        /// Gaussian.
        /// </summary>
        [UiInfo("The absolute of the mean curvature."), UiName("Abs(Mean)")]
        [UiTint("Yellow 8")]
        MeanAbsolute,

        /// <summary>
        /// Uses the signed curvatures, so a point where minimum and maximum have opposite signs
        /// gives a negative product.
        /// </summary>
        [UiInfo("The product of the signed minimum and maximum curvatures.")]
        [UiTint("Pink 8")]
        Gaussian,
    }

    /// <summary>
    /// Separates vertices as indexed by the facets from vertices of the mesh topology, so the two
    /// vertex members can describe different sets of points on the same mesh.
    /// </summary>
    public enum MeshElementType
    {
        [UiName("Facets")]
        [UiInfo("The facets of the mesh.")]
        [UiTint("Blue7")]
        Facet,

        [UiName("Geometrical Vertices")]
        [UiInfo("The vertices of the mesh as indexed by the facets.")]
        [UiTint("Green7")]
        GeometricalVertex,

        [UiName("Topological Vertices")]
        [UiInfo("The vertices of the mesh topology.")]
        [UiTint("Lime7")]
        TopologicalVertex,

        [UiName("Topological Edges")]
        [UiInfo("The edges of the mesh topology.")]
        [UiTint("Orange7")]
        TopologicalEdge,
    }

    /// <summary>
    /// Lists surface element kinds; UiName gives each a plural display label.
    /// </summary>
    public enum SurfaceElementType
    {
        [UiName("Faces")]
        [UiInfo("The faces of the surface.")]
        [UiTint("Blue7")]
        Face,

        [UiName("Edges")]
        [UiInfo("The edges of the surface.")]
        [UiTint("Green7")]
        Edge,

        [UiName("Vertices")]
        [UiInfo("The vertices of the surface.")]
        [UiTint("Lime7")]
        Vertex,
    }
}
