/*
 * Computes simplex noise by splitting space into simplices (segments, triangles or tetrahedra) and
 * summing a fading gradient contribution from each corner. Each Generate overload skews the input
 * to find its cell, then orders the fractional offsets to pick the corners. It hashes the integer
 * corner coordinates through the shared permutation table to choose a gradient, and scales the
 * sum. The 3D version also builds partial derivatives as it goes, through Corner3's ref
 * accumulators. All state is static and read-only, so results depend only on the input
 * coordinates.
 */
using System;

namespace Grasshopper2.Types.Functions.Standard
{
  /// <summary>
  /// Simplex noise in one, two and three dimensions (Perlin's simplex noise as laid out by Stefan
  /// Gustavson). Values lie roughly between -1 and +1; the two-dimensional noise peaks at about
  /// ±0.884.
  /// </summary>
  public static class SimplexNoise
  {
    private static readonly byte[] _permutation =
    {
      151,160,137,91,90,15,131,13,201,95,96,53,194,233,7,225,140,36,103,30,69,142,8,99,37,240,21,10,23,
      190,6,148,247,120,234,75,0,26,197,62,94,252,219,203,117,35,11,32,57,177,33,88,237,149,56,87,174,20,
      125,136,171,168,68,175,74,165,71,134,139,48,27,166,77,146,158,231,83,111,229,122,60,211,133,230,220,
      105,92,41,55,46,245,40,244,102,143,54,65,25,63,161,1,216,80,73,209,76,132,187,208,89,18,169,200,196,
      135,130,116,188,159,86,164,100,109,198,173,186,3,64,52,217,226,250,124,123,5,202,38,147,118,126,255,
      82,85,212,207,206,59,227,47,16,58,17,182,189,28,42,223,183,170,213,119,248,152,2,44,154,163,70,221,
      153,101,155,167,43,172,9,129,22,39,253,19,98,108,110,79,113,224,232,178,185,112,104,218,246,97,228,
      251,34,242,193,238,210,144,12,191,179,162,241,81,51,145,235,249,14,239,107,49,192,214,31,181,199,
      106,157,184,84,204,176,115,121,50,45,127,4,150,254,138,236,205,93,222,114,67,29,24,72,243,141,128,
      195,78,66,215,61,156,180
    };

    /// <summary>
    /// Twelve gradient vectors stored flat as x,y,z triples, each with one zero component; a
    /// gradient's three values start at index (hash % 12) * 3.
    /// </summary>
    private static readonly int[] _gradients3 =
    {
      1,1,0, -1,1,0, 1,-1,0, -1,-1,0,
      1,0,1, -1,0,1, 1,0,-1, -1,0,-1,
      0,1,1, 0,-1,1, 0,1,-1, 0,-1,-1
    };

    /// <summary>
    /// Masking with 255 folds any integer, negative ones included, into 0..255; for example -1
    /// &amp; 255 gives 255. Nested calls therefore never go out of range.
    /// </summary>
    private static int Hash(int i) => _permutation[i & 255];

    /// <summary>
    /// A plain cast truncates toward zero, so negative non-integers need one subtracted. For
    /// example -1.5 casts to -1, and -1.5 &lt; -1 gives -2; -2.0 casts to -2 and stays.
    /// </summary>
    private static int FastFloor(double x)
    {
      int i = (int)x;
      return x < i ? i - 1 : i;
    }

    #region 1D
    /// <summary>
    /// Sums the contributions of the two lattice points around x, each weighted by (1 - d²)⁴, which
    /// falls to zero at distance one.
    /// </summary>
    public static double Generate(double x)
    {
      // For x = 2.25: i0 = 2, i1 = 3, x0 = 0.25, x1 = -0.75, so both points lie within reach and
      // both contribute.
      int i0 = FastFloor(x);
      int i1 = i0 + 1;
      double x0 = x - i0;
      double x1 = x0 - 1.0;

      double t0 = 1.0 - x0 * x0;
      // Squared here and multiplied by itself again below, which gives the fourth power of 1 -
      // x0².
      t0 *= t0;
      double n0 = t0 * t0 * Gradient1(Hash(i0), x0);

      double t1 = 1.0 - x1 * x1;
      t1 *= t1;
      double n1 = t1 * t1 * Gradient1(Hash(i1), x1);

      // The maximum amplitude of the unscaled sum is 2.53125.
      return 0.395 * (n0 + n1);
    }

    /// <summary>
    /// The low four hash bits pick a slope from 1 to 8 and a sign. For example h = 11 gives 1 + 3 =
    /// 4, and bit 8 is set, so the result is -4x.
    /// </summary>
    private static double Gradient1(int hash, double x)
    {
      int h = hash & 15;
      double grad = 1.0 + (h & 7);
      if ((h & 8) != 0) grad = -grad;
      return grad * x;
    }
    #endregion

