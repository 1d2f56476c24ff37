namespace Grasshopper2.Types.Shapes;

/// <summary>Kind of locus coordinate to use with curves.</summary>
public enum CurveLocusKind
{
    /// <summary>Intrinsic parameter of the curve.</summary>
    Parameter = 0,

    /// <summary>Normalised arc length measure of the curve in the domain $[0,1]$ ranging from the start to the end point.</summary>
    Length = 1,

    /// <summary>Normalised parameter of the curve in the domain $[0,1]$.</summary>
    Ratio = 2,

    /// <summary>Defer to the locus of the nearest point on the curve.</summary>
    Point = 3
}
