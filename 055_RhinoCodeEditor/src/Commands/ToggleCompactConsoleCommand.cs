/*
 * Switches the editor's CompactConsole setting. Switch pushes the requested mode to the editor.
 * The binding made in Bind runs OnModelChanged whenever CompactConsole changes, keeping Mode equal
 * to the editor's value and marking the command executable.
 */
using System;
using System.Threading.Tasks;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.toggleCompactConsole")]
  public class ToggleCompactConsoleCommand : EditorToggleCommand<IMiniEditor>
  {
    public ToggleCompactConsoleCommand() : base(Value: true)
    {
      Title = Localization.LocalizeString(
                "Toggle Compact Console",
                428);
      Description = Localization.LocalizeString(
                "Toggle moving the console selector tabs to status tray area",
                429);
    }

    public override void Bind(IMiniEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor, nameof(IMiniEditor.CompactConsole));
    }

    public override Task Switch(bool mode)
    {
      // Nothing here is asynchronous, so an already completed task is returned.
      m_editor.CompactConsole = mode;
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      Mode = m_editor.CompactConsole!;
      CanExecute = true;
    }

    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString(
               "Error Toggling Compact Console",
               887);
    }
  }
}
