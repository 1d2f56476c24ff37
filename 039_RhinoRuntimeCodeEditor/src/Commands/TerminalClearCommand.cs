/*
 * Clears the editor terminal, and keeps the command enabled only while the terminal holds text or
 * errors.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  /// <summary>
  /// Command that clears the console text in an editor.
  /// </summary>
  public abstract class TerminalClearCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected TerminalClearCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      // Both bindings call the same handler, so a change to either the text flag or the error
      // count re-evaluates CanExecute.
      Bind<ITerminalAspect>(OnModelChanged, editor.Terminal, t => t.HasText);
      Bind<ITerminalAspect>(OnModelChanged, editor.Terminal, t => t.Errors.Count);
    }

    public override Task Execute(CancellationToken token)
    {
      try {
        m_editor.Terminal.Clear();
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error clearing terminal | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // Errors count alongside text, so a terminal that shows only errors (HasText false with one
      // error) can still be cleared.
      CanExecute = m_editor.Terminal.HasText || m_editor.Terminal.Errors.Count > 0;
    }
  }
}
