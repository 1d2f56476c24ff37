using System;
using System.Globalization;
using System.Numerics;
using Eto.Drawing;

namespace Grasshopper2
{
  /// <summary>
  /// Mathematical functions, constants and helpers shared by the whole node editor.
  /// </summary>
  public static partial class Maths
  {
    #region constants
    public const double Pi = Math.PI;
    public const double HalfPi = 0.5 * Math.PI;
    public const double TwoPi = 2.0 * Math.PI;
    public const double Tau = 2.0 * Math.PI;
    public const double RecipTau = 1.0 / (2.0 * Math.PI);
    public const double Degrees2Radians = Math.PI / 180.0;
    #endregion

    #region minimum, maximum, limits
    public static T Min<T>(T a, T b) where T : IComparable<T> => b.CompareTo(a) < 0 ? b : a;
    public static T Min<T>(T a, T b, T c) where T : IComparable<T> => Min(Min(a, b), c);
    public static T Min<T>(T a, T b, T c, T d) where T : IComparable<T> => Min(Min(a, b), Min(c, d));
    /// <summary>
    /// The smallest of the values, or NaN for none.
    /// </summary>
    public static double Min(params double[] values)
    {
      if (values == null || values.Length == 0) return double.NaN;
      double min = values[0];
      for (int i = 1; i < values.Length; i++)
        min = Math.Min(min, values[i]);
      return min;
    }

    public static T Max<T>(T a, T b) where T : IComparable<T> => b.CompareTo(a) > 0 ? b : a;
    public static T Max<T>(T a, T b, T c) where T : IComparable<T> => Max(Max(a, b), c);
    public static T Max<T>(T a, T b, T c, T d) where T : IComparable<T> => Max(Max(a, b), Max(c, d));
    /// <summary>
    /// The largest of the values, or NaN for none.
    /// </summary>
    public static double Max(params double[] values)
    {
      if (values == null || values.Length == 0) return double.NaN;
      double max = values[0];
      for (int i = 1; i < values.Length; i++)
        max = Math.Max(max, values[i]);
      return max;
    }
    /// <summary>
    /// The larger width and the larger height.
    /// </summary>
    public static SizeF Max(SizeF a, SizeF b) => new SizeF(Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height));
    public static Size Max(Size a, Size b) => new Size(Math.Max(a.Width, b.Width), Math.Max(a.Height, b.Height));
    /// <summary>
    /// The smaller width and the smaller height.
    /// </summary>
    public static SizeF Min(SizeF a, SizeF b) => new SizeF(Math.Min(a.Width, b.Width), Math.Min(a.Height, b.Height));

    /// <summary>
    /// The value halfway between the smallest and the largest values.
    /// </summary>
    public static double Mid(params double[] values) => 0.5 * (Min(values) + Max(values));

    /// <summary>
    /// Gives the smaller and the larger of two values.
    /// </summary>
    public static void MinMax<T>(T a, T b, out T min, out T max) where T : IComparable<T>
    {
      if (b.CompareTo(a) < 0) { min = b; max = a; }
      else { min = a; max = b; }
    }

    /// <summary>
    /// Index of the smallest value, or -1 for an empty array. NaN values are skipped.
    /// </summary>
    public static int MinIndex(double[] values)
    {
      int index = -1;
      for (int i = 0; i < values.Length; i++)
        if (!double.IsNaN(values[i]) && (index < 0 || values[i] < values[index]))
          index = i;
      return index;
    }

    /// <summary>
    /// Index of the largest value, or -1 for an empty array. NaN values are skipped.
    /// </summary>
    public static int MaxIndex(double[] values)
    {
      int index = -1;
      for (int i = 0; i < values.Length; i++)
        if (!double.IsNaN(values[i]) && (index < 0 || values[i] > values[index]))
          index = i;
      return index;
    }

