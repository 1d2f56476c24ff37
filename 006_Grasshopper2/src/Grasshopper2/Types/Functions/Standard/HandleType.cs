namespace Grasshopper2.Types.Functions.Standard;

/// <summary>Classification of polynomial handle types.</summary>
public enum HandleType
{
    /// <summary>Natural handle.</summary>
    Natural,

    /// <summary>Planar handle.</summary>
    Planar,

    /// <summary>Smooth handle.</summary>
    Smooth,

    /// <summary>Sharp handle.</summary>
    Sharp
}
