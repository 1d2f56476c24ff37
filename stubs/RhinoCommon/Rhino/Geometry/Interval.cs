// Stand-in for the host SDK: Rhino.Geometry.Interval (a pair of numbers, e.g. a curve domain).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
  /// <summary>
  /// Stores two numbers, T0 and T1, without keeping them in order, so Min, Max and
  /// IncludesParameter sort them when called while Length stays signed. Normalized mapping is
  /// linear: on (10,20), ParameterAt(0.25) gives 12.5 and NormalizedParameterAt(12.5) gives back
  /// 0.25. A singleton interval maps only its own value to 0 and every other value to Unset.
  /// FromIntersection gives Unset for an invalid input or an empty overlap.
  /// </summary>
  [Serializable]
  public struct Interval : IEquatable<Interval>, IComparable<Interval>, IComparable
  {
    double m_t0, m_t1;

    public Interval(double t0, double t1) { m_t0 = t0; m_t1 = t1; }
    public Interval(Interval other) { m_t0 = other.m_t0; m_t1 = other.m_t1; }

    public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double T0 { get => m_t0; set => m_t0 = value; }
    public double T1 { get => m_t1; set => m_t1 = value; }
    public double this[int index]
    {
      get { switch (index) { case 0: return m_t0; case 1: return m_t1; } throw new IndexOutOfRangeException(); }
      set { switch (index) { case 0: m_t0 = value; break; case 1: m_t1 = value; break; default: throw new IndexOutOfRangeException(); } }
    }

    public double Min => m_t0 <= m_t1 ? m_t0 : m_t1;
    public double Max => m_t0 <= m_t1 ? m_t1 : m_t0;
    public double Mid => Math.Abs(m_t0 - m_t1) <= RhinoMath.ZeroTolerance ? m_t0 : 0.5 * (m_t0 + m_t1);
    public double Length => m_t1 - m_t0;
    public bool IsValid => RhinoMath.IsValidDouble(m_t0) && RhinoMath.IsValidDouble(m_t1);
    public bool IsSingleton => IsValid && m_t1 == m_t0;
    public bool IsIncreasing => IsValid && m_t0 < m_t1;
    public bool IsDecreasing => IsValid && m_t0 > m_t1;

    /// <summary>The value at normalized parameter t (0 gives T0, 1 gives T1).</summary>
    public double ParameterAt(double normalizedParameter)
      => RhinoMath.IsValidDouble(normalizedParameter) ? (1.0 - normalizedParameter) * m_t0 + normalizedParameter * m_t1 : RhinoMath.UnsetValue;

    public Interval ParameterIntervalAt(Interval normalizedInterval)
      => new Interval(ParameterAt(normalizedInterval.T0), ParameterAt(normalizedInterval.T1));

    /// <summary>The normalized parameter of a value (T0 gives 0, T1 gives 1).</summary>
    public double NormalizedParameterAt(double intervalParameter)
    {
      if (!RhinoMath.IsValidDouble(intervalParameter)) return RhinoMath.UnsetValue;
      if (m_t0 == m_t1) return intervalParameter == m_t0 ? 0.0 : RhinoMath.UnsetValue;
      return (intervalParameter - m_t0) / (m_t1 - m_t0);
    }

    public Interval NormalizedIntervalAt(Interval intervalParameter)
      => new Interval(NormalizedParameterAt(intervalParameter.T0), NormalizedParameterAt(intervalParameter.T1));

    public bool IncludesParameter(double t) => IncludesParameter(t, false);
    public bool IncludesParameter(double t, bool strict)
    {
      if (!RhinoMath.IsValidDouble(t)) return false;
      return strict ? Min < t && t < Max : Min <= t && t <= Max;
    }

    public void MakeIncreasing() { if (IsDecreasing) Swap(); }
    public void Swap() { double t = m_t0; m_t0 = m_t1; m_t1 = t; }
    public void Reverse() { double t = m_t0; m_t0 = -m_t1; m_t1 = -t; }

    public void Grow(double value)
    {
      if (!RhinoMath.IsValidDouble(value)) return;
      if (IsDecreasing) Swap();
      if (m_t0 > value) m_t0 = value;
      if (m_t1 < value) m_t1 = value;
    }

    public static Interval FromIntersection(Interval a, Interval b)
    {
      if (!a.IsValid || !b.IsValid) return Unset;
      double t0 = Math.Max(a.Min, b.Min), t1 = Math.Min(a.Max, b.Max);
      return t0 <= t1 ? new Interval(t0, t1) : Unset;
    }

    public static Interval FromUnion(Interval a, Interval b)
    {
      if (!a.IsValid) return b;
      if (!b.IsValid) return a;
      return new Interval(Math.Min(a.Min, b.Min), Math.Max(a.Max, b.Max));
    }

    public bool EpsilonEquals(Interval other, double epsilon)
      => RhinoMath.EpsilonEquals(m_t0, other.m_t0, epsilon) && RhinoMath.EpsilonEquals(m_t1, other.m_t1, epsilon);

    public static Interval operator +(Interval interval, double number) => new Interval(interval.m_t0 + number, interval.m_t1 + number);
    public static Interval operator +(double number, Interval interval) => interval + number;
    public static Interval operator -(Interval interval, double number) => new Interval(interval.m_t0 - number, interval.m_t1 - number);
    public static Interval operator -(double number, Interval interval) => new Interval(number - interval.m_t0, number - interval.m_t1);
    public static Interval operator *(Interval interval, double number) => new Interval(interval.m_t0 * number, interval.m_t1 * number);
    public static Interval operator *(double number, Interval interval) => interval * number;
    public static bool operator ==(Interval a, Interval b) => a.m_t0 == b.m_t0 && a.m_t1 == b.m_t1;
    public static bool operator !=(Interval a, Interval b) => !(a == b);
    public static bool operator <(Interval a, Interval b) => a.CompareTo(b) < 0;
    public static bool operator >(Interval a, Interval b) => a.CompareTo(b) > 0;
    public static bool operator <=(Interval a, Interval b) => a.CompareTo(b) <= 0;
    public static bool operator >=(Interval a, Interval b) => a.CompareTo(b) >= 0;

    public int CompareTo(Interval other)
    {
      if (m_t0 < other.m_t0) return -1; if (m_t0 > other.m_t0) return 1;
      if (m_t1 < other.m_t1) return -1; if (m_t1 > other.m_t1) return 1;
      return 0;
    }
    int IComparable.CompareTo(object obj) => obj is Interval i ? CompareTo(i) : throw new ArgumentException("Input must be of type Interval", nameof(obj));

    public bool Equals(Interval other) => this == other;
    public override bool Equals(object obj) => obj is Interval i && this == i;
    public override int GetHashCode() => m_t0.GetHashCode() ^ m_t1.GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", m_t0, m_t1);
  }
}
