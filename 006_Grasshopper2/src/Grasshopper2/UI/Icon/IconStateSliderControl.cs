/*
 * Shows one slider per named state of an icon, rebuilding the set whenever a different icon is
 * assigned. Every slider is bundled with the first one. Moving a slider writes the value back to
 * the icon state of the same name and raises PropertyChanged.
 */
using Grasshopper2.Eto.Forms;
using Grasshopper2.UI.Slider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.UI.Icon
{
  public sealed class IconStateSliderControl : NamedFrame
  {
    private IIcon _icon;
    private readonly List<string> _stateNames = new List<string>();
    private readonly List<SliderControl> _stateSliders = new List<SliderControl>();

    public IconStateSliderControl(string label) : base(label)
    {

    }

    public event EventHandler PropertyChanged;

    public IIcon Icon 
    { 
      get => _icon;
      set 
      {
        // Only a different reference triggers a rebuild, so reassigning the same icon keeps the
        // existing sliders.
        if (_icon == value)
        {
          return;
        }

        _icon = value;
        RebuildUi();
      }
    }

    /// <summary>
    /// Both lists are emptied first, so when there are no states, ReplaceControls receives an empty
    /// array and removes the old sliders.
    /// </summary>
    private void RebuildUi()
    {
      _stateNames.Clear();
      _stateSliders.Clear();
      IIcon icon = Icon;
      if (icon?.States == null)
      {
        ReplaceControls(_stateSliders.ToArray());
        return;
      }

      _stateNames.AddRange(icon.States.Select(state => state.Name));

      if (_stateNames.Count == 0)
      {
        ReplaceControls(_stateSliders.ToArray());
        return;
      }

      SliderControl slider = null;
      foreach (string name in _stateNames)
      {
        IconState state = icon.FindState(name);
        if (state == null)
        {
          // Each name came from icon.States, so a failed lookup means the icon's name lookup
          // disagrees with its own state list. That is treated as an error rather than skipped.
          throw new NullReferenceException("No icon state associated with: " + name);
        }

        double min = state.Minimum;
        double max = state.Maximum;
        double val = state.Value;

        // The slider starts at the state's current value within its own minimum and maximum,
        // converted from double to decimal.
        UiNumber number = new UiNumber(3, (decimal)val, (decimal)min, (decimal)max);

        SliderControl control = new SliderControl(number) { Height = 24 };
        control.Slider.Format = name + ": {0}";
        control.SliderValueChanged += (sender, e) =>
        {
          SliderAssign(control, name);
        };

        if (slider == null)
        {
          slider = control;
        }
        else
        {
          // Later sliders are associated with the first one's bundle, which links all the sliders
          // in this panel.
          slider.Slider.Bundle.Associate(control.Slider);
        }

        _stateSliders.Add(control);
      }

      ReplaceControls(_stateSliders.ToArray());
    }

    /// <summary>
    /// The write happens only when the slider reports a singular value and the state still exists.
    /// An unchanged value is ignored, so re-applying the same number raises no PropertyChanged.
    /// </summary>
    private void SliderAssign(SliderControl slider, string stateName)
    {
      if (slider.Values.State != PluralityState.Singular)
      {
        return;
      }

      IIcon icon = Icon;
      if (icon == null)
      {
        return;
      }

      IconState state = icon.FindState(stateName);
      if (state == null)
      {
        return;
      }

      double stateVal = state.Value;
      double sliderVal = (double)slider.Values.Average;
      if (stateVal.Equals(sliderVal))
      {
        return;
      }

      state.Set(sliderVal);

      PropertyChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
