namespace Grasshopper2.Types.Shapes;

/// <summary>Setting for handling planar tile outlines which extend over tiling boundaries.</summary>
public enum TileBoundaryBehaviour
{
    /// <summary>Allow paths that pass through tile boundaries to exceed the original outline.</summary>
    Exceed = 0,

    /// <summary>Retract geometry at the tile boundary.</summary>
    Retract = 1,

    /// <summary>Trim geometry at the tile boundary.</summary>
    Trim = 2
}
