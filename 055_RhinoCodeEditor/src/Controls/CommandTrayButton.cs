/*
 * Hosts a command's button in a control-board tray. It binds the tray button's Active state to the
 * command's Highlighted state and passes theme updates on to the inner button.
 */
using Eto.Forms;
using Rhino;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Components;
using System.Linq.Expressions;

namespace RhinoCodeEditor.Controls
{
  internal class CommandTrayButton : ControlBoardButton
  {
    public CommandButton Button { get; protected set; }

    public CommandTrayButton(BaseCommand cmd, bool compact) : base()
    {
      Button = cmd.CreateButton(compact);
      Content = Button;

      this.Bind(b => b.Active, cmd, c => c.Highlighted);
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      Button.UpdateTheme();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      // Clears the hover look when the pointer leaves, but only for an enabled button.
      if (Button.Enabled) Button.Hover = false;
    }
  }
}
