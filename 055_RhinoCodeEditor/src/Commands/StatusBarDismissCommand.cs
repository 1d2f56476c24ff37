/*
 * Dismisses the current status-bar message by popping the message stack it was built with. It is
 * enabled from construction, and OpenMiniOptionsCommand creates one for its options dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Clear message command.
/// </summary>
[CommandIdentity("editor.dismissMessage")]
public class StatusBarDismissCommand : AspectCommand<MessageStack>
{
  #region Constructor

  public StatusBarDismissCommand(MessageStack model)
  : base(model)
  {
    Title = Localization.LocalizeString("Dismiss", 594);
    Description = Localization.LocalizeString("Clear current message", 596);

    CanExecute = true;
  }

  #endregion

  #region Methods

  public override Task Execute(CancellationToken token)
  {
    // Exceptions are logged rather than rethrown, and a null model is skipped, so Execute always
    // returns a completed task.
    try
    {
      m_model?.PopAny();
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error dismissing messages | {e}");
    }
    return Task.CompletedTask;
  }

  #endregion
}
