/*
 * Replaces the selection in the current code's editor with clipboard text read through a subclass
 * override. The command is enabled only when codes exist and no preview is open. Errors from
 * reading or replacing are logged and shown as an error message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class CodePasteTextCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
    {
        protected abstract string GetClipboardText();

        protected CodePasteTextCommand()
        { }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
            Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
        }

        public override async Task Execute(CancellationToken token)
        {
            if (m_editor.Codes.TryGetCurrent(out var codeItem))
            {
                try
                {
                    // The clipboard read is inside the try block, so a failing read is reported
                    // the same way as a failing replace.
                    var text = GetClipboardText();
                    await codeItem.Editor.ReplaceSelected(text);
                }
                catch (Exception exception)
                {
                    RhinoCode.Logger.Error($"Error pasting code text | {exception}");
                    m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                }
            }
        }

        protected virtual void OnModelChanged()
        {
            // The command is disabled while any preview is open because pasting changes text.
            CanExecute = m_editor.Codes.HasCodes && !m_editor.Preview.IsViewing;
        }
    }
}