    /// <summary>
    /// Limits a value to the range between min and max (inclusive).
    /// </summary>
    public static T Clip<T>(T value, T min, T max) where T : IComparable<T>
    {
      if (value.CompareTo(min) < 0) return min;
      if (value.CompareTo(max) > 0) return max;
      return value;
    }
    public static void Clip(double min, double max, ref double a, ref double b)
    {
      a = Clip(a, min, max);
      b = Clip(b, min, max);
    }
    public static void Clip(double min, double max, ref double a, ref double b, ref double c)
    {
      a = Clip(a, min, max);
      b = Clip(b, min, max);
      c = Clip(c, min, max);
    }

    /// <summary>
    /// Wraps a value cyclically into the range from min (inclusive) to max (exclusive). An empty
    /// range gives min.
    /// </summary>
    public static int Wrap(int value, int min, int max)
    {
      int range = max - min;
      if (range <= 0) return min;
      int r = (value - min) % range;
      if (r < 0) r += range;
      return min + r;
    }
    public static double Wrap(double value, double min, double max)
    {
      double range = max - min;
      if (!(range > 0.0)) return min;
      double r = (value - min) % range;
      if (r < 0.0) r += range;
      // Rounding can leave r at the range itself for tiny negative remainders.
      if (r >= range) r = 0.0;
      return min + r;
    }
    public static float Wrap(float value, float min, float max) => (float)Wrap((double)value, min, max);
    public static decimal Wrap(decimal value, decimal min, decimal max)
    {
      decimal range = max - min;
      if (range <= 0m) return min;
      decimal r = (value - min) % range;
      if (r < 0m) r += range;
      return min + r;
    }

    /// <summary>
    /// Folds a value back and forth between min and max (both inclusive), like a ball bouncing
    /// between two walls: for 0 to 3 the sequence 0,1,2,3,4,5,6 becomes 0,1,2,3,2,1,0.
    /// </summary>
    public static int Ping(int value, int min, int max)
    {
      if (max <= min) return min;
      int period = 2 * (max - min);
      int r = (value - min) % period;
      if (r < 0) r += period;
      return r <= max - min ? min + r : max - (r - (max - min));
    }

    /// <summary>
    /// Rounds a value to the number of decimals.
    /// </summary>
    public static decimal Round(decimal value, int decimals) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Rounds down each coordinate.
    /// </summary>
    public static double Floor(double value) => Math.Floor(value);
    public static Rhino.Geometry.Point3d Floor(Rhino.Geometry.Point3d p) => new Rhino.Geometry.Point3d(Math.Floor(p.X), Math.Floor(p.Y), Math.Floor(p.Z));
    public static Rhino.Geometry.Vector3d Floor(Rhino.Geometry.Vector3d v) => new Rhino.Geometry.Vector3d(Math.Floor(v.X), Math.Floor(v.Y), Math.Floor(v.Z));
    /// <summary>
    /// Rounds up each coordinate.
    /// </summary>
    public static Rhino.Geometry.Point3d Ceiling(Rhino.Geometry.Point3d p) => new Rhino.Geometry.Point3d(Math.Ceiling(p.X), Math.Ceiling(p.Y), Math.Ceiling(p.Z));
    public static Rhino.Geometry.Vector3d Ceiling(Rhino.Geometry.Vector3d v) => new Rhino.Geometry.Vector3d(Math.Ceiling(v.X), Math.Ceiling(v.Y), Math.Ceiling(v.Z));

    /// <summary>
    /// Puts two values in ascending order; true when they had to be swapped.
    /// </summary>
    public static bool Sort<T>(ref T a, ref T b) where T : IComparable<T>
    {
      if (b.CompareTo(a) >= 0)
        return false;
      Swap(ref a, ref b);
      return true;
    }

    /// <summary>
    /// Puts three values in ascending order.
    /// </summary>
    public static void Sort<T>(ref T a, ref T b, ref T c) where T : IComparable<T>
    {
      Sort(ref a, ref b);
      Sort(ref b, ref c);
      Sort(ref a, ref b);
    }

    public static void Swap<T>(ref T a, ref T b)
    {
      T t = a;
      a = b;
      b = t;
    }

    /// <summary>
    /// Scales two values so they add up to the total. Values that add up to zero are left alone.
    /// </summary>
    public static void Normalise(double total, ref double a, ref double b)
    {
      double sum = a + b;
      if (sum == 0.0) return;
      double f = total / sum;
      a *= f;
      b *= f;
    }

