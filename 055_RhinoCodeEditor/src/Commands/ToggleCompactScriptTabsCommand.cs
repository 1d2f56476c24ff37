/*
 * Switches the editor's CompactTabs setting. Switch assigns the requested mode to the editor.
 * After Bind, every change to CompactTabs calls OnModelChanged, which copies the editor's value
 * into Mode and leaves the command executable.
 */
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.toggleCompactScriptTabs")]
  public class ToggleCompactScriptTabsCommand : EditorToggleCommand<IMiniEditor>
  {
    public ToggleCompactScriptTabsCommand() : base(Value: true)
    {
      Title = Localization.LocalizeString(
                "Toggle Compact Script Tabs",
                438);
      Description = Localization.LocalizeString(
                "Toggle only showing script tabs when there is more than one script open",
                439);
    }

    public override void Bind(IMiniEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor, nameof(IMiniEditor.CompactTabs));
    }

    public override Task Switch(bool mode)
    {
      // The mode is written directly, and Mode is then updated through the change notification
      // rather than here.
      m_editor.CompactTabs = mode;
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      Mode = m_editor.CompactTabs!;
      CanExecute = true;
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Toggling Compact Tabs",
               885);
    }
  }
}
