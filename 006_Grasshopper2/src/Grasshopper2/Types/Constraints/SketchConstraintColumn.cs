namespace Grasshopper2.Types.Constraints;

/// <summary>Columns of the running-constraints table, in display order.</summary>
enum SketchConstraintColumn
{
    /// <summary>The constraint, in its typed form.</summary>
    Constraint,

    /// <summary>What the constraint refers to.</summary>
    ActsOn,

    /// <summary>The value the constraint is aiming for.</summary>
    Target,

    /// <summary>The value the sketch currently gives it.</summary>
    Current,

    /// <summary>How far the sketch is from the target.</summary>
    Error,

    /// <summary>Whether the constraint can be met.</summary>
    Status,

    /// <summary>The reference name.</summary>
    Name
}
