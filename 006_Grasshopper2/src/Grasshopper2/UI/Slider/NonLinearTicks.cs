using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Slider
{
  /// <summary>
  /// Represents a set of connected line segments that describe how the domain on a
  /// slider should progress and interpolate between selected values.
  /// </summary>
  public class NonLinearTicks
  {
    private readonly NonLinearTick[] _ticks;

    /// <summary>
    /// Creates a new instance of <see cref="NonLinearTicks"/> from an ordered array of <see cref="NonLinearTick"/>s.
    /// </summary>
    /// <param name="ticks">The array of tick transition points. Each subsequent point must be increasing and cannot be null.</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public NonLinearTicks(params NonLinearTick[] ticks)
    {
      // A null or empty array is reported as a null argument.
      if (ticks.IsNullOrEmpty())
        throw new ArgumentNullException(nameof(ticks));

      if (ticks.Length < 2)
        throw new ArgumentException($"The {nameof(ticks)} array must contain at least two ticks.");

      // Tick zero must be the first transition, so every tick from zero up has a segment on both
      // mapping directions.
      if (ticks[0].LinearTick != 0)
        throw new ArgumentException("The linear tick index of the left-most " +
          "non-linear tick must be zero.");

      // Strictly increasing ticks keep interpolation from dividing by zero, and let Prev and Next
      // scan the array in order.
      for (int i = 1; i < ticks.Length; i++)
        if (ticks[i].LinearTick <= ticks[i - 1].LinearTick)
          throw new ArgumentException("The linear ticks must be strictly increasing.");

      // Strictly increasing values let Map(decimal) divide by the value difference and keep the
      // mapping invertible.
      for (int i = 1; i < ticks.Length; i++)
        if (ticks[i].Value <= ticks[i - 1].Value)
          throw new ArgumentException("The non-linear values must be strictly increasing.");

      _ticks = ticks;
    }

    /// <summary>
    /// Number of <see cref="NonLinearTick"/>s in this set of ticks.
    /// </summary>
    public int Count => _ticks.Length;
    /// <summary>
    /// Minimum value that resolves to tick 0.
    /// </summary>
    public decimal MinValue => _ticks[0].Value;
    /// <summary>
    /// Maximum value that resolves to the last tick.
    /// </summary>
    public decimal MaxValue => _ticks[_ticks.Length - 1].Value;
    /// <summary>
    /// Maximum linear tick index.
    /// </summary>
    public long MaximumTick => _ticks[_ticks.Length - 1].LinearTick;
    /// <summary>
    /// Retrieves the <see cref="NonLinearTick"/> located at the given index in the array of sorted ticks.
    /// </summary>
    /// <param name="index">The index of the tick within this set.</param>
    public NonLinearTick this[int index]
    {
      [System.Diagnostics.Contracts.Pure]
      get { return _ticks[index]; }
    }

    /// <summary>
    /// Gets the <see cref="NonLinearTick"/> with the greatest <see cref="NonLinearTick.LinearTick"/> value that is less than or equal to the specified value.
    /// </summary>
    /// <param name="tick">The indicated value for which to find the greatest preceding value.</param>
    /// <returns>
    /// The nearest <see cref="NonLinearTick"/> item with a <see cref="NonLinearTick.LinearTick"/> that is less
    /// than or equal to the indicated <paramref name="tick"/>; otherwise, the first <see cref="NonLinearTick"/>
    /// in the collection.
    /// </returns>
    public NonLinearTick Prev(long tick)
    {
      for (int j = _ticks.Length - 1; j >= 0; --j)
      {
        // Scanning from the end returns the last tick at or below the input; inputs below all
        // ticks fall back to the first one.
        if (_ticks[j].LinearTick <= tick)
          return _ticks[j];
      }
      return _ticks[0];
    }
    /// <summary>
    /// Gets the <see cref="NonLinearTick"/> with the greatest <see cref="NonLinearTick.Value"/> that is less than or equal to the specified value.
    /// </summary>
    /// <param name="value">The indicated value for which to find the greatest preceding value.</param>
    /// <returns>
    /// The nearest <see cref="NonLinearTick"/> item with a <see cref="NonLinearTick.Value"/> that is less
    /// than or equal to the indicated <paramref name="value"/>; otherwise, the first <see cref="NonLinearTick"/>
    /// in the collection.
    /// </returns>
    public NonLinearTick Prev(decimal value)
    {
      for (int j = _ticks.Length - 1; j >= 0; --j)
      {
        if (_ticks[j].Value <= value)
          return _ticks[j];
      }
      return _ticks[0];
    }
    /// <summary>
    /// Gets the <see cref="NonLinearTick"/> with the smallest <see cref="NonLinearTick.LinearTick"/> value that is greater than or equal to the specified value.
    /// </summary>
    /// <param name="tick">The indicated value for which to find the smallest subsequent value.</param>
    /// <returns>
    /// The nearest <see cref="NonLinearTick"/> item with a <see cref="NonLinearTick.LinearTick"/> that is greater
    /// than or equal to the indicated <paramref name="tick"/>; otherwise, the first
    /// <see cref="NonLinearTick"/> in the collection.
    /// </returns>
    public NonLinearTick Next(long tick)
    {
      for (int j = 0; j < _ticks.Length; ++j)
      {
        // An input past the last tick finds no match and returns the first tick, not the last.
        if (_ticks[j].LinearTick >= tick)
          return _ticks[j];
      }
      return _ticks[0];
    }
    /// <summary>
    /// Gets the <see cref="NonLinearTick"/> with the smallest <see cref="NonLinearTick.Value"/> that is greater than or equal to the specified value.
    /// </summary>
    /// <param name="value">The indicated value for which to find the smallest subsequent value.</param>
    /// <returns>
    /// The nearest <see cref="NonLinearTick"/> item with a <see cref="NonLinearTick.Value"/> that is greater
    /// than or equal to the indicated <paramref name="value"/>; otherwise, the first
    /// <see cref="NonLinearTick"/> in the collection.
    /// </returns>
    public NonLinearTick Next(decimal value)
    {
      for (int j = 0; j < _ticks.Length; ++j)
      {
        if (_ticks[j].Value >= value)
          return _ticks[j];
      }
      return _ticks[0];
    }

    /// <summary>
    /// Approximates the resultant non-linear value at the given tick index given the continuous
    /// line segment attributes of this collection of <see cref="NonLinearTick"/>s.
    /// </summary>
    /// <param name="tick">The linear index position to approximate the non-linear value at.</param>
    public UiNumber Map(long tick)
    {
      var prev = Prev(tick);
      // An exact hit, or a tick below the first, returns the stored value with that tick's own
      // decimals, with no interpolation or rounding.
      if (prev.LinearTick >= tick)
        return new UiNumber(prev.Decimals, prev.Value, MinValue, MaxValue);

      var next = Next(tick);
      if (next.LinearTick == tick)
        return new UiNumber(next.Decimals, next.Value, MinValue, MaxValue);

      // Interpolate between `prev` and `next` to find the new value.
      decimal m = (next.Value - prev.Value) / (next.LinearTick - prev.LinearTick);
      decimal y = prev.Value + m * (tick - prev.LinearTick);

      // Rounding uses the left tick's decimals, and its setting is also reported with the
      // interpolated value.
      if (prev.Decimals >= 0)
        y = decimal.Round(y, prev.Decimals);
      return new UiNumber(prev.Decimals, y, MinValue, MaxValue);
    }
    /// <summary>
    /// Approximates the resultant non-linear index at the given linear value given the continuous
    /// line segment attributes of this collection of <see cref="NonLinearTick"/>s.
    /// </summary>
    /// <param name="value">The non-linear value.</param>
    public long Map(decimal value)
    {
      var prev = Prev(value);
      if (prev.Value >= value)
        return prev.LinearTick;

      var next = Next(value);
      if (next.Value == value)
        return next.LinearTick;

      // Interpolate between `prev` and `next` to find the new index.
      var m = ((value - prev.Value) / (next.Value - prev.Value)) * (next.LinearTick - prev.LinearTick);
      return prev.LinearTick + (long)m;
    }
  }
}
