/*
 * Opens a package-adding dialog for the code currently active in the editor. Derived classes
 * supply the dialog through OpenDialog, and the command is enabled as soon as it is bound.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class PackageAddCommand<TEditor, TOwner>
        : EditorCommand<TEditor, TOwner>
        where TEditor : IEditor
    {
        public PackageAddCommand(TOwner owner) : base(owner)
        { }

        protected abstract void OpenDialog(TOwner owner, Code code);

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            CanExecute = true;
        }

        public override Task Execute(TOwner owner, CancellationToken token)
        {
            try
            {
                // With no current code nothing happens, and the task still completes. Exceptions
                // from OpenDialog are logged and shown as an error prompt.
                if (m_editor.Codes.TryGetCurrent(out Code code))
                {
                    OpenDialog(owner, code);
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error closing examples | {ex}");
                m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }
            return Task.CompletedTask;
        }
    }
}
