/*
 * Copies terminal content to the clipboard through a CopyToClipboard that subclasses supply. The
 * content is chosen from the error stack trace, the selected text or the full text. Enablement is
 * recomputed whenever any of the three bound terminal properties changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  /// <summary>
  /// Command that copies the terminal text to the system's clipboard.
  /// </summary>
  public abstract class TerminalCopyContentsCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected abstract void CopyToClipboard(string text);

    protected TerminalCopyContentsCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind<ITerminalAspect>(OnModelChanged, editor.Terminal, t => t.HasText);
      Bind<ITerminalAspect>(OnModelChanged, editor.Terminal, t => t.HasSelectedText);
      Bind<ITerminalAspect>(OnModelChanged, editor.Terminal, t => t.Errors.Count);
    }

    public override Task Execute(CancellationToken token)
    {
      try {
        // Errors take priority, then the selection, then all text. For example, with one error and
        // some text selected, the stack trace is copied and the selection is ignored.
        var text = m_editor.Terminal.Errors.Count > 0 ?
          m_editor.Terminal.Errors.StackTrace :
          m_editor.Terminal.HasSelectedText ? m_editor.Terminal.SelectedText :
          m_editor.Terminal.Text;
        CopyToClipboard(text);
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error copying terminal contents to clipboard | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // The command is enabled when any of the three sources that Execute can pick from has
      // content.
      CanExecute =
        m_editor.Terminal.HasText ||
        m_editor.Terminal.HasSelectedText ||
        m_editor.Terminal.Errors.Count > 0;
    }
  }
}
