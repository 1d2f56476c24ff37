using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using Rhino;

namespace Grasshopper2.Types.Functions
{
  /// <summary>
  /// It will often happen that a function has a discontinuity pole somewhere some place.
  /// Mathematically, this is a place where the limit at x0 is either -∞ or +∞.
  /// In reality the function value tends toward infinity without reaching it; or it does reach infinity
  /// at which point it's impossible to draw further in that direction.
  /// Our goal with "function poles" is to record the location of the pole and its defined domain so
  /// that graphing can separate the line-breaks here, 
  /// and evaluating a function with derivative or integral will retain that information where possible.
  /// </summary>
  public class Pole : IEquatable<Pole>, IComparable<Pole>
  {
    /// <summary>
    /// Values beyond ±1e6 count as infinite in QualifiesAsPole.
    /// </summary>
    public const double Maximum = 1000000; // Constant value chosen because this is just about the limit where other Rhino-ish software systems break (the camera settings at this distance become too crumby to work with).
    public const double Minimum = -1000000; // Constant value chosen because this is just about the limit where other Rhino-ish software systems break (the camera settings at this distance become too crumby to work with).
    public const double AbsoluteAccuracy = 0.000001; // Rule of thumb is that value uncertainties in floating point math usually are no more than 1e-6 away.
    /// <summary>
    /// The pole width is measured in representable doubles, so it still means something at large
    /// magnitudes where 1e-6 is smaller than one step.
    /// </summary>
    public const int DiscreteAccuracy = 512;



    public Pole(double location)
    : this(location, location, location)
    { }

    public Pole(double domain0, double domain1)
      : this(0.5 * domain0 + 0.5 * domain1, domain0, domain1)
    { }

    public Pole(double location, double domain0, double domain1)
    {
      if (!RhinoMath.IsValidDouble(location))
        throw new ArgumentException("Pole location must be a valid number");

      if (!RhinoMath.IsValidDouble(domain0))
        throw new ArgumentException("Pole start domain must be a valid number");

      if (!RhinoMath.IsValidDouble(domain1))
        throw new ArgumentException("Pole end domain must be a valid number");

      if (domain0 > domain1)
        throw new ArgumentException("Pole domain must be increasing");

      if (location < domain0 || location > domain1)
        throw new ArgumentException("Pole location must be inside the domain");

      // Guarantees a non-empty domain. Each side is widened by at least 0.5e-6 and by at least 256
      // representable doubles, whichever reaches further.
      domain0 = Math.Min(domain0, location - AbsoluteAccuracy / 2.0);
      domain0 = Math.Min(domain0, location.Prev(DiscreteAccuracy / 2));

      domain1 = Math.Max(domain1, location + AbsoluteAccuracy / 2.0);
      domain1 = Math.Max(domain1, location.Next(DiscreteAccuracy / 2));

      Location = location;
      Domain0 = domain0;
      Domain1 = domain1;
    }

    /// <summary>
    /// Skips validation and widening. The flag only forces callers to opt in on purpose.
    /// </summary>
    internal Pole(double location, double domain0, double domain1, bool internalConstructor)
    {
      if (!internalConstructor)
        throw new ArgumentException("internalConstructor must be true.");
      Location = location;
      Domain0 = domain0;
      Domain1 = domain1;
    }



    /// <summary>
    /// The x-value where the pole occurs.
    /// </summary>
    public double Location { get; }

    /// <summary>
    /// The lower-bound of the domain that defines the conditions below which the function can be assumed to be a close-to-infinite but still defined value.
    /// </summary>
    public double Domain0 { get; }

    /// <summary>
    /// The upper-bound of the domain that defines the conditions above which the function can be assumed to be a close-to-infinite but still defined value.
    /// </summary>
    public double Domain1 { get; }

    /// <summary>
    /// True if this pole is smaller than an absolute or discrete minimum size.
    /// </summary>
    public bool IsMinimal
    {
      get
      {
        if (Domain1 - Domain0 <= AbsoluteAccuracy)
          return true;
        if (Domain0.NumbersBetween(Domain1) <= DiscreteAccuracy)
          return true;
        return false;
      }
    }



    public override string ToString()
    {
      return $"{Location:0.0######} ± {0.5 * (Domain1 - Domain0):E}";
    }

    /// <summary>
    /// Equality and hashing use Location only, so poles with different domains but the same
    /// location are equal.
    /// </summary>
    public override int GetHashCode()
    {
      return Location.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as Pole);
    }

    public bool Equals(Pole other)
    {
      if (other == null)
        return false;
      if (other.Location != Location)
        return false;
      return true;
    }

    public int CompareTo(Pole other)
    {
      if (other == null)
        throw new ArgumentNullException(nameof(other));
      return Location.CompareTo(other.Location);
    }

    private static bool QualifiesAsPole(double y)
    {
      return QualifiesAsPole(y, Minimum, Maximum);
    }

