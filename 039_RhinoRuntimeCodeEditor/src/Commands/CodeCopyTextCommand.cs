/*
 * Copies the selected text of a code editor to the clipboard. When a code preview is showing, the
 * text comes from the preview editor; otherwise it comes from the current code's editor.
 * Subclasses supply the clipboard write. Bind wires the command to an editor, and its enabled
 * state then follows that editor's codes and preview models. Failures are logged and pushed as an
 * error message instead of being thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class CodeCopyTextCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
    {
        protected abstract void CopyToClipboard(string text);

        protected CodeCopyTextCommand()
        { }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Both bindings call OnModelChanged, so CanExecute is recomputed when either HasCodes
            // or IsViewingCode changes.
            Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
            Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewingCode));
        }

        public override async Task Execute(CancellationToken token)
        {
            // The preview branch runs only if IsViewingCode is true and a preview editor is found;
            // if either fails, the current code's editor is tried instead.
            if (m_editor.Preview.IsViewingCode && m_editor.Codes.TryFindPreviewEditor(out var preview))
            {
                try
                {
                    var text = await preview.GetSelected();
                    CopyToClipboard(text);
                }
                catch (Exception exception)
                {
                    RhinoCode.Logger.Error($"Error copying preview code text | {exception}");
                    m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                }
            }
            else if (m_editor.Codes.TryGetCurrent(out var edit))
            {
                try
                {
                    var text = await edit.Editor.GetSelected();
                    CopyToClipboard(text);
                }
                catch (Exception exception)
                {
                    RhinoCode.Logger.Error($"Error copying code text | {exception}");
                    m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                }
            }
        }

        protected virtual void OnModelChanged()
        {
            // The command stays enabled with no open codes as long as a preview shows code,
            // because copying only reads text.
            CanExecute = m_editor.Codes.HasCodes || m_editor.Preview.IsViewingCode;
        }
    }
}
