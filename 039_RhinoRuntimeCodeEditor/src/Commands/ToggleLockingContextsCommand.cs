/*
 * Toggles the call stack's ShowContextLocks option and keeps the toggle's mode in step with that
 * option. The command is enabled only when no preview is shown and the current code has a debug
 * frame other than Empty.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class ToggleLockingContextsCommand<TEditor> : EditorToggleCommand<TEditor>
        where TEditor : IEditor
    {
        protected ToggleLockingContextsCommand() : base(false) { }
        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Permit/disallow changing our locked-suite option when
            // navigating call stack frame
            Bind(OnModelChanged, (INotifier)editor.Codes, nameof(editor.Codes.HasPreview));
            // nameof on a member chain yields only the last name, so this binding watches the
            // property names Current and DebugFrame.
            Bind(OnModelChanged, (INotifier)editor.Codes, new[] { nameof(editor.Codes.Current), nameof(editor.Codes.Current.DebugFrame) });
            // Mode mirrors ShowContextLocks, so a change made elsewhere shows on the toggle.
            Bind<bool>((v) => Mode = v, (INotifier)editor.CallStack, nameof(editor.CallStack.ShowContextLocks));
        }
        public override Task Switch(bool mode, CancellationToken token)
        {
            m_editor.CallStack.ShowContextLocks = mode;
            return Task.CompletedTask;
        }
        protected virtual void OnModelChanged()
        {
            // No current code counts as ExecFrame.Empty and disables the command, and so does an
            // active preview.
            CanExecute = !m_editor.Codes.HasPreview && (m_editor.Codes.Current?.DebugFrame ?? Execution.ExecFrame.Empty) != Execution.ExecFrame.Empty;
        }
    }
}
