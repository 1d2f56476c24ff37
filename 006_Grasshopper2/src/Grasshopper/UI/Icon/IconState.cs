using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Slider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.UI.Icon
{
  /// <summary>
  /// Represents a state of an icon.
  /// </summary>
  public sealed class IconState
  {
    #region Members

    /// <summary>
    /// Initializes a new instance of the <see cref="IconState"/> class.
    /// </summary>
    /// <param name="name">Name of the state.</param>
    /// <param name="minimum">Minimum value (lower bound).</param>
    /// <param name="maximum">Maximum value (upper bound).</param>
    /// <param name="value">Activation value.</param>
    public IconState(string name, double minimum, double maximum, double value)
    {
      Name = name ?? string.Empty;

      // Swapped bounds are reordered rather than rejected, so (5, 1) becomes Minimum 1 and Maximum
      // 5.
      Minimum = Math.Min(minimum, maximum);
      Maximum = Math.Max(minimum, maximum);
      // The initial value is forced into range, so a value of 9 with bounds 1..5 starts at 5.
      Value = value.Clip(Minimum, Maximum);

      // The animation starts at rest on the clipped value, so Solve does nothing until Move or Set
      // is called.
      ValueUx = Value;
    }

    /// <summary>
    /// Name of the icon state.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Ordinal comparison, so state names differ by case and culture has no effect.
    /// </summary>
    internal bool IsNameEqual(string name) => string.Equals(Name, name, StringComparison.Ordinal);

    /// <summary>
    /// Minimum activation value (lower bound).
    /// </summary>
    public double Minimum { get; }

    /// <summary>
    /// Maximum activation value (upper bound).
    /// </summary>
    public double Maximum { get; }

    /// <summary>
    /// State activation value.
    /// </summary>
    public double Value { get; private set; }

    /// <summary>
    /// State activation UX value.
    /// </summary>
    public Animated<double> ValueUx { get; private set; }

    /// <summary>
    /// Event fired whenever the icon state activation changes.
    /// </summary>
    public event EventHandler<IconStateEventArgs> Changed;

    /// <summary>
    /// Sets the state activation value to a new value.
    /// This immediately changes the underlying value.
    /// </summary>
    public void Set(double newValue)
    {
      // Clip before comparing, so an out-of-range request equal to the bound after clipping counts
      // as no change.
      newValue = newValue.Clip(Minimum, Maximum);

      // Special case, if we're already there and not
      // animating, don't do anything.
      if (ValueUx.State == State.Finished)
      {
        // An animation still in progress toward this same target is not skipped; it is cut short
        // by snapping to the value below.
        if (ValueUx.Value1.Equals(newValue))
          return;
      }

      Value = newValue;
      // Assigning a plain double replaces any running animation with a finished one at the new
      // value.
      ValueUx = newValue;

      // Fire event.
      Changed?.Invoke(this, new IconStateEventArgs(this));
    }

    /// <summary>
    /// Moves the state to a new activation value.
    /// This immediately updates the underlying value to be
    /// the new value. Call <see cref="Solve"/> to retrieve
    /// the animated activation value.
    /// Uses default duration and motion settings.
    /// </summary>
    public void Move(double newValue) => Move(newValue, Duration.Normal);

    /// <summary>
    /// Moves the state to a new activation value.
    /// This immediately updates the underlying value to be
    /// the new value. Call <see cref="Solve"/> to retrieve
    /// the animated activation value.
    /// Uses the current motion settings.
    /// </summary>
    public void Move(double newValue, Duration duration) => Move(newValue, duration, ValueUx.Motion);

    /// <summary>
    /// Moves the state to a new activation value.
    /// This immediately updates the underlying value to be
    /// the new value. Call <see cref="Solve"/> to retrieve
    /// the animated activation value.
    /// </summary>
    public void Move(double newValue, Duration duration, Motion motion)
    {
      // Like Set, Value is updated here at once; Solve then follows the animation.
      newValue = newValue.Clip(Minimum, Maximum);

      // Check if the object is actually moving or not!
      // If not, we don't need to do anything.
      if (ValueUx.Value1.Equals(newValue))
        return;

      // Chain continues from the current animation rather than restarting it, so retargeting
      // mid-move stays smooth.
      Value = newValue;
      ValueUx = ValueUx.Chain(newValue, duration, motion);

      // Fire event.
      Changed?.Invoke(this, new IconStateEventArgs(this));
    }

    /// <summary>
    /// Solves the value of the activation value.
    /// </summary>
    public void Solve(IFlexControl control)
    {
      // Once finished, no further Changed events fire from Solve, which keeps idle redraws from
      // looping.
      if (ValueUx.State == State.Finished)
        return;

      // The control drives the animation clock; every call during an animation raises Changed,
      // even if the value is unchanged.
      double value = control.Animate(ValueUx);
      Value = value;

      // Fire event.
      Changed?.Invoke(this, new IconStateEventArgs(this));
    }

    #endregion Members
  }

  /// <summary>
  /// A collapsing frame with sliders for editing icon states.
  /// </summary>
  public sealed class IconStateSliderControl : CollapsingFrame
  {
    #region Members

    private IIcon _icon;

    /// <summary>
    /// Icon to use as custom UI.
    /// </summary>
    public IIcon Icon
    {
      get { return _icon; }
      set
      {
        // Assigning the same icon again keeps the existing sliders instead of rebuilding them.
        if (ReferenceEquals(_icon, value))
          return;

        _icon = value;
        RebuildUi();
      }
    }

    private readonly List<string> _stateNames = new List<string>();
    private readonly List<SliderControl> _stateSliders = new List<SliderControl>();

    /// <summary>
    /// Fires whenever any of the icon state values have changed.
    /// </summary>
    public event EventHandler PropertyChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="IconStateSliderControl"/> class.
    /// </summary>
    /// <param name="label">Label of the frame.</param>
    /// <param name="folded">Whether the property is initially folded or not.</param>
    public IconStateSliderControl(string label, bool folded) : base(label, folded)
    {
    }

    private void RebuildUi()
    {
      // Both lists are cleared first, so a null icon or an icon with no states leaves the lists
      // empty.
      _stateNames.Clear();
      _stateSliders.Clear();

      var icon = Icon;
      if (icon?.States is null)
      {
        ReplaceControls();
        return;
      }

      // States are snapshotted by name; later lookups go through FindState, so names must be
      // unique for each slider to reach its own state.
      _stateNames.AddRange(icon.States.ToArray().Convert(s => s.Name));
      if (_stateNames.Count == 0)
      {
        ReplaceControls();
        return;
      }

      SliderControl g = null;
      foreach (var name in _stateNames)
      {
        var s = icon.FindState(name);
        // A state enumerated a moment ago but not found by name means States and FindState
        // disagree.
        if (s is null)
          throw new NullReferenceException("No icon state associated with: " + name);

        var min = (decimal)s.Minimum;
        var max = (decimal)s.Maximum;
        var val = (decimal)s.Value;

        // Three decimal places; the double bounds are cast to decimal, which throws for values
        // outside the decimal range.
        var number = new UiNumber(3, val, min, max);
        var c = new SliderControl(number) { Height = 24, Slider = { Format = name + ": {0}" } };

        // Captures this slider and name; each handler writes to exactly one state.
        c.SliderValueChanged += (sender, e) => SliderAssign(c, name);

        // The first slider is the anchor, and every later slider joins its bundle.
        if (g is null)
          g = c;
        else
          g.Slider.Bundle.Associate(c.Slider);

        _stateSliders.Add(c);
      }

      var controls = _stateSliders.ToArray();
      ReplaceControls(controls);
    }

    private void SliderAssign(SliderControl slider, string stateName)
    {
      // We don't care about aggregates.
      if (slider.Values.State != PluralityState.Singular)
        return;

      var icon = Icon;
      if (icon is null)
        return;

      var state = icon.FindState(stateName);
      if (state is null)
        return;

      double oldValue = state.Value;
      double newValue = slider.Values.Average;

      // Exact equality; an unchanged value neither sets the state nor notifies the owner.
      if (oldValue.Equals(newValue))
        return;

      // Set, not Move, so the icon jumps to the slider value without animating.
      state.Set(newValue);

      // Signal the owner.
      PropertyChanged?.Invoke(this, EventArgs.Empty);
    }

    #endregion Members
  }
}
