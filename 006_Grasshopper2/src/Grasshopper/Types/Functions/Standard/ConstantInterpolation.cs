/*
 * Adapts a fixed value to MathNet's IInterpolation: every sample is the same, the slopes are zero,
 * and integrals are rectangles.
 */
using MathNet.Numerics.Interpolation;

namespace Grasshopper.Types.Functions.Standard
{
  class ConstantInterpolation : IInterpolation
  {
    readonly double _value;

    public ConstantInterpolation(double value)
    {
      _value = value;
    }

    public double Interpolate(double t) => _value;

    public double Differentiate(double t) => 0;

    public double Differentiate2(double t) => 0;

    /// <summary>
    /// Integral from 0 to t. For example, value 3 and t = 2 give 6.
    /// </summary>
    public double Integrate(double t) => t * _value;

    /// <summary>
    /// Area between a and b, which is negative when b &lt; a.
    /// </summary>
    public double Integrate(double a, double b) => _value * (b - a);

    public bool SupportsDifferentiation => true;

    public bool SupportsIntegration => true;
  }
}
