/*
 * Two hidden commands share the identity "editor.controls.placeholder": a plain one and a toggle.
 * Each confirms it ran by pushing an information message into the editor's message area, and
 * returns a completed task.
 */
#nullable enable
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.controls.placeholder",
  CommandExposure.Hidden)
]
public class PlaceholderCommand : EditorCommand<IEditor>
{
  public PlaceholderCommand()
  {
    Title = Localization.LocalizeString("Placeholder", 546);
    Description = Localization.LocalizeString("Temporary command for what is coming next", 547);
    CanExecute = true;
  }

  public override Task Execute(CancellationToken token)
  {
    // The message is pushed under the base class's m_errId.
    m_editor.Prompts.Messages.Push(new Message(m_errId, "Works!", MessageKind.Information));

    return Task.CompletedTask;
  }

  protected override string GetErrorMessage()
  {
    return Localization.LocalizeString("How Does a Placeholder Command Throw Error?!", 548);
  }
}

[CommandIdentity("editor.controls.placeholder",
  CommandExposure.Hidden)
]
public class PlaceholderToggleCommand : EditorToggleCommand<IEditor>
{
  public PlaceholderToggleCommand() : base(false)
  {
    Title = Localization.LocalizeString("Placeholder", 554);
    Description = Localization.LocalizeString("Temporary command for what is coming next", 555);
    CanExecute = true;
  }

  /// <summary>
  /// Mode is flipped from its own current value, not set from the mode argument. Starting from the
  /// false passed to the base constructor, successive calls alternate true, false, true.
  /// </summary>
  public override Task Switch(bool mode)
  {
    m_editor.Prompts.Messages.Push(new Message(m_errId, "Toggled!", MessageKind.Information));
    Mode = !Mode;

    return Task.CompletedTask;
  }

  protected override string GetErrorMessage()
  {
    return Localization.LocalizeString("How Does a Placeholder Command Throw Error?!", 556);
  }
}
