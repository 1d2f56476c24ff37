namespace Grasshopper2.Types.Conversion;

/// <summary>How sensible a conversion is.</summary>
public enum Merit
{
    /// <summary>Direct conversion.</summary>
    Direct = 0,

    /// <summary>Fair conversion.</summary>
    Fair = 1,

    /// <summary>Plausible conversion.</summary>
    Plausible = 2,

    /// <summary>Strange conversion.</summary>
    Strange = 3,

    /// <summary>Weird conversion.</summary>
    Weird = 4,

    /// <summary>No merit at all.</summary>
    Zilch = 5,
}
