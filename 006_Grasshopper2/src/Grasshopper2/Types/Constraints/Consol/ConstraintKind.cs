namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>Every constraint Consol can write.</summary>
enum ConstraintKind
{
    /// <summary>Horizontal constraint.</summary>
    Horizontal,

    /// <summary>Vertical constraint.</summary>
    Vertical,

    /// <summary>A given width.</summary>
    Width,

    /// <summary>A given height.</summary>
    Height,

    /// <summary>A given distance.</summary>
    Distance,

    /// <summary>A circle or arc of a given radius.</summary>
    Radius,

    /// <summary>An item pinned in place.</summary>
    Fix,

    /// <summary>An arc swept through a given angle.</summary>
    Sweep,

    /// <summary>Items through the same point.</summary>
    Coincident,

    /// <summary>Items about a common centre.</summary>
    Concentric,

    /// <summary>Two lines with the same inclination.</summary>
    Parallel,

    /// <summary>Two lines at a right angle.</summary>
    Perpendicular,

    /// <summary>Two items touching in the same direction.</summary>
    Tangent,

    /// <summary>Two lines at a given angle.</summary>
    Angle,

    /// <summary>Two items of the same size.</summary>
    Equal,

    /// <summary>A point at the middle of an item.</summary>
    Midpoint
}
