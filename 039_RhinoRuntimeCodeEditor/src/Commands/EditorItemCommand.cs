/*
 * Base for commands that act on one item fixed at construction. The token-only Execute wraps that
 * item in CommandArgs and forwards it to the abstract argument-taking Execute, while a null item
 * makes the call complete with nothing done.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class EditorItemCommand<TEditor, TItem> :
      EditorCommand<TEditor>,
      IOneCommand<TItem>
      where TEditor:IEditor
    {
        protected TItem m_item;

        protected EditorItemCommand()
        {}

        protected EditorItemCommand(TEditor editor, TItem item)
        {
            m_editor = editor;
            m_item = item;
        }

        #region Methods

        public abstract bool CanExecuteWith(TItem item);

        public override Task Execute(CancellationToken token)
        {
            return m_item == null ?
              Task.CompletedTask :
              Execute(new CommandArgs<TItem>(m_item), token);
        }

        public abstract Task Execute(
          CommandArgs<TItem> args, CancellationToken token);

        #endregion
    }
}
