/*
 * Declares an undo and redo stack of actions. It has an enable switch, counts, peeks at the next
 * identities, push and pop, clearing, a message stack and a change event. With returns an IWith
 * scope for an action, and its other overload also takes a condition.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Threading;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands;

public interface IActionStack : IAspectWithPrefs
{
    // -- event --
    event ActionStackChanged Changed;

    bool Enabled { get; set; }

    int UndoCount { get; }

    int RedoCount { get; }

    Task UndoLast(CancellationToken token);
    Task RedoLast(CancellationToken token);

    ActionIdentity PeekUndo();
    ActionIdentity PeekRedo();

    void Push(IAction action);
    /// <summary>
    /// The out overload returns the popped action, while the filter overload only reports whether a
    /// pop happened.
    /// </summary>
    bool TryPop(out IAction action);

    bool TryPop(Func<IAction, bool> filter);

    void Clear();

    MessageStack Messages { get; set; }

    IWith With(IAction action);
    IWith With(bool condition, IAction action);
}
