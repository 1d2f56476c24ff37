using System;

namespace Grasshopper2.Types.Constraints.Consol
{
  /// <summary>How a solve error is allowed to be judged.</summary>
  internal readonly struct ErrorAllowance : IEquatable<ErrorAllowance>
  {
    /// <summary>
    /// Rejects NaN, infinities and negatives, so InUnits always yields a finite, non-negative
    /// length for a finite scale.
    /// </summary>
    public ErrorAllowance(double value, ErrorUnit unit)
    {
      if (double.IsNaN(value) || double.IsInfinity(value) || value < 0d)
        throw new ArgumentOutOfRangeException(nameof(value), "An error allowance is a finite length or fraction, zero or more.");

      Value = value;
      Unit = unit;
    }

    /// <summary>Not even rounding is allowed (relative 0).</summary>
    public static ErrorAllowance None => Relative(0d);

    /// <summary>A millionth of the sketch size.</summary>
    public static ErrorAllowance Small => Relative(1e-6);

    /// <summary>A hundredth of a percent of the sketch size.</summary>
    public static ErrorAllowance Medium => Relative(1e-4);

    /// <summary>One percent of the sketch size.</summary>
    public static ErrorAllowance Large => Relative(1e-2);

    public static ErrorAllowance Relative(double fraction) => new ErrorAllowance(fraction, ErrorUnit.Relative);

    public static ErrorAllowance Absolute(double units) => new ErrorAllowance(units, ErrorUnit.Absolute);

    /// <summary>The allowance itself: a fraction of the sketch size, or so many Rhino units.</summary>
    public double Value { get; }

    public ErrorUnit Unit { get; }

    /// <summary>The allowance in Rhino units, for a sketch of the given characteristic length.</summary>
    public double InUnits(double scale) => Unit == ErrorUnit.Relative ? Value * scale : Value;

    /// <summary>
    /// Exact comparison of the value: 1e-4 and 1e-4 plus rounding are different allowances.
    /// </summary>
    public bool Equals(ErrorAllowance other) => Value == other.Value && Unit == other.Unit;
    public override bool Equals(object obj) => obj is ErrorAllowance a && Equals(a);
    /// <summary>
    /// Relative(0.01) and Absolute(0.01) share a value but differ in unit, so the unit is mixed
    /// into the hash.
    /// </summary>
    public override int GetHashCode() => Value.GetHashCode() * 397 ^ (int)Unit;
    public static bool operator ==(ErrorAllowance left, ErrorAllowance right) => left.Equals(right);
    public static bool operator !=(ErrorAllowance left, ErrorAllowance right) => !left.Equals(right);

    /// <summary>
    /// Relative values print as percentages: Relative(1e-4) shows as "0.01 %", Absolute(0.5) as
    /// "0.5 units".
    /// </summary>
    public override string ToString() => Unit == ErrorUnit.Relative
      ? string.Format("{0:0.######} %", Value * 100d)
      : string.Format("{0:0.######} units", Value);
  }
}
