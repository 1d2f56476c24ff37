// Stand-in for MathNet.Symbolics: the value of an evaluated expression, here always a real number
// (infinite or undefined ones included).
namespace MathNet.Symbolics
{
  public sealed class FloatingPoint
  {
    public FloatingPoint(double value)
    {
      RealValue = value;
    }

    public double RealValue { get; }

    public bool IsReal => !double.IsNaN(RealValue) && !double.IsInfinity(RealValue);
    public bool IsPosInf => double.IsPositiveInfinity(RealValue);
    public bool IsNegInf => double.IsNegativeInfinity(RealValue);
    public bool IsUndef => double.IsNaN(RealValue);
    public bool IsComplex => false;
    public bool IsRealVector => false;
    public bool IsRealMatrix => false;
  }
}
