/*
 * Narrows the editor-ready rule for commands that change the current code, which must be a
 * writable stored item with no preview open and no group run active.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithCodeWriteCommand : WithEditorReadyCommand
    {
        public override void UpdateState(RCE rce)
        {
            // Starts from the base state check, so a busy or initializing editor already leaves
            // the command disabled.
            base.UpdateState(rce);

            var state = rce.ActiveState;
            // A current item that is not ICodeItemEx fails the pattern and disables the command.
            Enabled = Enabled
                && !rce.GetModel().Codes.HasPreview
                && !state.IsGroupExecuting
                && rce.GetModel().Codes.Current is ICodeItemEx item
                && !item.ReadOnly
                && item.Code.HasStorage;
        }

        public override StateScope StateScope { get; protected set; }
            = StateScope.CurrentStateChange
            | StateScope.ActiveCodeChange
            | StateScope.PreviewChanged
            | StateScope.CodeReadonlyChange
            | StateScope.CodeStorageChange;
    }
}
