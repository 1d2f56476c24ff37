namespace Grasshopper2.Types.Constraints;

/// <summary>Where a hit in the sketch rests.</summary>
enum SketchHitKind
{
    /// <summary>On a point.</summary>
    Point,

    /// <summary>On a middle.</summary>
    Middle,

    /// <summary>On a curve.</summary>
    Curve
}
