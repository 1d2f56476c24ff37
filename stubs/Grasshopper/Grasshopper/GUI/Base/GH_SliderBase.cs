// Stand-in for the older node editor's SDK: a number slider control: a domain, a value kept inside
// it at the slider's accuracy, a rail inside the padded bounds and a grip at the value. Dragging the
// grip along the rail sets the value. Nothing is drawn.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
#if WINFORMS
using System.Windows.Forms;
#endif

namespace Grasshopper.GUI.Base
{
  public class GH_SliderBase
  {
    public delegate void TextInputHandler(GH_SliderBase slider, string text);

    private decimal m_value;
    private bool m_dragging;

    public GH_SliderBase() { }

    public decimal Minimum { get; set; }
    public decimal Maximum { get; set; } = 1m;
    public int DecimalPlaces { get; set; } = 3;
    public GH_SliderAccuracy Type { get; set; }
    public decimal SnapDistance { get; set; }
    public string FormatMask { get; set; }
    public Font Font { get; set; }
    public Rectangle Bounds { get; set; }
#if WINFORMS
    public Padding Padding { get; set; }
#endif
    public bool DrawControlBorder { get; set; } = true;
    public bool DrawControlShadows { get; set; } = true;
    public bool DrawControlBackground { get; set; } = true;
    public int TickCount { get; set; }
    public int TickFrequency { get; set; }
    public GH_SliderTickDisplay TickDisplay { get; set; }
    public GH_SliderRailDisplay RailDisplay { get; set; }
    public GH_SliderGripDisplay GripDisplay { get; set; }
    public Color RailDarkColour { get; set; }
    public Color GripTopColour { get; set; }
    public Color GripBottomColour { get; set; }
    public Color GripEdgeColour { get; set; }
    public Color TextColour { get; set; }
    public TextInputHandler TextInputHandlerDelegate { get; set; }

    public event EventHandler<GH_SliderEventArgs> ValueChanged;

    public decimal Value
    {
      get => m_value;
      set
      {
        if (m_value == value)
          return;
        m_value = value;
        ValueChanged?.Invoke(this, new GH_SliderEventArgs(this));
      }
    }

    /// <summary>
    /// The part of the bounds inside the padding.
    /// </summary>
#if WINFORMS
    public Rectangle Rail => new Rectangle(Bounds.Left + Padding.Left, Bounds.Top + Padding.Top, Math.Max(0, Bounds.Width - Padding.Horizontal), Math.Max(0, Bounds.Height - Padding.Vertical));
#else
    public Rectangle Rail => Bounds; // no Windows Forms padding here
#endif

    /// <summary>
    /// A square the height of the rail, centred on the value's place along the rail.
    /// </summary>
    public RectangleF Grip
    {
      get
      {
        var rail = Rail;
        float t = Maximum == Minimum ? 0f : (float)((m_value - Minimum) / (Maximum - Minimum));
        float x = rail.Left + t * rail.Width;
        return new RectangleF(x - 0.5f * rail.Height, rail.Top, rail.Height, rail.Height);
      }
    }

    public string GripTextPure => m_value.ToString("F" + (Type == GH_SliderAccuracy.Float ? DecimalPlaces : 0), System.Globalization.CultureInfo.InvariantCulture);

    public void FixDomain()
    {
      if (Minimum > Maximum)
      {
        var t = Minimum;
        Minimum = Maximum;
        Maximum = t;
      }
    }

    /// <summary>
    /// Rounds the value to the slider's accuracy and keeps it inside the domain.
    /// </summary>
    public void FixValue() => Value = Fixed(m_value);

    private decimal Fixed(decimal v)
    {
      v = Math.Max(Minimum, Math.Min(Maximum, v));
      if (Type == GH_SliderAccuracy.Float)
        return Math.Round(v, Math.Max(0, DecimalPlaces), MidpointRounding.AwayFromZero);
      v = Math.Round(v, MidpointRounding.AwayFromZero);
      if (Type != GH_SliderAccuracy.Integer && (Math.Abs(v % 2) == 1m) != (Type == GH_SliderAccuracy.Odd))
        v += v + 1 <= Maximum ? 1 : -1;
      return v;
    }

#if WINFORMS
    public bool MouseDown(MouseEventArgs e, PointF point)
    {
      m_dragging = e.Button == MouseButtons.Left && Grip.Contains(point);
      return m_dragging;
    }

    public bool MouseMove(MouseEventArgs e, PointF point)
    {
      if (!m_dragging)
        return false;
      var rail = Rail;
      decimal t = rail.Width == 0 ? 0m : (decimal)Math.Max(0f, Math.Min(1f, (point.X - rail.Left) / rail.Width));
      Value = Fixed(Minimum + t * (Maximum - Minimum));
      return true;
    }

    public bool MouseUp(MouseEventArgs e, PointF point)
    {
      bool was = m_dragging;
      m_dragging = false;
      return was;
    }
#endif

    public void Render(Graphics graphics) { }

#if WINFORMS
    /// <summary>
    /// The editor opens a text box over the slider here; the stand-in has no window for it.
    /// </summary>
    public void ShowTextInputBox(Control owner, bool limitToBoundary, Matrix transform, string content) { }
#endif
  }
}
