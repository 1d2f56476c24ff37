/*
 * Navigates from a terminal trace line to the source it points at. If that code is already open,
 * it is made current and moved to the referenced position. Otherwise the file is opened after the
 * current code, using the current code's language, and then moved to the position. The command is
 * enabled only while a current code exists and the terminal has errors.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TerminalOpenSourceCommand<TEditor> : EditorCommand<TEditor, ExecuteTraceLine>
    where TEditor : IEditor
  {
    protected TerminalOpenSourceCommand()
    : base()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCurrent));
      Bind(OnModelChanged, editor.Terminal, nameof(ITerminalAspect.Errors));
    }

    public override async Task Execute(ExecuteTraceLine line, CancellationToken token)
    {
      try {
        // Trace lines that carry no code reference are ignored without a message.
        if (!line.TryGetReference(out CodeReference reference)) return;
        var codes = m_editor.Codes;

        if (codes.TryFind(reference, out var existing)) {
          existing.Editor.Goto(reference.Position);
          codes.Current = existing;
          return;
        }

        // Without a current code there is no language to open the file with, so the command stops
        // here.
        if (!codes.TryGetCurrent(out ICodeItem item))
          return;

        var language = (Languages.LanguageSpec)item.Code.Language.Id;
        var added = await codes.TryAddAfterCurrent(new StorageEntry(language, reference.Uri));
        // The lookup is repeated to find the newly added item by the same reference. If adding
        // fails, no navigation happens.
        if (added && codes.TryFind(reference, out var current)) {
          current.Editor.Goto(reference.Position);
        }
      }
      catch (Exception exception) {
        RhinoCode.Logger.Error($"Error setting terminal zoom | {exception}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      CanExecute = m_editor.Codes.HasCurrent && m_editor.Terminal.Errors.HasItems;
    }
  }
}
