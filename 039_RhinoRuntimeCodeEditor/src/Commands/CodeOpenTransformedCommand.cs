using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Represents a base class for code open transformed in the Rhino editor.
    /// </summary>
    public abstract class CodeOpenTransformedCommand<TEditor>
        : EditorCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// This context selects which transformation of the source text is requested.
        /// </summary>
        protected readonly BuildContext m_context;
        /// <summary>
        /// This prefix is prepended to the source title to name the new code, for example
        /// "compiled_" plus "script" gives "compiled_script".
        /// </summary>
        protected readonly string m_prefix;

        protected CodeOpenTransformedCommand(string prefix, BuildContext context)
        {
            m_prefix = prefix;
            m_context = context;
        }

        /// <summary>
        /// Binds to handle the changes in the models.
        /// </summary>
        /// <param name="editor"></param>
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);

            Bind(OnModelChanged, m_editor.Codes, nameof(ICodesAspect.HasCodes));
            Bind(OnModelChanged, m_editor.Preview, nameof(IPreviewAspect.IsViewing));
        }

        /// <summary>
        /// Executes the command to open the transformed code.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public override async Task Execute(CancellationToken token)
        {
            try
            {
                string text = default;
                // Nothing happens when there is no current code or when the text yields no
                // transformation for this context.
                if (m_editor.Codes.TryGetCurrent(out Code code)
                    && code.Text.TryGetTransformed(m_context, ref text))
                {
                    // The new code is created in the same language as the source, so the same
                    // support object formats it.
                    var n = code.Language.CreateCode(text);
                    n.Title = m_prefix + code.Title;

                    // Formatting is skipped for languages without format capability, and the
                    // transformed text is then added as is.
                    if (code.Language.Support.Capabilities.CanFormat)
                    {
                        // The request is captured here, on the calling context, before the work
                        // moves to the thread pool.
                        var request = SupportRequest.FromCurrentSynchronizationContext();

                        // Formatting runs off the calling thread; Begin and End bracket Format on
                        // the new code.
                        await Task.Run(() =>
                        {
                            code.Language.Support.BeginSupport(n);

                            var t = code.Language.Support.Format(request, n);
                            n.Text.Set(t);

                            code.Language.Support.EndSupport(n);
                        }
                        );
                    }

                    // The new code is inserted after the current one only once it has its final,
                    // possibly formatted, text.
                    await m_editor.Codes.TryAddAfterCurrent(n);
                }
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error opening transformed code | {e}");

                m_editor.Messages.Push(
                    new(m_msgId, GetErrorMessage(), MessageKind.Error)
                );
            }
        }

        /// <summary>
        /// Handles changes in the view model and updates the command's executable state.
        /// </summary>
        protected virtual void OnModelChanged()
        {
            // This enables when there are codes and no preview is shown.
            CanExecute = m_editor.Codes.HasCodes && !m_editor.Preview.IsViewing;
        }
    }
}
