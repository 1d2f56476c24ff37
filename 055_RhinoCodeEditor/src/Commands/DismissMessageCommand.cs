/*
 * Registers the editor's public dismiss-notification command. It reuses the shared dismiss command
 * bound to this editor's IEditor and only supplies the localized title, description and error
 * text.
 */
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.dismissNotification",
  CommandExposure.Public)
]
public class DismissMessageCommand : Rhino.Runtime.Code.Editor.Commands.DismissMessageCommand<IEditor>
{
  public DismissMessageCommand()
  {
    Title = Rhino.UI.Localization.LocalizeString("Dismiss", 594);
    Description = Rhino.UI.Localization.LocalizeString("Clear current message", 596);
  }

  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Clearing Message", 597);
  }
}
