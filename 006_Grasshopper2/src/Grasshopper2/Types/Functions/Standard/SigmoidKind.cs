namespace Grasshopper2.Types.Functions.Standard;

/// <summary>Specification for Sigmoid functions.</summary>
public enum SigmoidKind
{
    /// <summary>Logistic sigmoid function.</summary>
    Logistic,

    /// <summary>Arctangent sigmoid function.</summary>
    Arctangent,

    /// <summary>Gaussian error function.</summary>
    ErrorFunction,

    /// <summary>Algebraic sigmoid function.</summary>
    Algebraic
}
