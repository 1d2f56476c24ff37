using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Slider
{
  /// <summary>
  /// Represents a single segment in an array of <see cref="NonLinearTick"/>s.
  /// </summary>
  public struct NonLinearTick
  {
    /// <summary>
    /// Create a new <see cref="NonLinearTick"/> using an intermediary discrete value.
    /// Both <paramref name="tick"/> and <paramref name="value"/> must monotopically increase along a <see cref="NonLinearTicks"/>'s domain and interval.
    /// </summary>
    /// <param name="tick"></param>
    /// <param name="value"></param>
    /// <param name="decimals"></param>
    public NonLinearTick(long tick, decimal value, int decimals = -1)
    {
      // Only negative ticks are rejected here; ordering against other ticks is checked by
      // NonLinearTicks.
      if (tick < 0)
        throw new ArgumentException("Ticks may never be negative.");

      LinearTick = tick;
      Value = value;
      // Decimals are limited to -1 through 12, where -1 means no rounding; values outside are
      // clamped, not rejected.
      Decimals = decimals.Clip(-1, 12);
    }
    /// <summary>
    /// The linear tick representing this non-linear transition point.
    /// This value must be strictly increasing monotonically.
    /// </summary>
    public long LinearTick { get; }
    /// <summary>
    /// The non-linear value that should map to the <see cref="LinearTick"/>.
    /// This value must be strictly increasing monotonically.
    /// </summary>
    public decimal Value { get; }
    /// <summary>
    /// Optional decimal number override, if lower than given overall.
    /// Set -1 to ignore.
    /// </summary>
    public int Decimals { get; }
  }

}
