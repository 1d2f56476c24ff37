namespace Grasshopper2.Types.Shapes;

/// <summary>Model shading response.</summary>
public enum AssetShading
{
    /// <summary>No shading.</summary>
    None = 0,

    /// <summary>Full shading.</summary>
    Full = 1,

    /// <summary>Flat shading.</summary>
    Flat = 2,

    /// <summary>Lambert shading.</summary>
    Lambert = 3,

    /// <summary>Oren-Nayar shading.</summary>
    OrenNayar = 4,

    /// <summary>Gooch shading.</summary>
    Gooch = 5
}
