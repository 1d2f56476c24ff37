/*
 * Builds an editor panel for the values of an arbitrary object. Setting Instance rebuilds one
 * control per supported property, and edits in those controls are written back to the object.
 * Properties are read through a PropertyAccessor given int, bool, float, double, string, decimal
 * and colour. Booleans become check boxes, numbers become sliders, colours become colour labels
 * and strings become text areas. Each control's change event routes to an Assign method that tries
 * AttemptSetValue, raises PropertyChanged on success and otherwise restores the control from the
 * property's stored value.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;
using Grasshopper.Special;
using Grasshopper.Types;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Slider;

namespace Grasshopper.UI
{
    public sealed class InstancePropertyListControl : CollapsingFrame
    {
        private object _instance;

        public InstancePropertyListControl(string label, bool folded) : base(label, folded) { }

        public object Instance
        {
            get => _instance;
            set
            {
                // Instances are compared by reference, so reassigning the same object keeps the
                // existing controls.
                if (_instance == value)
                    return;
                _instance = value;
                RebuildUI();
            }
        }

        /// <summary>
        /// Raised only after a control's value is accepted by AttemptSetValue, never when a write
        /// is rejected.
        /// </summary>
        public event EventHandler PropertyChanged;

        private void RebuildUI()
        {
            var instance = _instance;
            // With no object, or no properties of the requested types, the frame is emptied and
            // its height set to 1.
            if (instance == null)
            {
                ReplaceControls();
                Height = 1;
                return;
            }

            var accessor = new PropertyAccessor(instance, typeof(int), typeof(bool), typeof(float), typeof(double), typeof(string), typeof(decimal), typeof(Eto.Drawing.Color));
            if (accessor.Count == 0)
            {
                ReplaceControls();
                Height = 1;
                return;
            }

            var controls = new List<Eto.Forms.Control>();

            // Branches are tested in this order and the first match wins; a property matching none
            // of them gets no control.
            foreach (var prop in accessor.Properties)
            {
                if (prop.Type.IsAssignableFrom(typeof(bool)))
                {
                    var check = new CheckBox
                    {
                        ThreeState = false,
                        Text = prop.Name,
                        Checked = (bool)prop.Value,
                    };

                    check.CheckedChanged += (sender, e) => CheckAssign(check, prop);
                    controls.Add(check);
                }
                else if (prop.Type.IsAssignableFrom(typeof(int)))
                {
                    // A numeric-range attribute on the property, when present, supplies the slider
                    // settings with the current value. Otherwise ints default to UiNumber(0,
                    // value, 0, 100) and the other numeric types to UiNumber(2, value, 0, 10).
                    var number = prop.AttributeNumericRange?.WithValue(Convert.ToDecimal(prop.Value)) ?? new UiNumber(0, (int)prop.Value, 0, 100);
                    controls.Add(CreateSlider(number, prop));
                }
                else if (prop.Type.IsAssignableFrom(typeof(decimal)))
                {
                    var number = prop.AttributeNumericRange?.WithValue((decimal)prop.Value) ?? new UiNumber(2, (decimal)prop.Value, 0, 10);
                    controls.Add(CreateSlider(number, prop));
                }
                else if (prop.Type.IsAssignableFrom(typeof(float)))
                {
                    var number = prop.AttributeNumericRange?.WithValue(Convert.ToDecimal(prop.Value)) ?? new UiNumber(2, Convert.ToDecimal(prop.Value), 0, 10);
                    controls.Add(CreateSlider(number, prop));
                }
                else if (prop.Type.IsAssignableFrom(typeof(double)))
                {
                    var number = prop.AttributeNumericRange?.WithValue(Convert.ToDecimal(prop.Value)) ?? new UiNumber(2, Convert.ToDecimal(prop.Value), 0, 10);
                    controls.Add(CreateSlider(number, prop));
                }
                else if (prop.Type.IsAssignableFrom(typeof(Color)))
                {
                    // Colour and text controls take the frame's width at rebuild time minus its
                    // horizontal padding; this class does not resize them later.
                    var label = new ColourLabel((Eto.Drawing.Color)prop.Value)
                    {
                        Width = Width - Padding.Horizontal,
                        Height = 24
                    };

                    label.ColourChanged += (sender, e) => ColourAssign(label, prop);
                    controls.Add(label);
                }
                else if (prop.Type.IsAssignableFrom(typeof(string)))
                {
                    var area = new TextArea
                    {
                        Width = Width - Padding.Horizontal,
                        Height = 60,
                        Text = (string)prop.Value,
                    };
                    area.TextChanged += (sender, e) => TextAssign(area, prop);
                    controls.Add(area);
                }
            }

            var sliders = new List<SliderControl>();
            foreach (var ctrl in FrameControls)
            {
                if (ctrl is SliderControl s)
                    sliders.Add(s);
            }
            if (sliders.Count > 1)
            {
                for (int i = 1; i < sliders.Count; i++)
                    sliders[0].Slider.Bundle.Associate(sliders[i].Slider);
            }

            ReplaceControls(controls.ToArray());
        }

        /// <summary>
        /// Wraps a UiNumber in a slider labelled with the property name, for example "Radius: {0}",
        /// and routes value changes to SliderAssign.
        /// </summary>
        private SliderControl CreateSlider(UiNumber number, TypeProperty prop)
        {
            var slider = new SliderControl(number)
            {
                Width = Width - Padding.Horizontal,
                Slider = {Format = prop.Name + ": {0}"},
            };
            slider.SliderValueChanged += (sender, args) => SliderAssign(slider, prop);
            return slider;
        }

        /// <summary>
        /// A rejected text is replaced in the area by the string the property actually holds.
        /// </summary>
        private void TextAssign(TextArea text, TypeProperty property)
        {
            string value = text.Text;
            if (property.AttemptSetValue(value))
            {
                PropertyChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            text.Text = (string) property.Value;
        }
        private void CheckAssign(CheckBox check, TypeProperty property)
        {
            // An indeterminate check state carries no bool to write, so it is ignored.
            if (check.Checked == null)
                return;

            bool value = (bool) check.Checked;
            if (property.AttemptSetValue(value))
            {
                PropertyChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            check.Checked = (bool)property.Value;
        }
        private void ColourAssign(ColourLabel label, TypeProperty property)
        {
            // Any plurality state other than Singular is ignored, leaving the property untouched.
            if (label.Values.State != PluralityState.Singular)
                return;

            var value = label.Values.Average;
            if (property.AttemptSetValue(value))
            {
                PropertyChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            // Rejected: show the colour the property actually holds.
            label.Values.Assign((Eto.Drawing.Color) property.Value);

        }
        private void SliderAssign(SliderControl slider, TypeProperty property)
        {
            // As with colours, only a Singular slider state is written.
            if (slider.Values.State != PluralityState.Singular)
                return;

            // The slider value is cast to the runtime type of the property's current value, so an
            // int property receives a truncated number (3.7 becomes 3). Any other type writes
            // nothing.
            object value;
            if (property.Value is int)
                value = (int)slider.Values.Average;
            else if (property.Value is float)
                value = (float)slider.Values.Average;
            else if (property.Value is double)
                value = (double)slider.Values.Average;
            else if (property.Value is decimal)
                value = (decimal)slider.Values.Average;
            else
                return;

            if (property.AttemptSetValue(value))
            {
                PropertyChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            // Rejected: move the slider back to the stored value, converted to decimal.
            slider.Values.Assign(Convert.ToDecimal(property.Value));
        }
    }
}
