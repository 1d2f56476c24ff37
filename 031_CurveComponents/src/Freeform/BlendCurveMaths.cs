/*
 * Builds a single Bézier-style NURBS segment between two curve ends whose derivatives with respect
 * to arc length match those of the guides up to the requested order. CreateBlend samples
 * derivatives at the end of the first guide and the start of the second, ArcLengthDerivatives
 * removes each guide's parametrisation speed, and ControlPoints solves the Bézier end-derivative
 * equations for the inner control points.
 */
using Rhino.Geometry;

namespace CurveComponents.Freeform;

internal static class BlendCurveMaths
{
  public static Rhino.Geometry.NurbsCurve? CreateBlend(Curve? curveA, Curve? curveB, BlendContinuity continuity, double bulgeA, double bulgeB)
  {
    if (curveA is null || curveB is null)
      return null;

    // The order (0 to 4) is the number of derivatives matched; ControlPoints makes the degree
    // 2*order+1.
    var order = ContinuityOrder(continuity);
    var derivativesA = ArcLengthDerivatives(curveA.DerivativeAt(curveA.Domain.T1, order, CurveEvaluationSide.Below), order);
    var derivativesB = ArcLengthDerivatives(curveB.DerivativeAt(curveB.Domain.T0, order, CurveEvaluationSide.Above), order);
    if (derivativesA is null || derivativesB is null)
      return null;

    var controlPoints = ControlPoints(curveA.PointAtEnd, derivativesA, curveB.PointAtStart, derivativesB, order, bulgeA, bulgeB);
    // n+1 points at degree n leave no interior knots, so the blend is one Bézier span.
    var nurbs = Rhino.Geometry.NurbsCurve.Create(false, controlPoints.Length - 1, controlPoints);
    if (nurbs is null)
      return null;

    nurbs.Domain = new Interval(0, nurbs.GetLength());
    return nurbs;
  }

  public static int ContinuityOrder(BlendContinuity continuity) => continuity switch
  {
    BlendContinuity.Position => 0,
    BlendContinuity.Tangency => 1,
    BlendContinuity.Curvature => 2,
    BlendContinuity.G3 => 3,
    BlendContinuity.G4 => 4,
    _ => throw new ArgumentOutOfRangeException(nameof(continuity)),
  };

  public static Point3d[] ControlPoints(Point3d pointA, Vector3d[] derivativesA, Point3d pointB, Vector3d[] derivativesB, int order, double bulgeA, double bulgeB)
  {
    var n = 2 * order + 1;
    var points = new Point3d[n + 1];
    points[0] = pointA;
    points[n] = pointB;

    if (order == 0)
      return points;

    // The scale l is 12d/(n+1) times bulge: for Tangency (n=3) it is 3d, putting the second point
    // at P0 plus d times bulge along the unit tangent.
    var segmentLength = 12d * pointA.DistanceTo(pointB) / (n * (n + 1));
    var l1 = n * segmentLength * bulgeA;
    var l2 = n * segmentLength * bulgeB;

    for (var i = 1; i <= order; i++)
    {
      var factor = 1 / FallingFactorial(n, i);
      var t1 = derivativesA[i] * (Math.Pow(l1, i) * factor);
      var t2 = derivativesB[i] * (Math.Pow(l2, i) * factor);

      var sum1 = Vector3d.Zero;
      var sum2 = Vector3d.Zero;
      for (var j = 0; j < i; j++)
      {
        // The i-th Bézier derivative at t=0 is n!/(n-i)! times the sum of (-1)^(i-j) C(i,j) P_j,
        // where P_i has coefficient 1, so subtracting the known earlier points solves for P_i.
        var sign = (i - j) % 2 == 0 ? 1d : -1d;
        var coefficient = Binomial(i, j);
        sum1 += coefficient * sign * (Vector3d) points[j];
        sum2 += coefficient * (j % 2 == 0 ? 1d : -1d) * (Vector3d) points[n - j];
      }

      points[i] = (Point3d) (t1 - sum1);
      // At t=1 the sum runs over P_n, P_(n-1) and so on with sign (-1)^j, so P_(n-i) carries
      // (-1)^i, which this factor undoes.
      var contourSign = i % 2 == 0 ? 1d : -1d;
      points[n - i] = (Point3d) (contourSign * (t2 - sum2));
    }

    return points;
  }

  public static Vector3d[]? ArcLengthDerivatives(Vector3d[] parametric, int order)
  {
    if (parametric is null || parametric.Length < order + 1)
      return null;

    var derivatives = new Vector3d[order + 1];
    derivatives[0] = parametric[0];
    if (order == 0)
      return derivatives;

    var d1 = parametric[1];
    var d1Length = d1.Length;
    // A near-zero first derivative leaves no arc-length direction; order 0 returns before this
    // check.
    if (d1Length < 1e-12)
      return null;

    var d2 = order >= 2 ? parametric[2] : Vector3d.Zero;
    var d3 = order >= 3 ? parametric[3] : Vector3d.Zero;
    var d4 = order >= 4 ? parametric[4] : Vector3d.Zero;

    // Vector3d products here are dot products: k1d1 to k3d1 are t-derivatives of |d1|, and k1 to
    // k4 are derivatives of t with respect to arc length.
    var k1d1 = d1 * d2 / d1Length;
    var k2d1 = (d2 * d2 + d1 * d3 - k1d1 * k1d1) / d1Length;
    var k3d1 = (3 * d2 * d3 + d1 * d4 - 3 * k1d1 * k2d1) / d1Length;

    var k1 = 1 / d1Length;
    var k2 = -k1d1 / (d1Length * d1Length * d1Length);
    var k3 = -k2d1 / Math.Pow(d1Length, 4) + 3 * k1d1 * k1d1 / Math.Pow(d1Length, 5);
    var k4 = -k3d1 / Math.Pow(d1Length, 5) + 10 * k1d1 * k2d1 / Math.Pow(d1Length, 6) - 15 * k1d1 * k1d1 * k1d1 / Math.Pow(d1Length, 7);

    derivatives[1] = d1 * k1;
    if (order >= 2)
      derivatives[2] = d2 * (k1 * k1) + d1 * k2;
    if (order >= 3)
      derivatives[3] = d3 * (k1 * k1 * k1) + 3 * k1 * k2 * d2 + d1 * k3;
    if (order >= 4)
      derivatives[4] = d4 * Math.Pow(k1, 4) + 6 * k1 * k1 * k2 * d3 + (3 * k2 * k2 + 4 * k1 * k3) * d2 + d1 * k4;

    return derivatives;
  }

  private static double FallingFactorial(int n, int k)
  {
    var result = 1d;
    for (var i = 0; i < k; i++)
      result *= n - i;

    return result;
  }

  private static double Binomial(int n, int k) => FallingFactorial(n, k) / FallingFactorial(k, k);
}
