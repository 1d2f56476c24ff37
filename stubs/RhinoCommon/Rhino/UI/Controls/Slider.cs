// Stand-in for the host SDK: Rhino.UI.Controls.Slider, a slider drawn by the host with one or two values;
// here an Eto Drawable that keeps its range and first value and raises PropertyChanged when the value changes.
// Internal (seen by part 043 only, through InternalsVisibleTo): in the host it comes with the UI assembly,
// and parts that import both Eto.Forms and Rhino.UI.Controls without it (013) mean Eto's Slider.
using System.ComponentModel;
using Eto.Forms;

namespace Rhino.UI.Controls
{
  internal class Slider : Drawable, INotifyPropertyChanged
  {
    double m_min, m_max = 1.0;
    double? m_value1;

    public Slider(Control parent) { }
    public Slider(Control parent, bool vertical) { }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool AllowValuesToCrossRange { get; set; }
    public bool AllowValuesToCrossMinRange { get; set; }
    public bool AllowValuesToCrossMaxRange { get; set; }
    public bool MultipleValues { get; set; }
    public int Decimals { get; set; }
    public bool DrawTextLabels { get; set; }

    public void SetMinMax(double min, double max)
    {
      m_min = min;
      m_max = max;
    }

    /// <summary>The first value; kept inside the range on the sides that may not be crossed.</summary>
    public double? Value1
    {
      get => m_value1;
      set
      {
        var v = value;
        if (v.HasValue && !(AllowValuesToCrossRange && AllowValuesToCrossMinRange) && v.Value < m_min)
          v = m_min;
        if (v.HasValue && !(AllowValuesToCrossRange && AllowValuesToCrossMaxRange) && v.Value > m_max)
          v = m_max;
        if (v == m_value1)
          return;
        m_value1 = v;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value1)));
      }
    }
  }
}
