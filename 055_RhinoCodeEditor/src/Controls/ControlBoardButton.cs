/*
 * A small drawable button that can draw a marker bar along its top or bottom edge. Setting any of
 * the four properties stores the value and calls Invalidate, so the next paint shows the change.
 * The bar is painted only while the button is both active and enabled, and the button itself has a
 * transparent background.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  internal class ControlBoardButton : BaseDrawable, Themes.IThemeable
  {
    protected VerticalAlignment m_markerAlignment = VerticalAlignment.Bottom;
    protected bool m_active;
    protected Color m_markerColor = Colors.Black;
    protected int m_markerThickness = 1;

    public VerticalAlignment MarkerAlignment
    {
      get
      {
        return m_markerAlignment;
      }
      set
      {
        m_markerAlignment = value;
        Invalidate();
      }
    }

    public int MarkerThickness
    {
      get
      {
        return m_markerThickness;
      }
      set
      {
        m_markerThickness = value;
        Invalidate();
      }
    }

    public Color MarkerColor
    {
      get
      {
        return m_markerColor;
      }
      set
      {
        m_markerColor = value;
        Invalidate();
      }
    }

    public bool Active
    {
      get
      {
        return m_active;
      }
      set
      {
        m_active = value;
        Invalidate();
      }
    }

    public ControlBoardButton()
    {
      BackgroundColor = Colors.Transparent;
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      // Assigns the field rather than the MarkerColor property, so no Invalidate is issued here
      // and the new color appears on the next paint.
      m_markerColor = ThemeRegistry.ActiveTheme.TrayTextColor;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // Top puts the bar at y = 0, and any other alignment puts it at the bottom: a 24-high clip
      // with thickness 2 gives t = 22.
      float t = MarkerAlignment == VerticalAlignment.Top
        ? 0
        : e.ClipRectangle.Height - MarkerThickness;

      if (m_active && Enabled)
      {
        using var brush = new SolidBrush(m_markerColor);
        e.Graphics.FillRectangle(brush, 0, t, e.ClipRectangle.Width, MarkerThickness);
      }
    }
  }
}
