/*
 * Keys for every display property the guise editor reads or writes, grouped by geometry kind. The
 * byte backing allows up to 256 members, and 45 are defined now.
 */
using Grasshopper2.Display;

namespace Grasshopper2.Display.UI
{
  /// <summary>
  /// All distinct properties that the UI manipulates and reads from. These are keys by which a value can be retrieved.
  /// </summary>
  internal enum GuiseProp : byte
  {
    /// <summary>
    /// Curve, edge, trim, non-manifold and isocurve groups each list colour, stroke and dashes in
    /// that order, following the member order of CurveKind.
    /// </summary>
    PointColour,
    PointSymbol,
    PointRadius,

    PlaneXAxisColour,
    PlaneYAxisColour,
    PlaneLineColour,
    PlaneAxisStroke,
    PlaneLineStroke,

    CurveColour,
    CurveStroke,
    CurveDashes,

    EdgeNakedColour,
    EdgeNakedStroke,
    EdgeNakedDashes,

    EdgeInnerColour,
    EdgeInnerStroke,
    EdgeInnerDashes,

    TrimNakedColour,
    TrimNakedStroke,
    TrimNakedDashes,

    TrimInnerColour,
    TrimInnerStroke,
    TrimInnerDashes,

    NonManifoldColour,
    NonManifoldStroke,
    NonManifoldDashes,

    IsoCurveColour,
    IsoCurveStroke,
    IsoCurveDashes,

    /// <summary>
    /// The face groups run planar natural, planar trimmed, curved natural, curved trimmed, which is
    /// not the member order of FaceKind.
    /// </summary>
    PlanarNaturalColour,
    PlanarNaturalLuster,
    PlanarNaturalStripe,

    PlanarTrimmedColour,
    PlanarTrimmedLuster,
    PlanarTrimmedStripe,

    CurvedNaturalColour,
    CurvedNaturalLuster,
    CurvedNaturalStripe,

    CurvedTrimmedColour,
    CurvedTrimmedLuster,
    CurvedTrimmedStripe,

    /// <summary>
    /// Mesh groups have only stroke keys, with no colour or dash entries.
    /// </summary>
    MeshWeldedStroke,
    MeshUnweldedStroke,
    MeshNakedStroke,
    MeshNonManifoldStroke
  }
}
