namespace Grasshopper2.Types.Constraints;

/// <summary>What kind of value a typed-constraint input is asking for.</summary>
enum SketchInputKind
{
    /// <summary>A real number.</summary>
    Number,

    /// <summary>An angle.</summary>
    Angle,

    /// <summary>A point.</summary>
    Point
}
