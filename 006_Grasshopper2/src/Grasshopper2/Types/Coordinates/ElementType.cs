namespace Grasshopper2.Types.Coordinates;

/// <summary>Type of a coordinate element.</summary>
public enum ElementType
{
    /// <summary>Boolean value.</summary>
    Boolean = 1,

    /// <summary>Integer value.</summary>
    Integer = 2,

    /// <summary>Number value.</summary>
    Number = 3,

    /// <summary>Angle value.</summary>
    Angle = 10,

    /// <summary>Two-dimensional vector.</summary>
    Vector2 = 30,

    /// <summary>Three-dimensional vector.</summary>
    Vector3 = 31,

    /// <summary>Two-dimensional point.</summary>
    Point2 = 40,

    /// <summary>Three-dimensional point.</summary>
    Point3 = 41,
}
