/*
 * Exposes a polynomial through its array of coefficients.
 */
namespace Grasshopper.Types.Functions
{
    public interface IPolynomial
    {
        double[] Coefficients { get; }
    }
}
