// Stand-in for the older node editor's SDK: the dialog that edits a number slider's domain,
// accuracy and value. Setup copies the slider into the fields; OK writes them back.
using System;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;

namespace Grasshopper.GUI.Base
{
  public class GH_NumberSliderPopup : Form
  {
    private GH_NumberSlider m_slider;

    public NumericUpDown numLower = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 6 };
    public NumericUpDown numUpper = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 6 };
    public NumericUpDown numRange = new NumericUpDown { Minimum = 0, Maximum = decimal.MaxValue, DecimalPlaces = 6 };
    private readonly NumericUpDown numValue = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 6 };
    private readonly NumericUpDown numDigits = new NumericUpDown { Minimum = 0, Maximum = 12 };

    public GH_NumberSliderPopup()
    {
      Controls.AddRange(new Control[] { numLower, numUpper, numRange, numValue, numDigits });
      numLower.ValueChanged += (s, e) => numRange.Value = Math.Max(0, numUpper.Value - numLower.Value);
      numUpper.ValueChanged += (s, e) => numRange.Value = Math.Max(0, numUpper.Value - numLower.Value);
    }

    public void Setup(GH_NumberSlider slider)
    {
      m_slider = slider;
      numLower.Value = slider.Slider.Minimum;
      numUpper.Value = slider.Slider.Maximum;
      numValue.Value = slider.Slider.Value;
      numDigits.Value = slider.Slider.DecimalPlaces;
    }

    /// <summary>Shows the dialog until it is closed; Result tells whether OK closed it.</summary>
    public void ShowModal() => Result = ShowDialog() == DialogResult.OK;
    public bool Result { get; private set; }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      if (DialogResult == DialogResult.OK && m_slider is object)
      {
        m_slider.Slider.Minimum = numLower.Value;
        m_slider.Slider.Maximum = numUpper.Value;
        m_slider.Slider.DecimalPlaces = (int)numDigits.Value;
        m_slider.Slider.Value = numValue.Value;
      }
      base.OnFormClosed(e);
    }
  }
}
