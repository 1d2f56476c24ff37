namespace Grasshopper2.Types.Shapes;

/// <summary>Approach to recolouring assets.</summary>
public enum AssetColouring
{
    /// <summary>Don't recolour the asset at all.</summary>
    None = 0,

    /// <summary>Colour recolouring.</summary>
    Colour = 1,

    /// <summary>Grey recolouring.</summary>
    Grey = 2,

    /// <summary>Light recolouring.</summary>
    Light = 3,

    /// <summary>Drab recolouring.</summary>
    Drab = 4,

    /// <summary>Dark recolouring.</summary>
    Dark = 5,

    /// <summary>Use a specific custom colour.</summary>
    Custom = 6
}
