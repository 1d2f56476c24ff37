using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Represents a base class for code zooming editor commands in the Rhino editor.
    /// This class provides a common structure and functionality for implementing zoom actions
    /// that can be applied to previewing and editing code elements.
    /// </summary>
    public abstract class CodeZoomCommand<TEditor> : EditorCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Performs the zoom operation on an <paramref name="preview"/>.
        /// </summary>
        /// <param name="preview">
        /// The preview item where the zoom operation is being performed.
        /// </param>
        /// <returns>
        /// A task that represents the zoom process.
        /// </returns>
        protected abstract Task PerformZoom(IPreviewItem preview);

        /// <summary>
        /// Performs the zoom operation on an <paramref name="code"/>.
        /// </summary>
        /// <param name="code">
        /// The code edit item where the zoom operation is being performed.
        /// </param>
        /// <returns>
        /// A task that represents the zoom process.
        /// </returns>
        protected abstract Task PerformZoom(ICodeEditItem code);

        /// <summary>
        /// Binds to handle the changes in the models.
        /// </summary>
        public override void Bind(TEditor editor)
        {
            // The base stores the editor first; the bindings below read m_editor, so they must
            // come after it.
            base.Bind(editor);

            // Either property changing re-evaluates CanExecute, so the command enables once codes
            // appear or the preview switches to code.
            Bind(OnModelChanged, m_editor.Codes, nameof(ICodesAspect.HasCodes));
            Bind(OnModelChanged, m_editor.Preview, nameof(IPreviewAspect.IsViewingCode));
        }

        /// <summary>
        /// Executes the zoom command.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>A task representing the asynchronous execution.</returns>
        public override async Task Execute(CancellationToken token)
        {
            // The code preview takes priority; the current code editor is zoomed only when no code
            // preview is shown or its editor cannot be found.
            if (m_editor.Preview.IsViewingCode
                && m_editor.Codes.TryFindPreviewEditor(out var preview))
            {
                // Failures are logged and reported as an editor message instead of escaping
                // Execute, so a failed zoom never faults the caller.
                try
                {
                    await PerformZoom(preview);
                }
                catch (Exception e)
                {
                    RhinoCode.Logger.Error($"Error zooming editor ({Id}) | {e}");

                    // Reusing m_msgId gives every error from this command the same message
                    // identity.
                    m_editor.Messages.Push(
                        new(m_msgId, GetErrorMessage(), MessageKind.Error)
                    );
                }
            }
            else if (m_editor.Codes.TryGetCurrent(out var code))
            {
                // Zooming the current code is reported in the same way as zooming the preview.
                try
                {
                    await PerformZoom(code);
                }
                catch (Exception e)
                {
                    RhinoCode.Logger.Error($"Error copying code text | {e}");

                    m_editor.Messages.Push(
                        new(m_msgId, GetErrorMessage(), MessageKind.Error)
                    );
                }
            }
        }

        /// <summary>
        /// Handles changes in the view model and updates the command's executable state.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            // Either an open code or a code preview is enough to allow zooming, matching the two
            // branches of Execute.
            CanExecute = m_editor.Codes.HasCodes || m_editor.Preview.IsViewingCode;
        }
    }
}
