/*
 * Clears the templates directory by pushing a change-directory action to null, built by
 * TemplatesChangeDirectoryCommand, and then resetting the directory in the active state.
 * UpdateState enables the command only while a templates directory is set.
 */
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Clears current templates directory.
/// </summary>
[CommandId("editor.templatesClearDir", showInOptions: true)]
internal sealed class TemplatesClearDirectoryCommand : WithEditorReadyNotEmbeddedCommand
{
  public override StateScope StateScope { get; protected set; } =
    StateScope.CurrentStateChange |
    StateScope.TemplatesDirectoryChanged;

  public TemplatesClearDirectoryCommand()
  {
    Title = Localization.LocalizeString("Clear Templates", 659);
    Description = Localization.LocalizeString("Clears explorer directories", 660);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var changeDirCommand = rce.ActiveCommands.Find<TemplatesChangeDirectoryCommand>();
    // CreateAction captures rce.ActiveState.TemplatesDirectory as the old value, with null as the
    // new one.
    var action = changeDirCommand.CreateAction(rce, null);
    rce.GetModel().Actions.Push(action);

    // Cleared only after creating 'action'; clearing it before would make
    // the action create a new action when executed.
    rce.ActiveState.TemplatesDirectory = null;

    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    Enabled &= rce.ActiveState.HasTemplatesDirectory;
  }
}
