/*
 * Builds a selectable list of open commands from the main editor's recent projects followed by its
 * recent codes, each group newest first. It shows the list through the editor's prompts and runs
 * the picked command against the caller's parent. Subclasses supply the prompt text, the command
 * for each entry and how a chosen command is executed. Availability follows whether either recent
 * list has items.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class OpenRecentsCommand<TEditor, TParent>
  : EditorCommand<TEditor, TParent> where TEditor : IMainEditor
  {
    protected abstract string GetRecentsPrompt();

    protected abstract ICommand CreateRecentOpenCommand(
      TEditor editor, RecentProject recent);

    protected abstract ICommand CreateRecentOpenCommand(
      TEditor editor, RecentCode recent);

    protected abstract Task ExecuteCommand(
      ICommand command, TParent parent, CancellationToken token);

    protected OpenRecentsCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged,
        editor.Recents.Projects, nameof(IListAspect<RecentProject>.HasItems));
      // nameof yields only the member name, so naming it through IListAspect<RecentProject> still
      // refers to the HasItems property of the code list.
      Bind(OnModelChanged,
        editor.Recents.Codes, nameof(IListAspect<RecentProject>.HasItems));
    }

    public override async Task Execute(TParent parent, CancellationToken token)
    {
      try
      {
        var cmds = new List<ICommand>();

        // Only entries returned by GetExisting are offered. Projects always come first, so a
        // project from last week still appears before a code opened today.
        foreach (var recent in m_editor.Recents.Projects.GetExisting()
          .OrderByDescending(e => e.TimeStamp))
        {
          var cmd = CreateRecentOpenCommand(m_editor, recent);
          cmds.Add(cmd);
        }
        foreach (var recent in m_editor.Recents.Codes.GetExisting()
          .OrderByDescending(e => e.TimeStamp))
        {
          var cmd = CreateRecentOpenCommand(m_editor, recent);
          cmds.Add(cmd);
        }

        // The prompt aspect is disposed once selection and execution finish, including when either
        // one throws.
        using var cmdsAspect = new CommandsPromptOfArrayAspect(
          cmds, GetRecentsPrompt()
          );
        var command = await m_editor.Prompts.SelectCommandAsync(cmdsAspect);
        // A null selection is treated as a cancel, and nothing is executed.
        if (command is not null)
          await ExecuteCommand(command, parent, token);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error opening recents prompt | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Recents.Projects.HasItems ||
        m_editor.Recents.Codes.HasItems;
    }
  }
}
