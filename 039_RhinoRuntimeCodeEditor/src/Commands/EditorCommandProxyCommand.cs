/*
 * Wraps a list of inner commands and forwards Execute to the one that m_selected indexes, so one
 * command slot can stand for several. Binding the proxy binds every inner command to the same
 * editor. It also subscribes to each inner command's Id, Title, Description and CanExecute
 * changes, which all go to the abstract OnCommandChanged. SelectCommand moves the index and copies
 * the chosen command's display state onto the proxy through OnSelectedChanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class EditorCommandProxyCommand<TEditor> : EditorCommand<TEditor>
        where TEditor:IEditor
    {
        protected readonly List<IEditorCommand> m_commands;
        /// <summary>
        /// Starts at 0, so Execute runs the first command before any SelectCommand call, though its
        /// title and state are not copied onto the proxy until OnSelectedChanged runs.
        /// </summary>
        protected int m_selected;

        protected EditorCommandProxyCommand(params IEditorCommand[] commands)
        {
            m_commands = new List<IEditorCommand>(commands);
        }

        #region Methods

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            m_commands.ForEach(c =>
            {
                c.Bind(editor);
                BindCommand(c);
            });
        }

        public override System.Threading.Tasks.Task Execute(System.Threading.CancellationToken token)
        {
            // An index past the end, or an empty list, gives null from ElementAtOrDefault, so
            // Execute completes without running anything.
            if (TryGetCommand(m_selected, out var cmd))
                return cmd.Execute(token);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected void BindCommand(IEditorCommand command)
        {
            // nameof on the proxy's own properties just yields the strings "Id", "Title",
            // "Description" and "CanExecute", which are used here as property names on the inner
            // command.
            Bind(() =>
            {
                OnCommandChanged(command);
            }, command, nameof(Id));
            Bind(() =>
            {
                OnCommandChanged(command);
            }, command, nameof(Title));
            Bind(() =>
            {
                OnCommandChanged(command);
            }, command, nameof(Description));
            Bind(() =>
            {
                OnCommandChanged(command);
            }, command, nameof(CanExecute));
        }

        protected abstract void OnCommandChanged(IEditorCommand command);

        protected virtual void OnSelectedChanged(IEditorCommand command)
        {
            Id = command.Id;
            Title = command.Title;
            LongTitle = command.LongTitle;
            Description = command.Description;
            CanExecute = command.CanExecute;
        }

        protected void SelectCommand(IEditorCommand command)
        {
            // A command that is not in the list is ignored, leaving both the selection and the
            // displayed state unchanged.
            if (TryGetIndex(command, out var index))
            {
                m_selected = index;
                OnSelectedChanged(command);
            }
        }

        protected bool TryGetCommand(int index, out IEditorCommand command)
        {
            command = m_commands.ElementAtOrDefault(index);
            return command != null;
        }

        protected IEditorCommand GetCommand(int index)
        {
            // Unlike TryGetCommand, an out-of-range index here throws ArgumentOutOfRangeException.
            return m_commands[index];
        }

        protected bool TryGetIndex(IEditorCommand command, out int index)
        {
            index = m_commands.IndexOf(command);
            return index >= 0;
        }

        protected override string GetErrorMessage()
        {
            return string.Empty;
        }
        #endregion
    }
}
