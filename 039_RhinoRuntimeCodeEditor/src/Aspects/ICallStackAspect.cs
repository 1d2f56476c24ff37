/*
 * Declares the contract for a call stack view whose entries are either context items or frame
 * items, both carrying a task state, a current flag and expand and reduce calls. The aspect lists
 * entries for selection, keeps a group of locked contexts with lock and unlock calls, and moves
 * between frames through async methods and bound commands.
 */
using Rhino.Runtime.Code.Execution;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    //- This aspect does implement locking on threads and prints!

    public interface ICallStackTask : IDebugItem, IExpandable { }

    /// <summary>
    /// Entry for an execution context, with flags for showing and holding its lock.
    /// </summary>
    public interface ICallStackContextItem : ICallStackItem
    {
        ContextIdentity Context { get; }

        bool IsShowingContextLock { get; set; }
        bool IsLockedContext { get; set; }
    }

    /// <summary>
    /// Entry for one frame of one thread.
    /// </summary>
    public interface ICallStackFrameItem : ICallStackItem
    {
        ExecThread Thread { get; }
        ExecFrame Frame { get; }
    }

    public interface ICallStackItem : IDebugItem, IExpandable
    {
        CallStackTaskState State { get; }
        bool IsCurrent { get; }

        void TryExpand();
        void TryReduce();
    }

    /// <summary>
    /// Shared by context and frame entries to report where their task stands.
    /// </summary>
    public enum CallStackTaskState
    {
        Awaiting,
        Paused,
        PausedOnBreakPoint,
        CompletedErrored,
        Completed,
        Disconnected,
        Stopped,
    }

    public interface ICallStackAspect :
        IDebugAspect<ICallStackItem>,
        ISelectListAspect<ICallStackItem>,
        IAspectWithPrefs
    {
        ContextIdentityGroup LockedContexts { get; set; }

        bool ShowContextLocks { get; set; }

        void LockContext(ContextIdentity id);
        void UnlockContext(ContextIdentity id);

        void TryReduce();

        bool HasPrevFrame { get; }
        bool HasNextFrame { get; }

        ExecFrame CurrentFrame { get; }

        Task PrevFrame();
        Task NextFrame();

        IToggleCommand ToggleLockingContextsCommand { get; set; }
        ICommand PrevFrameCommand { get; set; }
        ICommand NextFrameCommand { get; set; }
        ICommand CollapseCommand { get; set; }
    }
}
