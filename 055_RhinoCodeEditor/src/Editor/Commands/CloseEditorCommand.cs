/*
 * Closes the editor through RCE, and keeps the command disabled whenever the editor was launched
 * in embedded mode.
 */
using RhinoCodeEditor.Attributes;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.closeEditor", Keys.None, true, false)]
sealed class CloseEditorCommand : WithInitCommand
{
  public CloseEditorCommand()
  {
    Title = Localization.LocalizeString("Close Editor", 192);
    Description = Localization.LocalizeString("Close editor", 193);
  }

  public override Task ExecuteWith(RCE rce)
  {
    rce.Close();
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // This runs after the base state is set, so embedding can only turn the command off and never
    // turns it on.
    Enabled &= !rce.LaunchOptions.Embedded;
  }
}
