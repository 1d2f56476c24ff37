namespace Grasshopper2.Types.Constraints;

using Grasshopper2.Types.Constraints.Consol;

/// <summary>
/// What the cursor is over, and - for a point - exactly which piece of it: a point stack can hold several points at
/// one location, and the nearest one is not always the one whose disclosure the cursor collected.
/// </summary>
internal readonly struct SketchHit
{
    /// <param name="kind">Which kind of piece this is.</param>
    /// <param name="entity">The hit entity, or null when <paramref name="kind"/> is <see cref="SketchHitKind.Origin"/>.</param>
    public SketchHit(SketchHitKind kind, Entity? entity)
    {
        // Entity is expected to be null only for the origin kind; the constructor does not check
        // this.
        Kind = kind;
        Entity = entity;
    }

    /// <summary>Which kind of piece this is.</summary>
    public SketchHitKind Kind { get; }

    /// <summary>The hit entity, or null when <see cref="Kind"/> is <see cref="SketchHitKind.Origin"/>.</summary>
    public Entity? Entity { get; }
}
