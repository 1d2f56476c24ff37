namespace Grasshopper2.Types.Constraints;

/// <summary>What a marker depicts.</summary>
internal enum MarkerShape
{
    /// <summary>A horizontal line.</summary>
    Horizontal,

    /// <summary>A vertical line.</summary>
    Vertical,

    /// <summary>A parallel sign.</summary>
    Parallel,

    /// <summary>A perpendicular elbow.</summary>
    Perpendicular,

    /// <summary>A tangent sign.</summary>
    Tangent,

    /// <summary>A ring about a centre.</summary>
    Concentric,

    /// <summary>A coincident point.</summary>
    Coincident,

    /// <summary>An equal sign.</summary>
    Equal,

    /// <summary>A midpoint sign.</summary>
    Midpoint,

    /// <summary>A value.</summary>
    Value
}