    /// <summary>
    /// Finds a root of f inside the bracket by bisection, to within the tolerance. The root ends up
    /// in x and f is evaluated there last. False when f has the same sign at both bracket ends or
    /// the iterations run out first.
    /// </summary>
    public static bool FindRoot(Func<double, double> f, (double a, double b) bracket, double tolerance, int maxIterations, ref double x)
    {
      double a = bracket.a, b = bracket.b;
      double fa = f(a);
      if (fa == 0.0) { x = a; return true; }
      double fb = f(b);
      if (fb == 0.0) { x = b; return true; }
      if (Math.Sign(fa) == Math.Sign(fb)) return false;

      for (int i = 0; i < maxIterations; i++)
      {
        x = 0.5 * (a + b);
        double fx = f(x);
        if (fx == 0.0 || 0.5 * Math.Abs(b - a) <= tolerance) return true;
        if (Math.Sign(fx) == Math.Sign(fa)) { a = x; fa = fx; }
        else b = x;
      }
      return false;
    }

    /// <summary>
    /// Finds a minimum of f between a and b by golden-section search. Found is false when the
    /// search did not narrow down to a point within 200 steps or f gave no number.
    /// </summary>
    public static (bool found, double x, double value) FindMinimum(Func<double, double> f, double a, double b)
    {
      double ratio = 0.5 * (Math.Sqrt(5.0) - 1.0);
      double c = b - ratio * (b - a), d = a + ratio * (b - a);
      double fc = f(c), fd = f(d);
      for (int i = 0; i < 200; i++)
      {
        if (Math.Abs(b - a) <= 1e-10 * (1.0 + Math.Abs(a) + Math.Abs(b)))
        {
          double x = 0.5 * (a + b);
          double value = f(x);
          return (!double.IsNaN(value), x, value);
        }
        if (fc < fd || double.IsNaN(fd)) { b = d; d = c; fd = fc; c = b - ratio * (b - a); fc = f(c); }
        else { a = c; c = d; fc = fd; d = a + ratio * (b - a); fd = f(d); }
      }
      return (false, 0.5 * (a + b), f(0.5 * (a + b)));
    }

    /// <summary>
    /// Scales three values so they add up to the total. Values that add up to zero are left alone.
    /// </summary>
    public static void Normalise(double total, ref double a, ref double b, ref double c)
    {
      double sum = a + b + c;
      if (sum == 0.0) return;
      double f = total / sum;
      a *= f;
      b *= f;
      c *= f;
    }

    /// <summary>
    /// Picks one of four values by two flags: both true, only a, only b, neither.
    /// </summary>
    public static T DoubleIf<T>(bool a, bool b, T both, T onlyA, T onlyB, T neither)
    {
      if (a) return b ? both : onlyA;
      return b ? onlyB : neither;
    }
    /// <summary>
    /// Evaluates one of four functions by two flags: both true, only a, only b, neither.
    /// </summary>
    public static T DoubleIf<T>(bool a, bool b, Func<T> both, Func<T> onlyA, Func<T> onlyB, Func<T> neither)
      => DoubleIf<Func<T>>(a, b, both, onlyA, onlyB, neither)();

    /// <summary>
    /// Counts the NaN and infinite values. True when there is at least one of either.
    /// </summary>
    public static bool NansAndInfinities(out int nans, out int infinities, params double[] values)
    {
      nans = 0;
      infinities = 0;
      foreach (double v in values)
      {
        if (double.IsNaN(v)) nans++;
        else if (double.IsInfinity(v)) infinities++;
      }
      return nans + infinities > 0;
    }
    #endregion

    #region multiples
    /// <summary>
    /// How a value is snapped to a multiple of a step, or reduced to the remainder.
    /// </summary>
    public enum MultipleMethod
    {
      RoundFloor,
      RoundCeiling,
      RoundNearest,
      Remainder
    }

    /// <summary>
    /// The multiple of the step nearest to the value. A zero step leaves the value alone.
    /// </summary>
    public static double Multiple(double value, double step) => Multiple(value, step, MultipleMethod.RoundNearest);

