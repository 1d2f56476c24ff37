/*
 * Opens the logs console for a given owner window after popping error messages from its message
 * stack. Any exception from popping the errors or opening the console is logged and swallowed, and
 * the returned task is always already completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Inspect script editor logs command.
/// </summary>
[CommandIdentity("editor.openLogs")]
public class StatusBarInspectLogsCommand : AspectCommand<MessageStack, Window>, IWindowCommand
{
  #region Constructor

  public StatusBarInspectLogsCommand(MessageStack model)
  : base(model, null)
  {
    Title = Localization.LocalizeString("Open Logs", 580);
    Description = Localization.LocalizeString("Open Script Editor logs window", 581);

    CanExecute = true;
  }

  #endregion

  #region Methods

  /// <summary>
  /// Inspect logs.
  /// </summary>
  /// <returns>Nothing.</returns>
  public override Task Execute(Window owner, CancellationToken token)
  {
    try
    {
      // Errors are popped before the console opens, so a failure in Console.Open still leaves them
      // cleared.
      m_model.PopErrors();

      Console.Open(owner);
      return Task.CompletedTask;
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error inspecting logs | {e}");
    }
    return Task.CompletedTask;
  }

  #endregion
}
