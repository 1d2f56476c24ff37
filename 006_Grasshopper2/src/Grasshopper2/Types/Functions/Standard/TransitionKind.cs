namespace Grasshopper2.Types.Functions.Standard;

/// <summary>Transition curve specification.</summary>
public enum TransitionKind
{
    /// <summary>Simple linear transition curve.</summary>
    Linear,

    /// <summary>Raised-cosine transition curve which approaches the asymptotes with horizontal tangents.</summary>
    Cosine,

    /// <summary>Third order transition curve which approaches the asymptotes with horizontal tangents.</summary>
    Smoothstep,

    /// <summary>Fifth order transition curve which approaches the asymptotes with horizontal tangents and vanishing second derivatives.</summary>
    Smootherstep,

    /// <summary>Seventh order transition curve which approaches the asymptotes with horizontal tangents and vanishing second and third derivatives.</summary>
    Smootheststep,

    /// <summary>Linear transition curve joined to its asymptotes.</summary>
    LinearBridge,

    /// <summary>Cubic transition curve smoothly joined to its asymptotes.</summary>
    CubicBridge,

    /// <summary>Quintic transition curve smoothly joined to its asymptotes.</summary>
    QuinticBridge,

    /// <summary>Septic transition curve smoothly joined to its asymptotes.</summary>
    SepticBridge
}
