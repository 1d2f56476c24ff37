namespace Grasshopper2.Types.Constraints;

/// <summary>What the left button does in the sketch.</summary>
enum SketchTool
{
    /// <summary>Pick and drag.</summary>
    Select,

    /// <summary>Lay a point.</summary>
    Point,

    /// <summary>Lay a line.</summary>
    Line,

    /// <summary>Lay a circle.</summary>
    Circle,

    /// <summary>Lay an arc.</summary>
    Arc,

    /// <summary>Lay a bend.</summary>
    Bend,

    /// <summary>Lay a horizontal guide.</summary>
    HorizontalGuide,

    /// <summary>Lay a vertical guide.</summary>
    VerticalGuide
}
