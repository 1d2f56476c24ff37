namespace Grasshopper2.Types.Numeric;

/// <summary>Angle parser and formatter.</summary>
public enum AngleKind
{
    /// <summary>Angles stated in radians.</summary>
    Radian = 0,

    /// <summary>Angles stated in degrees.</summary>
    Degree = 1,

    /// <summary>Angles stated in turns.</summary>
    Turn = 2,

    /// <summary>Angles stated as spread.</summary>
    Spread = 3,

    /// <summary>Angles stated in gradians.</summary>
    Grade = 4,

    /// <summary>Angles stated in seximal notation.</summary>
    Seximal = 6,
}
