using Eto.Drawing;
using System;
using System.Runtime.InteropServices;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// An implicit equation of the form
  /// F(x,y) = ((x-h)cosθ + (y-k)sinθ)² / a² + ((x-h)sinθ - (y-k)cosθ)² / b² - 1,
  /// where (h,k) is the ellipse centre, a and b are the radii along the x and y axis direction, and θ is an angle counter-clockwise from the x-axis direction.
  /// This can be simplified to:
  /// F(x,y) = (a₀cosθ + b₀sinθ)²/a₂² + (b₀cosθ - a₀sinθ))²/b₂² - 1
  /// where
  /// a₁ = x-h
  /// b₁ = y-k
  /// a₀ = (x-h)cosθ + (y-k)sinθ
  /// b₀ = (x-h)sinθ - (y-k)cosθ
  /// a₂² = a²(1+c²)
  /// b₂² = b²(1+c²)
  /// c = tanθ
  /// F(x,y) can be evaluated for any point (x,y) in the plane. The point is outside the ellipse if F &gt; 0, inside if F &lt; 0 and on the ellipse if F = 0.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Sequential)]
  public struct EllipseImplicitEquation
  {
    private const float OnePi = (float)Math.PI;
    private readonly bool _aligned;
    private readonly float _h, _k;
    private readonly float _s, _s2, _rx2, _ry2;

    /// <summary>
    /// Constructor for an aligned ellipse
    /// </summary>
    public EllipseImplicitEquation(float x, float y, float radiusX, float radiusY)
    {
      _aligned = true;
      _s = 0;
      _s2 = 0;
      _h = x;
      _k = y;
      _rx2 = radiusX * radiusX;
      _ry2 = radiusY * radiusY;
    }
    /// <summary>
    /// Constructor for a non-aligned ellipse
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="angle">Angle in radians.</param>
    /// <param name="radiusX"></param>
    /// <param name="radiusY"></param>
    public EllipseImplicitEquation(float x, float y, float angle, float radiusX, float radiusY)
    {
      // The angle is folded into [0, π), because an ellipse rotated by π is the same shape.
      if (angle >= 0)
        angle %= OnePi;
      else
        angle = (angle % OnePi + OnePi) % OnePi; // additional modulus to handle negative values

      // A folded angle of exactly zero falls back to the cheaper aligned form.
      if (angle.Equals(0f))
      {
        this = new EllipseImplicitEquation(x, y, radiusX, radiusY);
        return;
      }

      // swap if it lies along the Y axis
      if (angle > OnePi / 4 && angle < 3 * OnePi / 4)
      {
        angle += OnePi / 2;
        (radiusY, radiusX) = (radiusX, radiusY);
      }

      _aligned = false;
      _s = (float)Math.Tan(angle);
      _s2 = _s * _s;
      _h = x;
      _k = y;
      _rx2 = radiusX * radiusX;
      _ry2 = radiusY * radiusY;
    }

    /// <summary>
    /// Evaluate the implicit equation on a given (x, y) point in the 2D plane.
    /// </summary>
    public float Evaluate(float x, float y)
    {
      float a1 = x - _h;
      float b1 = y - _k;

      if (_aligned)
      {
        float sinSqr = (b1 * b1) / _ry2;
        float cosSqr = (a1 * a1) / _rx2;
        return sinSqr + cosSqr - 1;
      }
      else
      {
        // This is a₀ divided by cosθ. The (1+s²) factor in the denominator cancels the cos² that
        // was divided out.
        float a0 = _s * b1 + a1;
        float a22 = _rx2 * (1 + _s2);
        float sin = (a0 * a0) / a22;

        // This is the negated b₀ divided by cosθ; the sign is lost when it is squared.
        float b0 = b1 - _s * a1;
        float b22 = _ry2 * (1 + _s2);
        float cos = (b0 * b0) / b22;
        return sin + cos - 1;
      }
    }
    /// <inheritdoc />
    public override string ToString()
    {
      string s = $"{_s:0.00}";
      // The printed equation pairs each radius with the other term than Evaluate does.
      string a0 = $"({s}*(y-{_k:0.00})+(x-{_h:0.00}))²/({Math.Sqrt(_ry2):0.00}²*(1+{s}²))";
      string a2 = $"((y-{_k:0.00})-{s}*(x-{_h:0.00}))²/({Math.Sqrt(_rx2):0.00}²*(1+{s}²))";
      string r = $"{a0} + {a2} - 1 = 0";
      return r;
    }
  }
}
