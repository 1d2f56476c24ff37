/*
 * Builds an editor for each property of an arbitrary object whose type is int, bool, float,
 * double, string, decimal or Eto Color. Booleans become checkboxes, numbers become bundled
 * sliders, colours become colour labels and strings become text areas. Each control writes back
 * through TypeProperty.AttemptSetValue. On success it raises PropertyChanged; on rejection it
 * restores the control from the property's current value.
 */
using Eto.Forms;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Types;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Slider;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI
{
  public sealed class InstancePropertyListControl : NamedFrame
  {
    private object _instance;

    public InstancePropertyListControl(string label) : base(label)
    {

    }

    public object Instance 
    { 
      get => _instance;
      set 
      {
        // Only a different reference triggers a rebuild.
        if (_instance == value)
        {
          return;
        }

        _instance = value;
        RebuildUi();
      }
    }

    public event EventHandler PropertyChanged;

    private void RebuildUi()
    {
      object instance = _instance;
      // With no instance, or no matching properties, the frame is emptied and collapsed to a
      // height of 1.
      if (instance == null)
      {
        ReplaceControls([]);
        Height = 1;
        return;
      }

      PropertyAccessor accessor = new PropertyAccessor(instance, typeof(int), typeof(bool), typeof(float), typeof(double), typeof(string), typeof(decimal), typeof(global::Eto.Drawing.Color));
      if (accessor.Count == 0)
      {
        ReplaceControls([]);
        Height = 1;
        return;
      }

      var checks = new List<Control>();
      foreach (TypeProperty prop in accessor.Properties)
      {
        // The branches are tested in order, so a property whose type accepts bool becomes a
        // checkbox even if it would also accept one of the later types.
        if (prop.Type.IsAssignableFrom(typeof(bool)))
        {
          var check = new CheckBox { ThreeState = false, Text = prop.Name, Checked = (bool)prop.Value };
          check.CheckedChanged += (sender, e) =>
          {
            CheckAssign(check, prop);
          };

          checks.Add(check);
        }
        else if (prop.Type.IsAssignableFrom(typeof(int)))
        {
          // A range attribute on the property supplies the slider limits with the current value
          // substituted in. Without one, ints default to 0..100 with a first argument of 0, and
          // the other numeric types default to 0..10 with 2.
          UiNumber number = prop.AttributeNumericRange;
          if (number == null)
          {
            number = new UiNumber(0, (int)prop.Value, 0, 100);
          }
          else
          {
            number = number.WithValue((int)prop.Value);
          }

          var slider = CreateSlider(number, prop);
          checks.Add(slider);
        }
        else if (prop.Type.IsAssignableFrom(typeof(decimal)))
        {
          UiNumber number = prop.AttributeNumericRange;
          if (number == null)
          {
            number = new UiNumber(2, (decimal)prop.Value, 0, 10);
          }
          else
          {
            number = number.WithValue((decimal)prop.Value);
          }

          var slider = CreateSlider(number, prop);
          checks.Add(slider);
        }
        else if (prop.Type.IsAssignableFrom(typeof(float)))
        {
          UiNumber number = prop.AttributeNumericRange;
          if (number == null)
          {
            number = new UiNumber(2, (decimal)(float)prop.Value, 0, 10);
          }
          else
          {
            number = number.WithValue((decimal)(float)prop.Value);
          }

          var slider = CreateSlider(number, prop);
          checks.Add(slider);
        }
        else if (prop.Type.IsAssignableFrom(typeof(double)))
        {
          UiNumber number = prop.AttributeNumericRange;
          if (number == null)
          {
            number = new UiNumber(2, (decimal)(double)prop.Value, 0, 10);
          }
          else
          {
            number = number.WithValue((decimal)(double)prop.Value);
          }

          var slider = CreateSlider(number, prop);
          checks.Add(slider);
        }
        else if (prop.Type.IsAssignableFrom(typeof(global::Eto.Drawing.Color)))
        {
          // Sized to the frame's width at rebuild time minus padding. Later resizes do not change
          // it.
          var label = new ColourLabel((global::Eto.Drawing.Color)prop.Value) { Width = Width - Padding.Horizontal, Height = 24 };
          label.ColourChanged += (sender, e) =>
          {
            ColourAssign(label, prop);
          };

          checks.Add(label);
        }
        else if (prop.Type.IsAssignableFrom(typeof(string)))
        {
          var area = new TextArea { Height = 60 };
          area.Width = Width - Padding.Horizontal;
          area.Text = (string)prop.Value;
          area.TextChanged += (sender, e) =>
          {
            TextAssign(area, prop);
          };

          checks.Add(area);
        }
      }

      var sliders = new List<SliderControl>();
      foreach (var control in checks)
      {
        if (control is SliderControl slider)
        {
          sliders.Add(slider);
        }
      }

      // Every slider is associated with the first one's bundle, linking all numeric sliders of the
      // instance.
      if (sliders.Count > 1)
      {
        for (int s = 1; s < sliders.Count; s++)
        {
          sliders[0].Slider.Bundle.Associate(sliders[s].Slider);
        }
      }

      ReplaceControls(checks.ToArray());
    }

    private SliderControl CreateSlider(UiNumber number, TypeProperty prop)
    {
      var slider = new SliderControl(number)
      {
        Width = Width - Padding.Horizontal,
        Slider =
        {
          Format = prop.Name + ": {0}",
        }
      };
      slider.SliderValueChanged += (sender, e) =>
      {
        SliderAssign(slider, prop);
      };
      return slider;
    }

    private void TextAssign(TextArea text, TypeProperty property)
    {
      string value = text.Text;
      if (property.AttemptSetValue(value))
      {
        PropertyChanged?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        // A rejected string puts the property's current text back into the area, which raises
        // TextChanged again with that value.
        text.Text = (string)property.Value;
      }
    }

    private void CheckAssign(CheckBox check, TypeProperty property)
    {
      var value = check.Checked;
      // Checked is nullable. A null value is ignored even though ThreeState is off.
      if (value is not bool b)
      {
        return;
      }

      if (property.AttemptSetValue(b))
      {
        PropertyChanged?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        check.Checked = (bool)property.Value;
      }
    }

    private void ColourAssign(ColourLabel label, TypeProperty property)
    {
      // Only a single, unambiguous colour is written, for example when the label does not hold
      // several colours.
      if (label.Values.State != PluralityState.Singular)
      {
        return;
      }

      var value = label.Values.Average;
      if (property.AttemptSetValue(value))
      {
        PropertyChanged?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        label.Values.Assign((global::Eto.Drawing.Color)property.Value);
      }
    }

    /// <summary>
    /// The slider's decimal is converted to the property's current runtime type. Converting to int
    /// truncates, so 3.7 becomes 3. A property holding null or any other type is left untouched.
    /// </summary>
    private void SliderAssign(SliderControl slider, TypeProperty property)
    {
      if (slider.Values.State != PluralityState.Singular)
      {
        return;
      }

      object value;
      if (property.Value is int)
      {
        value = (int)slider.Values.Average;
      }
      else if (property.Value is float)
      {
        value = (float)slider.Values.Average;
      }
      else if (property.Value is double)
      {
        value = (double)slider.Values.Average;
      }
      else if (property.Value is decimal)
      {
        value = (decimal)slider.Values.Average;
      }
      else
      {
        return;
      }
      
      if (property.AttemptSetValue(value))
      {
        PropertyChanged?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        // A rejected value is reset onto the slider by converting the property's current value
        // back to decimal.
        slider.Values.Assign(Convert.ToDecimal(property.Value));
      }
    }
  }
}
