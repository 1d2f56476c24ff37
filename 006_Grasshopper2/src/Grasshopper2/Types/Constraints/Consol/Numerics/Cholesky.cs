using System;
using System.Threading;

namespace Grasshopper2.Types.Constraints.Consol.Numerics
{
  /// <summary>
  /// Direct solution of a symmetric positive definite system, by Cholesky factorisation, such as the damped
  /// normal equations of a Levenberg step.
  /// </summary>
  internal static class Cholesky
  {
    /// <summary>
    /// The solution of <paramref name="a"/> x = <paramref name="b"/>, or nothing when the matrix is not positive
    /// definite, which is what happens to a damped system only when the damping is too small: the caller raises
    /// it and tries again.
    /// </summary>
    public static double[] Solve(double[,] a, double[] b, CancellationToken cancellationToken = default)
    {
      // a must be n × n with n the length of b; only its lower triangle is read.
      var n = b.Length;
      var l = new double[n, n];

      for (var i = 0; i < n; i++)
      {
        cancellationToken.ThrowIfCancellationRequested();

        for (var j = 0; j <= i; j++)
        {
          var sum = a[i, j];

          for (var k = 0; k < j; k++)
            sum -= l[i, k] * l[j, k];

          if (i == j)
          {
            // Written as !(sum > 0) so a NaN sum also counts as not positive definite.
            if (!(sum > 0))
              return null;

            l[i, j] = Math.Sqrt(sum);
          }
          else
            l[i, j] = sum / l[j, j];
        }
      }

      // L y = b, then Lᵀ x = y.
      var y = new double[n];

      for (var i = 0; i < n; i++)
      {
        var sum = b[i];

        for (var k = 0; k < i; k++)
          sum -= l[i, k] * y[k];

        // No divide by zero here, since every diagonal entry of l passed the positivity check.
        y[i] = sum / l[i, i];
      }

      var x = new double[n];

      for (var i = n - 1; i >= 0; i--)
      {
        var sum = y[i];

        for (var k = i + 1; k < n; k++)
          sum -= l[k, i] * x[k];

        x[i] = sum / l[i, i];
      }

      return x;
    }
  }
}
