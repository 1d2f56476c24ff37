/*
 * Describes an undoable action that also carries captions for its undo and redo entries.
 */
using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects;


public interface ITextAction : IAction
{
   public string UndoText { get; }
   public string RedoText { get; }
}
