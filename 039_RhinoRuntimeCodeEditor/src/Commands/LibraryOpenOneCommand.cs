/*
 * Base for commands that open a single library item, either passed at construction or supplied
 * through CommandArgs. The parameterless Execute forwards a stored item to the abstract overload
 * that takes arguments, and does nothing when no item was given.
 */
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class LibraryOpenOneCommand<TEditor, TAspect> : LibraryCommand<TEditor, TAspect>, ICommand<CommandArgs<ILibraryItem>> where TEditor: IEditor where TAspect: ILibraryAspect
  {
    protected readonly AddOptions m_options;
    protected ILibraryItem m_item;

    protected LibraryOpenOneCommand(AddOptions addOptions)
    {
      m_options = addOptions;
      CanExecute = true;
    }

    protected LibraryOpenOneCommand(AddOptions addOptions, ILibraryItem item)
    {
      m_options = addOptions;
      m_item = item;
      // Only items that carry code start enabled. Without an item, the command stays enabled and
      // waits for arguments.
      CanExecute = item.TryGet(out ICode _);
    }

    public override Task Execute(CancellationToken token)
    {
      return m_item == null ? Task.CompletedTask : Execute(new CommandArgs<ILibraryItem>(m_item), token);
    }

    public abstract Task Execute(CommandArgs<ILibraryItem> args, CancellationToken token);

    protected virtual void OnModelChanged()
    { }
  }
}
