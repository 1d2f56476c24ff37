/*
 * Selects all text in the preview editor when a code preview is showing, and otherwise in the
 * current code's editor. Its enabled state follows the same HasCodes or IsViewingCode rule as
 * copy, recomputed through OnModelChanged whenever either property changes. Each branch logs its
 * own error text and pushes an error message on failure.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class CodeSelectTextCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
    {
        protected CodeSelectTextCommand()
        { }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
            Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewingCode));
        }

        public override async Task Execute(CancellationToken token)
        {
            // The preview is used only if one is showing code and its editor can be found;
            // otherwise the current code's editor is used, if there is one.
            if (m_editor.Preview.IsViewingCode && m_editor.Codes.TryFindPreviewEditor(out var preview))
            {
                try
                {
                    await preview.SelectAll();
                }
                catch (Exception exception)
                {
                    RhinoCode.Logger.Error($"Error selecting all preview code text | {exception}");
                    m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                }
            }
            else if (m_editor.Codes.TryGetCurrent(out var edit))
            {
                try
                {
                    await edit.Editor.SelectAll();
                }
                catch (Exception exception)
                {
                    RhinoCode.Logger.Error($"Error selecting all text | {exception}");
                    m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
                }
            }
        }

        protected virtual void OnModelChanged()
        {
            // The command stays enabled with no open codes while a preview shows code, because
            // selecting changes no text.
            CanExecute = m_editor.Codes.HasCodes || m_editor.Preview.IsViewingCode;
        }
    }
}
