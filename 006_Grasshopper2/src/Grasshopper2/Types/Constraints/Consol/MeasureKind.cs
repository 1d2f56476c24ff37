namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>What kind of result a measure returns.</summary>
enum MeasureKind
{
    /// <summary>A distance.</summary>
    Distance,

    /// <summary>A length.</summary>
    Length,

    /// <summary>A radius.</summary>
    Radius,

    /// <summary>An angle.</summary>
    Angle,

    /// <summary>A sweep along an arc.</summary>
    Sweep,

    /// <summary>A width.</summary>
    Width,

    /// <summary>A height.</summary>
    Height,

    /// <summary>An intercept.</summary>
    Intercept
}
