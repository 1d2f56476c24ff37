namespace Grasshopper2.Types.Functions;

/// <summary>Polynomial function defined by its coefficients.</summary>
public interface IPolynomial
{
    /// <summary>Polynomial coefficients.</summary>
    double[] Coefficients { get; }
}
