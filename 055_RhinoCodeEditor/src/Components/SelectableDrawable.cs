/*
 * A drawable base that adds a selection flag and a helper to draw a line-number gutter. Changing
 * the flag notifies bindings and repaints the control.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Text;
using System;
namespace RhinoCodeEditor.Components
{
  public abstract class SelectableDrawable : BaseDrawable
  {
    protected bool m_selected;

    protected const int LINE_SEP_OFFSET = 4;

    /// <summary>
    /// A new binding is built on each access. It binds by the "IsSelected" name, which must match
    /// the property and the name raised in its setter.
    /// </summary>
    public BindableBinding<SelectableDrawable, bool> SelectedBinding => new BindableBinding<SelectableDrawable, bool>(this, Binding.Property<bool>("IsSelected"));

    public bool IsSelected
    {
      get => this.m_selected;
      set
      {
        // Only a real change raises the notification and repaints.
        if (m_selected != value)
        {
          m_selected = value;
          OnPropertyChanged("IsSelected");
          this.Invalidate();
        }
      }
    }

    protected int DrawLineNumber(Graphics g, TextPosition position, Font font, Single x, Single y, Single height)
    {
      int marginLeft;
      using (SolidBrush textBrush = new SolidBrush(color: this.Theme.TextColor))
      {
        string str = position.LineNumber.ToString();
        str = str.Length == 1 ? " " + str : str;
        var size = (Size)g.MeasureString(font, str);
        g.DrawText(font, textBrush, x, y, str);
        x += size.Width + Ruler.Spacing;
        using (var pen = new Pen(this.Theme.BorderColor, 1))
        {
          var int32 = Convert.ToInt32(x);
          g.DrawLine(pen, int32, 4f, int32, height - 4f);
          marginLeft = size.Width + Ruler.Spacing * 2;
        }
      }
      return marginLeft;
    }

    protected Size GetBounds()
    {
      return new Size(this.Width, this.Height);
    }
  }
}
