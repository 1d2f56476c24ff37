using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
    /// <summary>
    /// Represents a method that handles changes to the action stack.
    /// </summary>
    /// <param name="stack">The action stack that has changed.</param>
    public delegate void ActionStackChanged(IActionStack stack);
    
    /// <summary>
    /// Represents a base class for managing undoable and redoable actions.
    /// Inherits from <see cref="AspectWithPrefs"/> to support persistent preferences.
    /// This class serves as the foundation for implementing action stacks that can perform, undo, and redo actions,
    /// supporting asynchronous operations and can notify about changes in the stack. Derived classes are expected
    /// to provide the undo and redo error messages.
    /// </summary>
    public abstract class ActionStack : AspectWithPrefs, IActionStack
    {
        /// <summary>
        /// A single message identity is shared by undo and redo errors from this stack.
        /// </summary>
        protected readonly Guid m_errId = Guid.NewGuid();
        protected readonly Stack<IAction> m_undoStack;
        protected readonly Stack<IAction> m_redoStack;
        protected MessageStack m_messages = new();
        protected bool m_enabled = true;

        /// <summary>
        /// Happens when the stack changes.
        /// </summary>
        public event ActionStackChanged Changed;

        /// <summary>
        /// Gets the error message shown when an undo fails.
        /// </summary>
        protected abstract string GetUndoErrorMessage();

        /// <summary>
        /// Gets the error message shown when a redo fails.
        /// </summary>
        protected abstract string GetRedoErrorMessage();

        public bool Enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        /// <summary>
        /// Gets the number of actions that can be undone in the stack.
        /// </summary>
        public int UndoCount => m_undoStack.Count;

        /// <summary>
        /// Gets the number of actions that can be redone in the stack.
        /// </summary>
        public int RedoCount => m_redoStack.Count;

        /// <summary>
        /// Gets the action stack messages stack.
        /// </summary>
        public MessageStack Messages
        {
            get => m_messages;
            set
            {
                if (m_messages == value)
                {
                    return;
                }

                m_messages = value ?? new MessageStack();
                OnPropertyChanged(nameof(Messages));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionStack"/> class with an optional capacity for the stacks.
        /// </summary>
        /// <param name="capacity">The initial capacity of the undo and redo stacks.</param>
        public ActionStack(int capacity = 50)
        {
            // Capacity only sizes the initial storage; the stacks are not limited to it.
            m_undoStack = new Stack<IAction>(capacity);
            m_redoStack = new Stack<IAction>(capacity);
        }

        /// <summary>
        /// Undoes the last action in the undo stack and moves it to the redo stack.
        /// </summary>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous undo operation.</returns>
        public async Task UndoLast(CancellationToken token)
        {
            if (m_undoStack.Count > 0)
            {
                try
                {
                    // The action is popped before it runs; on failure it is put back so both
                    // stacks stay as they were.
                    var action = m_undoStack.Pop();
                    try
                    {
                        await UndoAction(action, token);
                    }
                    catch
                    {
                        m_undoStack.Push(action);
                        throw;
                    }

                    // It moves to the redo stack only after the undo succeeded.
                    m_redoStack.Push(action);

                    OnStackChanged();
                }
                catch (Exception e)
                {
                    // Errors are logged and posted to Messages instead of being rethrown, so
                    // callers do not see failures.
                    RhinoCode.Logger.Error($"Error in undo | {e}");

                    m_messages.Push(
                        new(m_errId, GetUndoErrorMessage(), MessageKind.Error)
                    );
                }
            }
        }

        /// <summary>
        /// Redoes the last action from the redo stack and moves it back to the undo stack.
        /// </summary>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous redo operation.</returns>
        public async Task RedoLast(CancellationToken token)
        {
            if (m_redoStack.Count > 0)
            {
                try
                {
                    // The action is popped before it runs; on failure it is put back so both
                    // stacks stay as they were.
                    var action = m_redoStack.Pop();
                    try
                    {
                        await RedoAction(action, token);
                    }
                    catch
                    {
                        m_redoStack.Push(action);
                        throw;
                    }

                    m_undoStack.Push(action);

                    OnStackChanged();
                }
                catch (Exception e)
                {
                    RhinoCode.Logger.Error($"Error in redo | {e}");

                    m_messages.Push(
                        new(m_errId, GetRedoErrorMessage(), MessageKind.Error)
                    );
                }
            }
        }

        /// <summary>
        /// Creates a scope that pushes the specified <paramref name="action"/> onto the undo stack.
        /// </summary>
        /// <param name="action">The action to be executed and potentially undone.</param>
        /// <returns>An IDisposable object representing the scope of the action.</returns>
        public virtual IWith With(IAction action)
        {
            return new W(this, true, action);
        }

        /// <summary>
        /// Creates a scope that conditionally push the specified <paramref name="action"/> onto the undo stack.
        /// </summary>
        /// <param name="push">The condition to determine if the action should be pushed onto the undo stack.</param>
        /// <param name="action">The action to be executed and potentially undone.</param>
        /// <returns>An IDisposable object representing the scope of the action.</returns>
        public virtual IWith With(bool push, IAction action)
        {
            return new W(this, push, action);
        }

        /// <summary>
        /// Peeks on the top undo action and returns its identity.
        /// </summary>
        /// <returns>The <see cref="ActionIdentity"/> representing the undo action.</returns>
        public ActionIdentity PeekUndo()
        {
            return m_undoStack.Count > 0
                ? m_undoStack.Peek().Identity
                : ActionIdentity.None;
        }

        /// <summary>
        /// Peeks on the top redo action and returns its identity.
        /// </summary>
        /// <returns>The <see cref="ActionIdentity"/> representing the redo action.</returns>
        public ActionIdentity PeekRedo()
        {
            return m_redoStack.Count > 0
                ? m_redoStack.Peek().Identity
                : ActionIdentity.None;
        }

        /// <summary>
        /// Pushes a new action onto the undo stack, and clears the redo stack.
        /// </summary>
        /// <param name="action">The action to be pushed onto the undo stack.</param>
        public void Push(IAction action)
        {
            if (action is null)
                throw new ArgumentNullException(nameof(action));

            // While disabled the action is dropped silently and the redo history is kept.
            if (Enabled)
            {
                m_undoStack.Push(action);
                // A new action invalidates the redo history.
                m_redoStack.Clear();
                OnStackChanged();
            }
        }

        /// <summary>
        /// Attempts to pop the last action from the undo stack and clears the redo stack.
        /// </summary>
        /// <param name="action">The action that was popped from the undo stack, if any.</param>
        /// <returns>True if an action was successfully popped; otherwise, false.</returns>
        public bool TryPop(out IAction action)
        {
            action = null;
            if (Enabled && m_undoStack.Count > 0)
            {
                action = m_undoStack.Pop();
                m_redoStack.Clear();

                OnStackChanged();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to pop the last action from the undo stack and clears the redo stack.
        /// </summary>
        /// <param name="filter">The filter to search the appropriate action.</param>
        /// <returns>True if an action was successfully popped; otherwise, false.</returns>
        public bool TryPop(Func<IAction, bool> filter)
        {
            if (Enabled)
            {
                // Actions that match the filter are removed; the others pass through a temporary
                // stack twice, which keeps their original order.
                var s = new Stack<IAction>();
                while (m_undoStack.Count > 0)
                {
                    var e = m_undoStack.Pop();
                    if (!filter(e))
                    {
                        s.Push(e);
                    }
                }

                while (s.Count > 0)
                {
                    m_undoStack.Push(s.Pop());
                }

                // This returns true and clears redo while enabled, even when the filter matched
                // nothing.
                m_redoStack.Clear();

                OnStackChanged();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears both the undo and redo stacks.
        /// </summary>
        public void Clear()
        {
            // Clear ignores Enabled.
            m_undoStack.Clear();
            m_redoStack.Clear();
            OnStackChanged();
        }

        /// <summary>
        /// Defines the "undo" operation of an action.
        /// </summary>
        /// <param name="action">The action to be undone.</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous undo operation.</returns>
        protected virtual Task UndoAction(IAction action, CancellationToken token)
        {
            return action.Undo(token);
        }

        /// <summary>
        /// Defines the "redo" operation of an action.
        /// </summary>
        /// <param name="action">The action to be undone.</param>
        /// <param name="token">The token to monitor for cancellation requests.</param>
        /// <returns>A task that represents the asynchronous redo operation.</returns>
        protected virtual Task RedoAction(IAction action, CancellationToken token)
        {
            return action.Redo(token);
        }

        /// <summary>
        /// Handles changes in the action stack.
        /// </summary>
        protected virtual void OnStackChanged()
        {
            Changed?.Invoke(this);
        }

        /// <summary>
        /// Implements the IDisposable interface to allow using a scope-based action.
        /// </summary>
        public class W : IWith
        {
            protected readonly ActionStack m_stack;
            protected readonly IAction m_action;
            protected bool m_push;

            public W(ActionStack stack, bool condition, IAction action)
            {
                // A null action is allowed only when nothing will be pushed.
                if (condition && action is null)
                    throw new ArgumentNullException(nameof(action), "Action can not be null when push is requested");

                m_stack = stack;
                m_push = condition;
                m_action = action;
            }

            public virtual async Task TryExecute(Func<Task> action)
            {
                try
                {
                    await action();
                }
                catch
                {
                    // A failed operation cancels the pending push, so the undo stack records only
                    // work that finished.
                    m_push = false;
                    throw;
                }
            }

            public virtual async Task<TValue> TryExecuteAsync<TValue>(Func<Task<TValue>> action)
            {
                try
                {
                    return await action();
                }
                catch
                {
                    m_push = false;
                    throw;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // The action is pushed when the scope is disposed, so it lands on the undo stack
                // after the work inside the scope.
                if (disposing && m_push)
                {
                    m_stack.Push(m_action);
                }
            }
        }
    }
}
