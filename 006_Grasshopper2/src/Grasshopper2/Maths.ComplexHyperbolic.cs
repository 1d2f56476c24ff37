using System;
using System.Numerics;

namespace Grasshopper2
{
  public static partial class Maths
  {
    #region complex hyperbolic and cardinal functions
    public static Complex Sinh(this Complex z) => Complex.Sinh(z);
    public static Complex Cosh(this Complex z) => Complex.Cosh(z);
    public static Complex Tanh(this Complex z) => Complex.Tanh(z);
    public static Complex Sech(this Complex z) => Complex.One / Complex.Cosh(z);
    public static Complex Csch(this Complex z) => Complex.One / Complex.Sinh(z);
    public static Complex Coth(this Complex z) => Complex.One / Complex.Tanh(z);

    /// <summary>
    /// The principal inverse hyperbolic sine, ln(z + √(z² + 1)).
    /// </summary>
    public static Complex Asinh(this Complex z) => Complex.Log(z + Complex.Sqrt(z * z + Complex.One));
    /// <summary>
    /// The principal inverse hyperbolic cosine, ln(z + √(z + 1)·√(z − 1)).
    /// </summary>
    public static Complex Acosh(this Complex z) => Complex.Log(z + Complex.Sqrt(z + Complex.One) * Complex.Sqrt(z - Complex.One));
    /// <summary>
    /// The principal inverse hyperbolic tangent, ½(ln(1 + z) − ln(1 − z)).
    /// </summary>
    public static Complex Atanh(this Complex z) => 0.5 * (Complex.Log(Complex.One + z) - Complex.Log(Complex.One - z));
    public static Complex Asech(this Complex z) => Acosh(Complex.One / z);
    public static Complex Acsch(this Complex z) => Asinh(Complex.One / z);
    public static Complex Acoth(this Complex z) => Atanh(Complex.One / z);

    /// <summary>
    /// sin(πz)/(πz) when normalised, otherwise sin(z)/z; 1 at zero.
    /// </summary>
    public static Complex Sinc(this Complex z, bool normalised = true)
    {
      if (normalised) z *= Math.PI;
      if (z == Complex.Zero) return Complex.One;
      return Complex.Sin(z) / z;
    }
    #endregion
  }
}