    private static bool QualifiesAsPole(double y, double min, double max)
    {
      // A pole has these basic properties: We want to identify gaps in the domain
      // where the function is undefined; likewise, we want to identify spikes where
      // the defined domain is separated by near-infinite amounts of Y.

      // NaN is definitely a gap (NaN means undefined), and
      // extreme finite values are somewhat indicative of infinity.
      return double.IsNaN(y) || y < min || y > max;
    }

    /// <summary>
    /// Describes an estimation algorithm that identifies locations where the function has discontinuities
    /// by computing the limits for all intermediate values. The limits extend from x0 to x1.
    /// If the computed limits exceed common values they are recorded as "function poles".
    /// </summary>
    /// <seealso cref="Pole"/>
    public static Pole[] TryFindPoles(Function function, double x0, double x1, double y0, double y1, int samples)
    {
      // Remember: we have y_values that could contain discontinuities.
      Maths.Sort(ref x0, ref x1);
      Maths.Sort(ref y0, ref y1);
      // The coarse scan uses at least 16 samples. Only runs of samples on or outside the y range
      // are examined more closely.
      var x_values = FloatingPointExtensionMethods.ArrayTo(x0, x1, Math.Max(samples, 16));
      var y_values = function.YYYY(x_values);
      var i_end = x_values.Length - 1;

      // Divide the coordinates into sections where the y-value is inside YY, that way we're sure
      // that we will not miss any poles/discontinuities while keeping the computation time low.
      var poles = new List<Pole>();
      var i_start = 0;
      while (i_start <= i_end)
      {
        var qualifies = y_values.FindRange(d => d <= y0 || d >= y1, i_start, out i_start, out var i_pole_end);
        if (!qualifies) break;

        // The poles may either lie within this interval or beyond it,
        // so we need to look a little beyond the interval to ensure we find them.
        var xp0 = x_values[Math.Max(i_start - 1, 0)];
        var xp1 = x_values[Math.Min(i_pole_end + 1, i_end)];

        TryFindPoles(function, xp0, xp1, poles);
        // Skips one index past the run, since i_pole_end + 1 was already covered by xp1.
        i_start = i_pole_end + 2;
      }

      // Only keep poles that are beyond the y-domain, but with a reasonable gap or limit.
      for (var i = poles.Count - 1; i >= 0; i--)
      {
        // Keeps a candidate only if the function at its location is NaN or lies more than five
        // view heights outside [y0, y1]. For example, with y in [0, 2] the value must fall below
        // -10 or above 12.
        if (QualifiesAsPole(function.Y(poles[i].Location), y0 - 5.0 * (y1 - y0), y1 + 5.0 * (y1 - y0))) continue;
        poles.RemoveAt(i);
      }

      return poles.ToArray();
    }

    /// <summary>
    /// Recursive bisection-like search. The interval is split into 32 steps, and indices 0..32 are
    /// read, so ArrayTo must return 33 values. Local extremes and extreme values are marked, and
    /// each marked run is zoomed into until it is too narrow to split.
    /// </summary>
    private static void TryFindPoles(Function function, double x0, double x1, List<Pole> list)
    {
      var x = FloatingPointExtensionMethods.ArrayTo(x0, x1, 32);
      var y = function.YYYY(x);

      // Mark up x-coordinates for detailed subsampling for pole-finding.
      var state = new byte[x.Length];
      state[0] = QualifiesAsPole(y[0]) ? (byte)3 : (byte)0;
      state[32] = QualifiesAsPole(y[32]) ? (byte)3 : (byte)0;
      for (var i = 1; i < 32; i++)
      {
        if (QualifiesAsPole(y[i]))
          state[i] = 3;                else
        if (y[i] > y[i - 1] && y[i] > y[i + 1])
          state[i] = 2; // local maximum, i.e. y[i - 1] < y[i] > y[i + 1]
        else
        if (y[i] < y[i - 1] && y[i] < y[i + 1])
          state[i] = 1; // local minimum, i.e. y[i - 1] > y[i] < y[i + 1]
      }

      var start = 0;
      while (start < state.Length)
      {
        var found = state.FindRange(b => b != 0, start, out var i_start, out var i_end);
        if (!found)
          return; // No poles found in this section.

        start = i_end + 2;
        var x_start = Math.Max(i_start - 1, 0);
        // The run is padded by one neighbour so the sub-search brackets the feature rather than
        // starting on it.
        var x_end = Math.Min(i_end + 1, 32);

        // If the marked range cannot be narrowed down any further,
        // then classify this section from x_start to x_end as "a pole"
        if (FloatingPointExtensionMethods.NumbersBetween(x[x_start], x[x_end]) <= DiscreteAccuracy || x[x_end] - x[x_start] < AbsoluteAccuracy)
        {
          // If the range spans at most DiscreteAccuracy floating point units, then we found ourselves a pole.
          list.Add(new Pole(x[x_start], x[x_end]));
        }
        else
        {
          // Otherwise continue searching at a higher resolution
          if (x_start == 0 && x_end == 32)
          {
            var p2 = new Pole(x[0], x[32]);
            list.Add(p2);
            return;
          }

          TryFindPoles(function, x[x_start], x[x_end], list);
        }
      }
    }
  }
}
