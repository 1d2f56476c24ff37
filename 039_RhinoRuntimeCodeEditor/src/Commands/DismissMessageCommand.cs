/*
 * Pops the top message off the editor's message stack when run. CanExecute tracks whether an error
 * message is present, and it is re-checked each time the stack's Count property reports a change.
 * If popping throws, the failure is logged and a new error message built from GetErrorMessage is
 * pushed onto the stack.
 */
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class DismissMessageCommand<TEditor> : EditorCommand<TEditor>
      where TEditor:IEditor
    {
        protected DismissMessageCommand()
        {}

        #region Methods

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind<int>(_ =>
            {
                OnModelChanged();
            },
            editor.Messages, nameof(MessageStack.Count));
        }

        public override Task Execute(CancellationToken token)
        {
            try
            {
                m_editor.Messages.Pop();
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error dismissing message | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            // The message TryFind finds is discarded; only whether any message of kind Error
            // exists matters.
            CanExecute = m_editor.Messages.TryFind(
              MessageKind.Error, out var _);
        }
        #endregion
    }
}
