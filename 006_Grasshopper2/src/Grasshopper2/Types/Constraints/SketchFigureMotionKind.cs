namespace Grasshopper2.Types.Constraints;

/// <summary>What the cursor is doing to a sketch item.</summary>
enum SketchFigureMotionKind
{
    /// <summary>A point being dragged.</summary>
    Point,

    /// <summary>A dimension being adjusted.</summary>
    Dimension
}