    #region 2D
    public static double Generate(double x, double y)
    {
      const double f2 = 0.36602540378443864676; // (√3 - 1) / 2
      const double g2 = 0.21132486540518711775; // (3 - √3) / 6

      // Skewing maps the triangle grid onto square cells. For x = 0.3, y = 0.2: s = 0.183, i = j =
      // 0, t = 0, so x0 = 0.3 and y0 = 0.2.
      double s = (x + y) * f2;
      int i = FastFloor(x + s);
      int j = FastFloor(y + s);
      double t = (i + j) * g2;
      double x0 = x - (i - t);
      double y0 = y - (j - t);

      int i1, j1;
      // Picks which of the cell's two triangles holds the point; ties (x0 == y0) go to the upper
      // one. In the example x0 > y0, so the middle corner is one step along x.
      if (x0 > y0) { i1 = 1; j1 = 0; }
      else { i1 = 0; j1 = 1; }

      // Offsets to the middle and far corners, corrected by g2 per unit step back into unskewed
      // space.
      double x1 = x0 - i1 + g2;
      double y1 = y0 - j1 + g2;
      double x2 = x0 - 1.0 + 2.0 * g2;
      double y2 = y0 - 1.0 + 2.0 * g2;

      // Corner hashes nest i inside j's hash so both coordinates shape the gradient index.
      double n0 = Corner2(Hash(i + Hash(j)), x0, y0);
      double n1 = Corner2(Hash(i + i1 + Hash(j + j1)), x1, y1);
      double n2 = Corner2(Hash(i + 1 + Hash(j + 1)), x2, y2);
      return 70.0 * (n0 + n1 + n2);
    }

    /// <summary>
    /// Corners farther than √0.5 contribute nothing. Only the x and y parts of the 3D gradient
    /// table are used.
    /// </summary>
    private static double Corner2(int hash, double x, double y)
    {
      double t = 0.5 - x * x - y * y;
      if (t < 0.0) return 0.0;
      t *= t;
      // hash is never negative here, so % 12 lands in 0..11.
      int g = (hash % 12) * 3;
      return t * t * (_gradients3[g] * x + _gradients3[g + 1] * y);
    }
    #endregion

    #region 3D
    public static double Generate(double x, double y, double z) => Generate(x, y, z, out _, out _, out _);

    /// <summary>
    /// Three-dimensional noise together with its partial derivatives.
    /// </summary>
    public static double Generate(double x, double y, double z, out double dx, out double dy, out double dz)
    {
      const double f3 = 1.0 / 3.0;
      const double g3 = 1.0 / 6.0;

      // Same skew-and-unskew scheme as in 2D, using 1/3 and 1/6 for three dimensions.
      double s = (x + y + z) * f3;
      int i = FastFloor(x + s);
      int j = FastFloor(y + s);
      int k = FastFloor(z + s);
      double t = (i + j + k) * g3;
      double x0 = x - (i - t);
      double y0 = y - (j - t);
      double z0 = z - (k - t);

      // Ranks x0, y0 and z0: the second corner steps along the largest offset, the third along the
      // two largest. For example 0.5, 0.3, 0.1 gives (1,0,0) then (1,1,0); ties fall into the
      // branches using >=.
      int i1, j1, k1, i2, j2, k2;
      if (x0 >= y0)
      {
        if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
        else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
        else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
      }
      else
      {
        if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
        else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
        else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
      }

      double noise = 0.0;
      // The out values must start at zero because Corner3 only adds to them, and corners outside
      // its radius add nothing.
      dx = dy = dz = 0.0;
      Corner3(Hash(i + Hash(j + Hash(k))), x0, y0, z0, ref noise, ref dx, ref dy, ref dz);
      Corner3(Hash(i + i1 + Hash(j + j1 + Hash(k + k1))), x0 - i1 + g3, y0 - j1 + g3, z0 - k1 + g3, ref noise, ref dx, ref dy, ref dz);
      Corner3(Hash(i + i2 + Hash(j + j2 + Hash(k + k2))), x0 - i2 + 2.0 * g3, y0 - j2 + 2.0 * g3, z0 - k2 + 2.0 * g3, ref noise, ref dx, ref dy, ref dz);
      Corner3(Hash(i + 1 + Hash(j + 1 + Hash(k + 1))), x0 - 1.0 + 3.0 * g3, y0 - 1.0 + 3.0 * g3, z0 - 1.0 + 3.0 * g3, ref noise, ref dx, ref dy, ref dz);

      // The derivatives get the same factor as the noise, so they stay the true gradient of the
      // returned value.
      dx *= 32.0;
      dy *= 32.0;
      dz *= 32.0;
      return 32.0 * noise;
    }

    /// <summary>
    /// Adds the contribution t⁴ (g·d) of one corner, with t = 0.6 - |d|², and its derivative
    /// t⁴ g - 8 t³ (g·d) d.
    /// </summary>
    private static void Corner3(int hash, double x, double y, double z, ref double noise, ref double dx, ref double dy, ref double dz)
    {
      // The falloff radius squared is 0.6; a corner beyond it returns without touching the
      // accumulators.
      double t = 0.6 - x * x - y * y - z * z;
      if (t < 0.0) return;

      int g = (hash % 12) * 3;
      double gx = _gradients3[g], gy = _gradients3[g + 1], gz = _gradients3[g + 2];
      double dot = gx * x + gy * y + gz * z;
      double t2 = t * t;
      double t4 = t2 * t2;

      noise += t4 * dot;
      // Since t depends on d through -|d|², the derivative of t⁴ is 4t³ · (-2d); this holds the
      // -8t³(g·d) factor that multiplies x, y and z below.
      double f = -8.0 * t2 * t * dot;
      dx += t4 * gx + f * x;
      dy += t4 * gy + f * y;
      dz += t4 * gz + f * z;
    }
    #endregion
  }
}