    public static double Multiple(double value, double step, MultipleMethod method)
    {
      if (step == 0.0 || double.IsNaN(step)) return value;
      double n = value / step;
      switch (method)
      {
        case MultipleMethod.RoundFloor: return Math.Floor(n) * step;
        case MultipleMethod.RoundCeiling: return Math.Ceiling(n) * step;
        case MultipleMethod.Remainder: return value - Math.Floor(n) * step;
        default: return Math.Round(n, MidpointRounding.AwayFromZero) * step;
      }
    }

    /// <summary>
    /// Splits x into the number of whole periods [a, b) it lies away from a, and the fraction of
    /// the period it lies into the last one (0 up to 1).
    /// </summary>
    public static void IntegralAndFractional(double a, double b, double x, out long integral, out double fractional)
    {
      double period = b - a;
      if (period == 0.0)
      {
        integral = 0;
        fractional = 0.0;
        return;
      }

      double t = (x - a) / period;
      double floor = Math.Floor(t);
      integral = (long)floor;
      fractional = t - floor;
    }

    /// <summary>
    /// The parameter where the straight line through (t0, v0) and (t1, v1) reaches the value.
    /// </summary>
    public static double LinearCrossing(double t0, double v0, double t1, double v1, double value)
    {
      if (v1 == v0) return 0.5 * (t0 + t1);
      return t0 + (value - v0) / (v1 - v0) * (t1 - t0);
    }
    #endregion

    #region distances
    public static double DistanceToQuadrance(double distance) => distance * distance;
    public static double QuadranceToDistance(double quadrance) => Math.Sqrt(quadrance);
    public static float DistanceToQuadrance(float distance) => distance * distance;
    public static float QuadranceToDistance(float quadrance) => (float)Math.Sqrt(quadrance);

    #endregion

    #region parsing
    public static bool Parse(string text, out int value) =>
      int.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    public static bool Parse(string text, out double value) =>
      double.TryParse(text?.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
    public static bool Parse(string text, out decimal value) =>
      decimal.TryParse(text?.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
    public static bool Parse(string text, out BigInteger value) =>
      BigInteger.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Reads a number starting at a position: a whole number gives a BigInteger, a number with
    /// a fraction or exponent a double. Index is the position after the number.
    /// </summary>
    public static bool ParseNumberAt(string text, int start, out int index, out object value)
    {
      index = start;
      value = null;
      if (text == null || start < 0 || start >= text.Length) return false;

      int i = start;
      if (text[i] == '+' || text[i] == '-') i++;
      int digits = i;
      while (i < text.Length && char.IsAsciiDigit(text[i])) i++;
      bool whole = true;
      if (i < text.Length && text[i] == '.')
      {
        whole = false;
        i++;
        while (i < text.Length && char.IsAsciiDigit(text[i])) i++;
      }
      if (i == digits || (i == digits + 1 && !whole)) return false;
      if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
      {
        int e = i + 1;
        if (e < text.Length && (text[e] == '+' || text[e] == '-')) e++;
        int exponent = e;
        while (e < text.Length && char.IsAsciiDigit(text[e])) e++;
        if (e > exponent) { whole = false; i = e; }
      }

      string number = text.Substring(start, i - start);
      if (whole && BigInteger.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var big))
        value = big;
      else if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
        value = d;
      else
        return false;

      index = i;
      return true;
    }

    /// <summary>
    /// The number of decimals written in a number: "1.250" gives 3, "12" gives 0.
    /// </summary>
    public static int EstimateDecimals(string text)
    {
      if (string.IsNullOrWhiteSpace(text)) return 0;
      text = text.Trim();
      int e = text.IndexOfAny(new[] { 'e', 'E' });
      string mantissa = e >= 0 ? text.Substring(0, e) : text;
      int dot = mantissa.IndexOf('.');
      int decimals = dot < 0 ? 0 : mantissa.Length - dot - 1;
      if (e >= 0 && int.TryParse(text.Substring(e + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int exponent))
        decimals -= exponent;
      return decimals;
    }
    #endregion
  }
}
