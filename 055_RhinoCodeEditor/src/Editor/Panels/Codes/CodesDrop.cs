/*
 * Handles drag-and-drop onto a panel by sending each drag to one of two open commands: data that
 * ProjectOpenCommand recognizes as a project URI goes to project opening, and anything else goes
 * to code opening. Drag enter only updates the drag arguments, and the drop performs the open.
 */
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Commands;

using Eto.Forms;

namespace RhinoCodeEditor.Editor.Panels.Codes
{
  internal sealed class CodesDrop : BasePanel
  {
    private readonly RCE _rce;

    public CodesDrop(RCE rce)
    {
      this._rce = rce;
      // Without this the control receives no drag events, so neither override below ever runs.
      this.AllowDrop = true;
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);
      if (ProjectOpenCommand.IsProjectUri(e))
      {
        ProjectOpenCommand.UpdateFromDragArgs(_rce, e);
      }
      else
      {
        CodeOpenTargetCodeCommand.UpdateFromDragArgs(_rce, e);
      }
    }
    protected override void OnDragDrop(DragEventArgs e)
    {
      base.OnDragDrop(e);
      if (ProjectOpenCommand.IsProjectUri(e))
      {
        ProjectOpenCommand.OpenFromDragArgs(_rce, e);
      }
      else
      {
        CodeOpenTargetCodeCommand.OpenFromDragArgs(_rce, e);
      }
    }
  }
}
