/*
 * Asks the user for a text position, then navigates to it. The preview editor is used when the
 * preview shows code; otherwise the current edit item's editor is used. The enabled state follows
 * HasCodes or IsViewingCode and is refreshed when either changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodeGoToCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected CodeGoToCommand() { }

    /// <inheritdoc />
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewingCode));
    }

    /// <inheritdoc />
    public override async Task Execute(CancellationToken token)
    {
      // The prompt is awaited before any view is chosen, so the target view is picked from the
      // editor state after the user answers. A TextPosition.None result ends the command without
      // touching either view.
      try
      {
        // Prompt for a position...
        var position = await m_editor.Prompts.GetTextPosition();

        // Exit on None...
        if (position == TextPosition.None)
          return;

        // Preview? Or Edit?
        if (m_editor.Preview.IsViewingCode &&
          m_editor.Codes.TryFindPreviewEditor(out var previewItem))
        {
          // The preview takes precedence: when a preview editor is found, the edit item is not
          // moved even if one is current.
          await previewItem.Goto(position);
          return;
        }

        if (m_editor.Codes.TryGetCurrent(out var editItem))
        {
          await editItem.Editor.Goto(position);
        }
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error navigating to position | {ex}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Either condition enables the command, so navigation works in a code preview with no open
      // code.
      CanExecute = m_editor.Codes.HasCodes || m_editor.Preview.IsViewingCode;
    }
  }
}
