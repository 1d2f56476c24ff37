/*
 * An undoable operation that has an identity and asynchronous, cancellable Undo and Redo.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands;

public interface IAction
{
    ActionIdentity Identity { get; }
    Task Undo(CancellationToken token);
    Task Redo(CancellationToken token);
}
