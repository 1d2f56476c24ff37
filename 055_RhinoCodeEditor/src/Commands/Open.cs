/*
 * Two commands that open the logs console window under an owner window, both under the identity
 * "editor.openLogs". The public OpenLogsCommand is bound to the editor: it calls PopErrors on the
 * editor's messages before opening the console and reports failures in the editor's message area.
 * The hidden InspectLogsCommand needs no editor and reports failures only to the logger.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

[CommandIdentity("editor.openLogs",
  CommandExposure.Public)
]
public class OpenLogsCommand : EditorCommand<IEditor, Window>, IWindowCommand
{
  public OpenLogsCommand() : base(default)
  {
    Title = Rhino.UI.Localization.LocalizeString("Open Logs", 558);
    Description = Rhino.UI.Localization.LocalizeString("Open Script Editor logs window", 559);
    CanExecute = true;
  }

  public override Task Execute(Window owner, CancellationToken token)
  {
    try {
      m_editor.Prompts.Messages.PopErrors();
      Console.Open(owner);

      return Task.CompletedTask;
    } catch (Exception ex) {
      RhinoCode.Logger.Error($"Error opening logs | {ex}");
      m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }

    return Task.CompletedTask;
  }

  protected override string GetErrorMessage()
  {
    return Rhino.UI.Localization.LocalizeString("Error Opening Logs", 579);
  }
}

[CommandIdentity("editor.openLogs",
  CommandExposure.Hidden)
]
public class InspectLogsCommand : Command<Window>, IWindowCommand
{
  public InspectLogsCommand() : base(default)
  {
    Title = Rhino.UI.Localization.LocalizeString("Open Logs", 580);
    Description = Rhino.UI.Localization.LocalizeString("Open Script Editor logs window", 581);
    CanExecute = true;
  }

  public override Task Execute(Window owner, CancellationToken token)
  {
    try {
      Console.Open(owner);

      return Task.CompletedTask;
    } catch (Exception ex) {
      RhinoCode.Logger.Error($"Error inspecting logs | {ex}");
    }

    return Task.CompletedTask;
  }
}
