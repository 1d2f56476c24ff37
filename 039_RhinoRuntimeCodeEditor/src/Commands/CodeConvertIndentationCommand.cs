/*
 * Converts the indentation of the current code to spaces or to tabs by asking its editor to
 * reformat, with IndentWithSpaces taken from the flag fixed at construction. Bind subscribes
 * OnModelChanged to the preview state, the code list, the run state and the current item's stored
 * status and read-only flag, so the enabled state is refreshed when any of them changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeConvertIndentationCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected readonly bool m_toSpaces = false;

    protected CodeConvertIndentationCommand(bool toSpaces)
    {
      m_toSpaces = toSpaces;
    }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current), nameof(ICodeItem.StoredStatus));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.Current), nameof(ICodeItem.ReadOnly));
    }

    /// <inheritdoc />
    public override async Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out var editItem))
        {
          // Only IndentWithSpaces is set, so every other FormatOptions member keeps the value its
          // constructor gives it.
          await editItem.Editor.Format(new FormatOptions() { IndentWithSpaces = m_toSpaces });
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error converting indentation (spaces: {m_toSpaces}) | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Enabled only when codes exist, nothing is running, no preview is shown and there is a
      // current item that is not read-only. The current-item lookup comes last, so it runs only
      // once the cheaper checks pass.
      CanExecute = m_editor.Codes.HasCodes &&
        !m_editor.Codes.IsRunning &&
        !m_editor.Preview.IsViewing &&
        m_editor.Codes.TryGetCurrent(out ICodeItem codeEditItem) &&
        !codeEditItem.ReadOnly;
    }
  }
}
