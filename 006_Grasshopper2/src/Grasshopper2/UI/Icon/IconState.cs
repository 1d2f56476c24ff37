using System;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.Icon {

  /// <summary>Represents an <see cref="IIcon"/> state.</summary>
  public sealed class IconState {
    /// <summary>
    /// Initializes a new instance of the <see cref="IconState"/> class.
    /// </summary>
    /// <param name="name">The type state name.</param>
    /// <param name="minimum">State minimum value.</param>
    /// <param name="maximum">State maximum value.</param>
    /// <param name="value">
    /// Initial state value. This value is the current, as well as the target value.
    /// </param>
    public IconState(string name, double minimum, double maximum, double value) {
      // A null name becomes empty, so IsNameEqual and lookups by name never see a null Name.
      Name = name ?? string.Empty;
      // Swapped bounds are reordered rather than rejected, so (5, 1) gives Minimum 1 and Maximum
      // 5.
      Minimum = Math.Min(minimum, maximum);
      Maximum = Math.Max(minimum, maximum);
      // The initial value is clipped into range, so (0, 1, 3) starts at 1.
      Value = value.Clip(Minimum, Maximum);
      // The animator starts at the same value as Value, so there is no animation until Move is
      // called.
      ValueUx = Value;
    }

    /// <summary>
    /// Gets the state name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// <para>Compares the value for an ordinal, case-sensitive equality.</para>
    /// </summary>
    /// <param name="name">State name to compare against.</param>
    /// <returns>True if the states have the same names; otherwise False.</returns>
    internal bool IsNameEqual(string name) {
      return string.Equals(Name, name, StringComparison.Ordinal);
    }

    /// <summary>
    /// Gets the minimum value for the state. State values are entirely bound by Minimum and 
    /// Maximum values.
    /// </summary>
    /// <seealso cref="Maximum"/>
    public double Minimum { get; }

    /// <summary>
    /// Gets the maximum state value. State values are entirely bound by Minimum and Maximum
    /// values.
    /// </summary>
    /// <seealso cref="Minimum"/>
    public double Maximum { get; }

    /// <summary>
    /// Gets the current state value. State values are entirely bound by Minimum and Maximum values.
    /// The Value of a state is defined as the Value at any given moment.
    /// </summary>
    /// <seealso cref="Minimum"/>
    /// <seealso cref="Maximum"/>
    public double Value { get; private set; }

    /// <summary>
    /// Gets the underlying state animator.
    /// </summary>
    public Animated<double> ValueUx { get; private set; }

    /// <summary>
    /// Called when a state value is altered through motion or through a setter.
    /// </summary>
    public event EventHandler<IconStateEventArgs> Changed;

    /// <summary>
    /// Directly sets the raw <see cref="Value"/> and <see cref="ValueUx"/> underlying animator
    /// to the specified <paramref name="newValue"/>. This change is final and the state will be marked
    /// complete from the get-go.
    /// </summary>
    /// <param name="newValue">The new target value.</param>
    public void Set(double newValue) {
      // The clip happens before the equality test, so setting 7 on a 0..1 state that already rests
      // at 1 changes nothing.
      newValue = newValue.Clip(Minimum, Maximum);

      // Do nothing if already equal.
      if (ValueUx.State == State.Finished) {
        // The early return applies only when the animation has finished; a running animation is
        // always replaced, even if its target equals the new value.
        if (ValueUx.Value1.Equals(newValue)) {
          return;
        }
      }

      Value = newValue;
      // Assigning a plain double replaces the animator, which drops any running motion, so the
      // jump is immediate.
      ValueUx = newValue;

      Changed?.Invoke(this, new IconStateEventArgs(this));
    }

    /// <summary>
    /// Starts an animated change from the <see cref="ValueUx"/>'s current <see cref="Animated{T}.ValueNow"/>
    /// to the specified <paramref name="newValue"/>. It's the same as calling
    /// <see cref="Move(double,Duration)"/> with <see cref="Duration.Normal"/>.
    /// </summary>
    /// <param name="newValue">The new target value.</param>
    /// <see cref="Move(double,Duration)"/>
    public void Move(double newValue) {
      Move(newValue, Duration.Normal);
    }

    /// <summary>
    /// Starts an animated change from the <see cref="ValueUx"/>'s current <see cref="Animated{T}.ValueNow"/>
    /// to the specified <paramref name="newValue"/>. It's the same as calling
    /// <see cref="Move(double,Duration,Motion)"/> with specified <paramref name="duration"/>
    /// and the current motion of <see cref="ValueUx"/>.
    /// </summary>
    /// <param name="newValue">The new target value.</param>
    /// <param name="duration">The new motion duration.</param>
    /// <see cref="Move(double,Duration,Motion)"/>
    public void Move(double newValue, Duration duration) {
      // The motion of the current animator is kept, so only the duration differs from what was
      // used last time.
      Move(newValue, duration, ValueUx.Motion);
    }

    /// <summary>
    /// Starts an animated change from the <see cref="ValueUx"/>'s current <see cref="Animated{T}.ValueNow"/>
    /// to the specified <paramref name="newValue"/>.
    /// </summary>
    /// <param name="newValue">The new target value.</param>
    /// <param name="duration">The new motion duration.</param>
    /// <param name="motion">The new motion.</param>
    public void Move(double newValue, Duration duration, Motion motion) {
      // Clipping first means a request outside the range animates only to the nearest bound.
      newValue = newValue.Clip(Minimum, Maximum);

      // Moving to the same value is meaningless.
      if (ValueUx.Value1.Equals(newValue)) {
        // The comparison is against the current target (Value1), not the value on screen, so
        // asking for the target again does not restart the animation.
        return;
      }

      // Chain starts from wherever the current animation is, so retargeting midway does not jump.
      ValueUx = ValueUx.Chain(newValue, duration, motion);
      // Value only follows the animator right away if the chained animation is already finished;
      // otherwise it stays put until Solve runs.
      if (ValueUx.State == State.Finished) {
        Value = ValueUx.ValueNow;
      }

      // Changed fires when the target changes, even though Value itself may not have changed yet.
      Changed?.Invoke(this, new IconStateEventArgs(this));
    }

    /// <summary>
    /// Advances the raw <see cref="Value"/> internal animator and the state's underlying
    /// <see cref="ValueUx"/> animator one step using time progression. It is an error to call
    /// this method with inconsistent values.
    /// </summary>
    /// <param name="control">The owning flex control.</param>
    public void Solve(IFlexControl control) {
      // A finished animation will not change any value.
      if (ValueUx.State == State.Finished) {
        return;
      }

      // Each call moves the animation one time step forward; Changed fires on every step until the
      // state is Finished.
      double animateValue = control.Animate(ValueUx);
      Value = animateValue;

      Changed?.Invoke(this, new IconStateEventArgs(this));
    }

    /// <summary>
    /// Advances the raw <see cref="Value"/> internal animator and the state's underlying
    /// <see cref="ValueUx"/> animator one step using time progression. It is an error to call
    /// this method with inconsistent values.
    /// </summary>
    /// <param name="context">Draw time context.</param>
    public void Solve(Context context) {
      // A finished animation will not change any value.
      if (ValueUx.State == State.Finished) {
        return;
      }

      // Does the same as the flex-control overload, but takes its time step from the draw context.
      Value = context.Animate(ValueUx);

      Changed?.Invoke(this, new IconStateEventArgs(this));
    }
  }
}
