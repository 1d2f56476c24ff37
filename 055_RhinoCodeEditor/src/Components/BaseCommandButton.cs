/*
 * A small themed button that draws a command's icon and runs the command when clicked. Setting
 * Command builds the icon set from the command's id, and the hover state picks which icon style is
 * painted. A theme change refreshes the icons. Subclasses decide how the command runs through
 * ExecuteCommandAsync.
 */
using System;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Components
{ 
  public abstract class BaseCommandButton<TCommand> : BaseDrawable
    where TCommand : ICommand
  {
    protected TCommand m_command;
    protected IconSet m_iconSet = IconSet.Empty;
    protected bool m_compact;
    protected bool m_isHover;

    /// <summary>
    /// compact selects small icons instead of medium ones, and the control starts at 16 by 16.
    /// </summary>
    public BaseCommandButton(bool compact)
    {
      m_compact = compact;
      this.Size = new Size(16, 16);
    }

    public virtual TCommand Command
    {
      get => m_command;
      set
      {
        m_command = value;
        if (m_command is not null)
        {
          m_iconSet = new IconSet(m_command.Id, m_compact ? IconSize.Small : IconSize.Medium);
          m_iconSet.UpdateTheme();
        }
        else
        {
          // Clearing the command falls back to the empty icon set, so OnPaint finds no icon and
          // draws nothing.
          m_iconSet = IconSet.Empty;
        }
        OnPropertyChanged(nameof(Command));
      }
    }

    /// <summary>
    /// Exceptions from the command are logged here because an async void handler has no caller to
    /// pass them to.
    /// </summary>
    protected override async void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      try
      {
        await ExecuteCommandAsync();
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error(ex.ToString());
      }
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);

      // Hover only switches while the button is enabled.
      if (Enabled)
      {
        m_isHover = true;
        Invalidate();
      }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      if (Enabled)
      {
        m_isHover = false;
        Invalidate();
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
 
      if (m_iconSet.TryGetIcon(GetStyle(), out Icon icon))
      {
        Rectangle rect = (Rectangle)e.ClipRectangle;
        // Centers the icon in the clip rectangle; for example, a 16 wide clip and a 12 wide icon
        // give x = 2.
        int x = Convert.ToInt32((rect.Width - icon.Width) / 2.0f);
        int y = Convert.ToInt32((rect.Height - icon.Height) / 2.0f);
        e.Graphics.DrawImage(icon, x, y);
      }
    }

    protected virtual IconStyle GetStyle()
    {
      if (m_isHover)
      {
        return IconStyle.Hover;
      }

      return IconStyle.Default;
    }

    protected override void OnThemeChanged()
    {
      m_iconSet.UpdateTheme();   
      Invalidate();
    }
    
    protected abstract Task ExecuteCommandAsync();
  }
}
