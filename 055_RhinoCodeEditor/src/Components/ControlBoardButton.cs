/*
 * A transparent, themed button that marks itself active by painting a solid bar along its top or
 * bottom edge. Each marker property setter repaints the button.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
  public class ControlBoardButton : BaseDrawable, IThemeable
  {
    protected VerticalAlignment m_markerAlignment = VerticalAlignment.Bottom;
    protected Color m_markerColor = Colors.Black;
    protected int m_markerThickness = 1;
    protected bool m_active;

    public ControlBoardButton()
    {
      BackgroundColor = Colors.Transparent;
    }

    public VerticalAlignment MarkerAlignment
    {
      get => m_markerAlignment;
      set
      {
        m_markerAlignment = value;
        Invalidate();
      }
    }

    public int MarkerThickness
    {
      get => m_markerThickness;
      set
      {
        m_markerThickness = value;
        Invalidate();
      }
    }

    public Color MarkerColor
    {
      get => m_markerColor;
      set
      {
        m_markerColor = value;
        Invalidate();
      }
    }

    public bool Active
    {
      get => m_active;
      set
      {
        m_active = value;
        Invalidate();
      }
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      // A theme change replaces any marker colour set earlier with the tray text colour.
      m_markerColor = ThemeRegistry.ActiveTheme.TrayTextColor;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // Bottom alignment puts the bar flush with the bottom edge; for example, a 24 high clip and
      // thickness 2 give y = 22.
      float y = MarkerAlignment == VerticalAlignment.Top ? 0f : e.ClipRectangle.Height - MarkerThickness;
      // The bar is painted only while the button is both active and enabled.
      if (m_active && Enabled)
      {
        e.Graphics.FillRectangle(m_markerColor, 0f, y, e.ClipRectangle.Width, MarkerThickness);
      }
    }
  }
}
