/*
 * Clears the help panel's search term. The command is enabled only while help is not refreshing
 * and the criteria hold a term, and that state is re-evaluated whenever either bound help property
 * changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class HelpClearCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected HelpClearCommand () { }

    public override void Bind (TEditor editor) {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Help, nameof(editor.Help.IsRefreshing));
      Bind(OnModelChanged, editor.Help, nameof(editor.Help.HasSearchCriteria));
    }

    public override Task Execute (CancellationToken token) {
      try {
        // Setting an empty term is the whole action; failures are logged and pushed as an error
        // message rather than thrown.
        m_editor.Help.SearchTerm = string.Empty;
      }
      catch (Exception exc) {
        RhinoCode.Logger.Error($"Error clearing help search | {exc}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged () => 
      CanExecute = m_editor.Help.IsRefreshing is false && m_editor.Help.Criteria.HasSearchTerm;
  }
}
