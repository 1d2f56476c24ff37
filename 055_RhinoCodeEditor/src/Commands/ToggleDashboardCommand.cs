/*
 * Shows or hides the editor's dashboard by writing the requested mode to ShowDashboard. Bind
 * subscribes OnModelChanged to that property, so any change to it is copied into Mode, and
 * CanExecute is set to true.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.toggleDashboard")]
  public class ToggleDashboardCommand : EditorToggleCommand<IMiniEditor>
  {
    public ToggleDashboardCommand() : base(Value: true)
    {
      Title = Localization.LocalizeString(
                "Toggle Dashboard",
                443);
      Description = Localization.LocalizeString(
                "Toggle main script editor toolbar visiblity",
                444);
    }

    public override void Bind(IMiniEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor, nameof(IMiniEditor.ShowDashboard));
    }

    public override Task Switch(bool mode)
    {
      m_editor.ShowDashboard = mode;
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // Mode is read back from the editor, so it also reflects changes made outside this command.
      Mode = m_editor.ShowDashboard!;
      CanExecute = true;
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Toggling Dashboard",
               883);
    }
  }
}
