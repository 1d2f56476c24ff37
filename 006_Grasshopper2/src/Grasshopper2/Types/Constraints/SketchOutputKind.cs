namespace Grasshopper2.Types.Constraints;

/// <summary>Kind of output value.</summary>
enum SketchOutputKind
{
    /// <summary>Curve value.</summary>
    Curve,

    /// <summary>Point value.</summary>
    Point,

    /// <summary>Number value.</summary>
    Number,

    /// <summary>Angle value.</summary>
    Angle
}
