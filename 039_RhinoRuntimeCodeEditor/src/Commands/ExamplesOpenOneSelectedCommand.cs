/*
 * Opens the first selected example as a temporary code placed after the current one. Execute
 * cancels pending previews, reads async sources while showing a progress message, waits for the
 * example's language to become ready, then adds the code. A language that is not ready, or any
 * exception, produces an error message instead. The finally block pops the progress message by its
 * fixed id whether or not it was pushed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ExamplesOpenOneSelectedCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// Fixed for the instance, so every push and pop of the progress message in Execute refers to
    /// the same entry.
    /// </summary>
    protected readonly Guid m_progressMsgId = Guid.NewGuid();
    
    protected ExamplesOpenOneSelectedCommand()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind((bool v) => CanExecute = v, editor.Examples, nameof(ILibraryAspect<IExampleItem>.HasSelected));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        m_editor.Codes.CancelPendingPreviews();
        if (m_editor.Examples.TryGetSelected(out var selected))
        {
          // Only the first selected item is opened; any other selected items are ignored.
          var example = selected.FirstOrDefault();
          if (example != null && example.TryGet(out ICode code))
          {
            if (code is AsyncSource source)
            {
              m_editor.Prompts.Messages.Push(new ProgressMessage(m_progressMsgId, GetProgressMessage(), ProgressMessageKind.SourcingScript));
              await source.TryRead();
            }
            // Open a file that contains example code.
            // Wait till correct language is set.
            if (await m_editor.Languages.WaitLanguageReadyAsync(example.LanguageSpec))
            {
              // Add as temporary code after the current code.
              m_editor.Codes.TryAddAfterCurrent(code, AddOptions.Temporary());
            }
            else
            {
              m_editor.Prompts.Messages.Push(new Message(m_msgId, GetMissingLanguageErrorMessage(example.LanguageSpec), MessageKind.Error));
            }
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error opening example | {e}");
        m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
      finally
      {
        m_editor.Prompts.Messages.Pop(m_progressMsgId);
      }
    }

    /// <summary>
    /// Subclasses supply the text shown while an async source is being read.
    /// </summary>
    protected abstract string GetProgressMessage();
    /// <summary>
    /// Subclasses supply the text reported when the example's language does not become ready.
    /// </summary>
    protected abstract string GetMissingLanguageErrorMessage(LanguageSpec spec);
  }
}
