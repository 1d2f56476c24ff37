/*
 * Cuts the selection from the current code's editor and passes the removed text to a
 * subclass-supplied clipboard write. Unlike copy, it never uses the preview editor. Bind ties its
 * enabled state to whether codes exist and whether a preview is open. Errors are logged and shown
 * as an error message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class CodeCutTextCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
    {
        protected abstract void CopyToClipboard(string text);

        protected CodeCutTextCommand()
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
                    // The editor removes the selection and returns its text; the clipboard write
                    // happens only after the removal has completed.
                    var text = await codeItem.Editor.CutSelected();
                    CopyToClipboard(text);
                }
                catch (Exception exception)
                {
                    RhinoCode.Logger.Error($"Error cutting code text | {exception}");
                    m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                }
            }
        }

        protected virtual void OnModelChanged()
        {
            // This checks IsViewing, not the IsViewingCode check used by copy, so the command is
            // disabled while any preview is open because cutting changes text.
            CanExecute = m_editor.Codes.HasCodes && !m_editor.Preview.IsViewing;
        }
    }
}
