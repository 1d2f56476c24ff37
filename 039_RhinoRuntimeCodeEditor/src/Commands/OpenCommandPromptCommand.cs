/*
 * Asks the editor's prompts aspect to select a command and runs the result through the abstract
 * ExecuteCommand with the parent and token. It is enabled from construction. A null selection runs
 * nothing, and any exception, including one thrown by the chosen command, is logged and pushed as
 * an error message.
 */
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class OpenCommandPromptCommand<TEditor, TParent> :
      EditorCommand<TEditor, TParent>
      where TEditor:IEditor
    {
        protected OpenCommandPromptCommand()
        {
            CanExecute = true;
        }

        #region Methods

        protected abstract Task ExecuteCommand(
          ICommand command, TParent parent, CancellationToken token);

        public override async Task Execute(TParent parent, CancellationToken token)
        {
            try
            {
                var cmd = await m_editor.Prompts.SelectCommandAsync();
                if (cmd != null)
                    await ExecuteCommand(cmd, parent, token);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error opening command prompt | {ex}");
                m_editor.Messages.Push(new Message(m_msgId,
                  GetErrorMessage(), MessageKind.Error));
            }
        }
        #endregion
    }
}
