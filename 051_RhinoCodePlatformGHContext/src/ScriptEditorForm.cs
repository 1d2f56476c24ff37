using System.ComponentModel;

using Rhino.Runtime.Code.Editor.Aspects;

using Eto.Forms;

using RhinoCodeEditor;

namespace RhinoCodePlatform.GH.Context
{
    /// <summary>
    /// Script editor form that inherits from <see cref="MiniEditor"/>.
    /// </summary>
    public abstract class ScriptEditorForm : MiniEditor
    {
        protected ScriptEditorForm(Window owner, Eto.Drawing.Size? startSize = null, Eto.Drawing.Point? startLocation = null)
            : base(owner, startSize, default, startLocation) { }


        /// <inheritdoc/>
        /// <remarks>
        /// If there are unsaved changes, will give the user the option to cancel or continue closing.
        /// </remarks>
        protected override async void OnClosing(CancelEventArgs e)
        {
            // Closing proceeds only when the model is a ScriptEditorVM, the prompt returns
            // something other than Cancel, and the form is still undisposed once the prompt
            // finishes; a dispose during the prompt also cancels.
            if (GetModel() is ScriptEditorVM vm
                && (await vm.PromptClose() == QuestionResponse.Cancel
                || IsDisposed))
            {
                // Unsaved changes and user decided to cancel closing
                e.Cancel = true;
                // Returning skips base.OnClosing, so the base close handling does not run for a
                // cancelled close.
                return;
            }
            // No unsaved changes or user decided to continue closing (without saving)
            base.OnClosing(e);
        }
    }
}
