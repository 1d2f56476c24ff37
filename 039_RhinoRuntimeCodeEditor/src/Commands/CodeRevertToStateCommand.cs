/*
 * Lets the user pick one stored state of the current code and revert to it.
 * CodeRevertToStateCommand sorts the storage states newest first and builds one
 * CodeRevertToOneStateCommand per state through a subclass factory. It binds each of those
 * commands to the same editor, offers them in a command prompt, and executes the chosen one. Each
 * per-state command holds its StorageState and calls Revert with it on whatever code is current.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeRevertToStateCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    protected abstract CodeRevertToOneStateCommand<TEditor> CreateRevertToOneStateCommand(StorageState state);

    protected CodeRevertToStateCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "Current");
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.StoredStatus));
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.ReadOnly));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code))
        {
          // Newest first: states stamped at three different times appear in the prompt in
          // descending TimeStamp order. With one state or none there is nothing to choose, so no
          // prompt is shown.
          var states = code.Storage.States.OrderByDescending(s => s.TimeStamp).ToArray();
          if (states.Length > 1)
          {
            // create commands for each state and bind them to the editor
            // after executing CreateRevertToOneStateCommand
            var cmds = states.Select(s =>
            {
              var c = CreateRevertToOneStateCommand(s);
              c.Bind(m_editor);

              return c;
            }).OfType<ICommand>();

            // prompt the user to select a command to execute
            using (var cmdsAspect = new CommandsPromptOfArrayAspect(cmds))
            {
              // note, SelectCommandAsync will yield, along with this calling method
              // so the user can interact with the popup command prompt. When the
              // prompt is complete and has a command selected this method will resume
              if (await m_editor.Prompts.SelectCommandAsync(cmdsAspect) is ICommand cmd)
              {
                // The chosen command reverts whatever code is current when it executes.
                await cmd.Execute();
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error reverting code to state | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Enabled only for a writable current code whose status is neither Unknown nor None and that
      // has more than one stored state. This matches the length check in Execute.
      CanExecute =
          m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
          item.StoredStatus != StorageStatus.Unknown &&
          item.StoredStatus != StorageStatus.None &&
          item.Code.Storage.States.Count() > 1 &&
          !item.ReadOnly;
    }
  }

  public abstract class CodeRevertToOneStateCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// The state this command reverts to, fixed at construction.
    /// </summary>
    protected StorageState m_state;

    protected CodeRevertToOneStateCommand(StorageState state)
    {
      m_state = state;
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, "Current");
      Bind(OnModelChanged, editor.Codes, "Current", nameof(ICodeItem.ReadOnly));
    }

    public override Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out Code code))
        {
          code.Revert(m_state);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error reverting code to one state | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // Enabled for any writable current code; the number of states is checked by the command that
      // builds the prompt.
      CanExecute =
          m_editor.Codes.TryGetCurrent(out ICodeItem item) &&
          !item.ReadOnly;
    }
  }
}
