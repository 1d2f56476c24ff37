using Eto.Drawing;
using System;
using System.Runtime.InteropServices;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// An parametric equation of the form
  /// x(t) = h + a*cos(t)*cos(θ) - b*sin(t)*sin(θ),
  /// y(t) = k + a*cos(t)*sin(θ) + b*sin(t)*cos(θ),
  /// where (h,k) is the ellipse centre, a and b are the radii along the x and y axis direction, and θ is an angle counter-clockwise from the x-axis direction.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Sequential)]
  public struct EllipseParametricEquation
  {
    private const float OnePi = (float)Math.PI;
    private readonly bool _aligned;
    private readonly float _sinTheta, _cosTheta;
    private readonly float _radiusX, _radiusY;
    private readonly float _centreX, _centreY;
    /// <summary>
    /// Constructor for an aligned ellipse
    /// </summary>
    /// <param name="x">X-coordinate of Centre</param>
    /// <param name="y">Y-coordinate of Centre</param>
    public EllipseParametricEquation(float x, float y, float radiusX, float radiusY)
    {
      _aligned = true;
      _centreX = x;
      _centreY = y;
      _sinTheta = 0;
      _cosTheta = 1;
      _radiusX = radiusX;
      _radiusY = radiusY;
    }
    /// <summary>
    /// Constructor for a non-aligned ellipse
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="angle">Angle in radians.</param>
    /// <param name="radiusX"></param>
    /// <param name="radiusY"></param>
    public EllipseParametricEquation(float x, float y, float angle, float radiusX, float radiusY)
    {
      // The angle is folded into [0, 2π), so every parameter t keeps its point on the curve.
      const float twoPi = 2 * OnePi;
      if (angle >= 0)
        angle %= twoPi;
      else
        angle = (angle % twoPi + twoPi) % twoPi; // additional modulus to handle negative values

      // Exact zero uses the aligned form, whose sin is 0 and cos is 1.
      if (angle.Equals(0f))
      {
        this = new EllipseParametricEquation(x, y, radiusX, radiusY);
        return;
      }

      _aligned = false;
      _centreX = x;
      _centreY = y;
      _sinTheta = (float)Math.Sin(angle);
      _cosTheta = (float)Math.Cos(angle);
      _radiusX = radiusX;
      _radiusY = radiusY;
    }

    /// <summary>
    /// Evaluate the parametric equation on a given t parameter
    /// </summary>
    /// <param name="t">Parameter on the ellipse perimeter. To evaluate for different points of the ellipse, vary value
    /// of t between 0 and 2*Pi.</param>
    public PointF Evaluate(float t)
    {
      float cosT = (float)Math.Cos(t);
      float sinT = (float)Math.Sin(t);

      float dx, dy;
      if (_aligned)
      {
        dx = _radiusX * cosT;
        dy = _radiusY * sinT;
      }
      else
      {
        // This is the standard rotation of the axis aligned point (a·cos t, b·sin t) by θ.
        dx = _radiusX * cosT * _cosTheta - _radiusY * sinT * _sinTheta;
        dy = _radiusX * cosT * _sinTheta + _radiusY * sinT * _cosTheta;
      }

      return new PointF(_centreX + dx, _centreY + dy);
    }
  }
}
