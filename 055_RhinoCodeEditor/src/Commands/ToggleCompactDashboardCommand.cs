/*
 * Switches the editor's CompactDashboard setting. Switch stores the mode on the editor. Bind
 * attaches OnModelChanged to CompactDashboard, so every change to that property updates Mode from
 * the editor's value and sets CanExecute to true.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.toggleCompactDashboard")]
  public class ToggleCompactDashboardCommand : EditorToggleCommand<IMiniEditor>
  {
    public ToggleCompactDashboardCommand() : base(Value: true)
    {
      Title = Localization.LocalizeString(
                "Toggle Compact Dashboard",
                432);
      Description = Localization.LocalizeString(
                "Toggle using smaller icons on main toolbar",
                433);
    }

    public override void Bind(IMiniEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor, nameof(IMiniEditor.CompactDashboard));
    }

    public override Task Switch(bool mode)
    {
      m_editor.CompactDashboard = mode;
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // The ! only suppresses nullability warnings, so Mode simply mirrors the editor's current
      // value.
      Mode = m_editor.CompactDashboard!;
      CanExecute = true;
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Toggling Compact Dashboard",
               884);
    }
  }
}
