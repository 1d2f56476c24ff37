/*
 * Switches the editor's CompactBrowser setting. Switch writes the chosen mode straight to the
 * editor. Bind subscribes OnModelChanged to CompactBrowser, so any change, whether from this
 * command or elsewhere, is copied back into Mode and sets CanExecute to true.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.toggleCompactBrowser")]
  public class ToggleCompactBrowserCommand : EditorToggleCommand<IMiniEditor>
  {
    public ToggleCompactBrowserCommand() : base(Value: true)
    {
      Title = Localization.LocalizeString(
                "Toggle Compact Browser",
                425);
      Description = Localization.LocalizeString(
                "Toggle moving the browser selector tabs to status tray area",
                426);
    }

    public override void Bind(IMiniEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor, nameof(IMiniEditor.CompactBrowser));
    }

    public override Task Switch(bool mode)
    {
      m_editor.CompactBrowser = mode;
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // The ! is the null-forgiving operator: it only silences nullability warnings and does not
      // change the value read.
      Mode = m_editor.CompactBrowser!;
      CanExecute = true;
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Toggling Compact Browser",
               886);
    }
  }
}
