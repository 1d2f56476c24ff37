namespace Grasshopper2.Types.Constraints;

/// <summary>What the user is doing with an output.</summary>
enum SketchOutputAction
{
    /// <summary>Chaining one output after another.</summary>
    Chain,

    /// <summary>Replacing the codes with the same kinds.</summary>
    SameCodes,

    /// <summary>Replacing the codes.</summary>
    SetCodes,

    /// <summary>Adding a code.</summary>
    AddCode,

    /// <summary>Clearing the codes.</summary>
    ClearCodes,

    /// <summary>Toggling the ‘construction’ flag.</summary>
    Construction,

    /// <summary>Measuring a distance.</summary>
    MeasureDistance,

    /// <summary>Measuring a radius.</summary>
    MeasureRadius,

    /// <summary>Measuring a width.</summary>
    MeasureWidth,

    /// <summary>Measuring a height.</summary>
    MeasureHeight,

    /// <summary>Measuring an angle.</summary>
    MeasureAngle,

    /// <summary>Measuring a sweep.</summary>
    MeasureSweep
}
