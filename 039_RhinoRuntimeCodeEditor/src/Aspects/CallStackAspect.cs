/*
 * Builds and maintains a tree of call-stack items from debugger results. Top-level context items
 * hold either thread items or, for a single thread, frame items directly. Debugger attach and
 * reset drop the tree, while pause, detach and change rebuild it through RefreshCallStack, which
 * filters contexts by the debugger thread's current frame and turns each kept context into one
 * item via CreateItem. Context items share a lock group with the aspect: toggling an item's lock
 * adds or removes its context, and changes to the group are pushed back to the items. Frame
 * navigation moves the selection within the current paused thread's frames and keeps HasPrevFrame
 * and HasNextFrame in step, while subclasses supply the item factories and all display text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace Rhino.Runtime.Code.Editor.Aspects {
  /// <summary>
  /// Items are compared with the default equality comparer passed in the constructor. Derived
  /// classes must implement the item factories and every text getter declared near the end.
  /// </summary>
  public abstract class CallStackAspect : DebugAspect<CallStackAspect.BaseTaskItem,ICallStackItem>,ICallStackAspect {
    #region BaseTaskItem owned types

    /// <summary>
    /// Base of every node in the tree. It holds the owning aspect so context items can push lock
    /// changes back to it, plus the task state and whether the node is the current one.
    /// </summary>
    public abstract class BaseTaskItem : DebugAspect<BaseTaskItem,ICallStackItem>.DebugItem,ICallStackItem {
      protected readonly CallStackAspect m_model;

      public CallStackTaskState State { get; private set; }
      public bool IsCurrent { get; protected set; }

      protected BaseTaskItem(CallStackAspect model,CallStackTaskState state,bool current) {
        this.m_model = model;
        this.State = state;
        this.IsCurrent = current;
      }

      /// <summary>
      /// Expands only this node; children keep their own expanded state.
      /// </summary>
      public virtual void TryExpand() {
        SetExpanded(true);
      }
      /// <summary>
      /// Collapses depth-first: each child collapses its own children before this node's Expanded
      /// flag is cleared, so a later expand shows a fully reduced subtree.
      /// </summary>
      public virtual void TryReduce() {
        this.m_childs.ForEach(c => c.TryReduce());
        this.Expanded = false;
      }
    }

    public abstract class BaseContextItem : BaseTaskItem,ICallStackContextItem {
      protected bool m_showLock;
      protected bool m_locked;

      public ContextIdentity Context { get; private set; }

      /// <summary>
      /// Notification is raised only when the value differs, so repeated assignments from
      /// ShowContextLocks stay silent.
      /// </summary>
      public bool IsShowingContextLock {
        get => m_showLock;
        set {
          if(value!=m_showLock) {
            m_showLock = value;
            OnPropertyChanged();
          }
        }
      }
      /// <summary>
      /// A change is also written through to the aspect's lock group. LockContext and UnlockContext
      /// check membership first, so a value that already matches the group leaves the group as it
      /// is, and nothing is written while no group is set.
      /// </summary>
      public bool IsLockedContext {
        get => m_locked;
        set {
          if(value!=m_locked) {
            m_locked = value;
            OnPropertyChanged();
            if(m_locked) { m_model.LockContext(this.Context); } else { m_model.UnlockContext(this.Context); }
          }
        }
      }

      protected BaseContextItem(CallStackAspect model,ContextIdentity context,CallStackTaskState state,bool current) : base(model,state,current) {
        this.Context = context;
        this.IsCurrent = current;
        this.Title = context.Name;
      }
    }
    /// <summary>
    /// Top-level item for a context with zero or several threads; in the several-thread case
    /// CreateItem fills it with ThreadItem children.
    /// </summary>
    public class ContextItem : BaseContextItem {
      public ContextItem(CallStackAspect model, ContextIdentity context,CallStackTaskState state,bool current, string description,bool expanded) : base(model,context,state,current) {
        this.Description = description;
        this.IsExpandable = true;
        this.Expanded = expanded;
      }
      public void AddThreadItem(ThreadItem item) {
        m_childs.Add(item);
      }
    }
    /// <summary>
    /// Top-level item for a context with exactly one thread, merging context and thread into one
    /// node whose children are the frames. It is the only top-level item type TryGetCurrentTask can
    /// match.
    /// </summary>
    public class ContextThreadItem : BaseContextItem,ICallStackThreadItem {
      protected string m_threadName = string.Empty;

      public ExecThread Thread {get;}
      public string ThreadName { get => m_threadName; protected set {
          // Null names are stored as empty text, so ThreadName never returns null.
          var v = value??string.Empty;
          if(m_threadName!=v) {
            m_threadName=v;
            OnPropertyChanged();
          }
        }
      }

      public ContextThreadItem(CallStackAspect model, ContextIdentity context, CallStackTaskState state,ExecThread thread, bool current, string threadname, string description,bool expanded) : base(model,context,state,current) {
        this.Thread = thread;
        this.ThreadName = threadname;
        this.Description = description;
        this.IsExpandable = true;
        this.Expanded = expanded;
      }

      /// <summary>
      /// The cast holds as long as children come only from AddFrameItem.
      /// </summary>
      public IEnumerable<ICallStackFrameItem> GetFrameItems() { return this.Children.Cast<ICallStackFrameItem>(); }
      public void AddFrameItem(FrameItem item) {
        m_childs.Add(item);
      }
    }

    /// <summary>
    /// Thread node nested under a ContextItem. Its title doubles as the thread name, and its parent
    /// link is set here because it is not a top-level item.
    /// </summary>
    public class ThreadItem : BaseTaskItem,ICallStackThreadItem {
      public string ThreadName => this.Title;

      public ExecThread Thread { get;} = ExecThread.Empty;

      public ThreadItem(CallStackAspect model,CallStackTaskState state,ExecThread thread, bool current, string title, bool expanded,BaseTaskItem parent) : base(model,state,current) {
        this.m_parent = parent;
        this.Thread = thread;
        this.Title = title;
        this.IsExpandable = true;
        this.Expanded = expanded;
      }

      public IEnumerable<ICallStackFrameItem> GetFrameItems() { return this.Children.Cast<ICallStackFrameItem>(); }
      public void AddFrameItem(FrameItem item) {
        m_childs.Add(item);
      }
    }

    public class FrameItem : BaseTaskItem,ICallStackFrameItem {
      public ExecThread Thread { get; }
      public ExecFrame Frame { get; }

      /// <summary>
      /// A current frame gets PausedOnBreakPoint and every other frame gets Paused; frames are
      /// never expandable.
      /// </summary>
      public FrameItem(CallStackAspect model, ExecThread thread, ExecFrame frame,bool current,BaseTaskItem parent) : base(model,current?CallStackTaskState.PausedOnBreakPoint:CallStackTaskState.Paused,current) {
        this.m_parent = parent;
        this.Thread = thread;
        this.Frame = frame;
        this.IsCurrent = current;
        this.Title = this.Frame.FrameId.Name;
        this.IsExpandable = false;
        this.Expanded = false;
      }
    }
    #endregion

    /// <summary>
    /// Shared lock group, null when locking is not in use; LockContext and UnlockContext do nothing
    /// while it is null.
    /// </summary>
    protected ContextIdentityGroup m_locks = null;
    protected bool m_showLocks;
    protected bool m_hasPrevFrame;
    protected bool m_hasNextFrame;
    protected IToggleCommand m_toggleLocksCmd;
    protected ICommand m_prevFrameCmd;
    protected ICommand m_nextFrameCmd;
    protected ICommand m_collapseCmd;

    /// <summary>
    /// A change is pushed to every top-level context item through OnShowContextLocksChanged; items
    /// built later pick up the value in CreateItem.
    /// </summary>
    public bool ShowContextLocks {
      get => m_showLocks;
      set {
        if(m_showLocks!=value) {
          m_showLocks = value;
          OnPropertyChanged();
          OnShowContextLocksChanged();
        }
      }
    }
    public bool HasPrevFrame {
      get => m_hasPrevFrame;
      set {
        if(m_hasPrevFrame!=value) {
          m_hasPrevFrame = value;
          OnPropertyChanged();
        }
      }
    }
    public bool HasNextFrame {
      get => m_hasNextFrame;
      set {
        if(m_hasNextFrame!=value) {
          m_hasNextFrame = value;
          OnPropertyChanged();
        }
      }
    }
    /// <summary>
    /// Swapping the group moves the CollectionChanged subscription from the old group to the new
    /// one, so only the current group drives item lock flags. Setting null, as Dispose does, only
    /// unsubscribes.
    /// </summary>
    public ContextIdentityGroup LockedContexts {
      get => m_locks;
      set {
        if(m_locks==value) { return; }

        EndLocks(m_locks);
        m_locks = value;
        BeginLocks(m_locks);
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Recomputed in OnSelectedChanged: it is the selected thread's current frame or the selected
    /// frame, Empty when those are null, and null for any other selection.
    /// </summary>
    public ExecFrame CurrentFrame { get; protected set; }

    public IToggleCommand ToggleLockingContextsCommand {
      get => m_toggleLocksCmd;
      set {
        if(m_toggleLocksCmd==value) { return; }

        m_toggleLocksCmd = value;
        OnPropertyChanged();
      }
    }
    public ICommand PrevFrameCommand {
      get => m_prevFrameCmd;
      set {
        if(m_prevFrameCmd==value) { return; }

        m_prevFrameCmd = value;
        OnPropertyChanged();
      }
    }
    public ICommand NextFrameCommand {
      get => m_nextFrameCmd;
      set {
        if(m_nextFrameCmd==value) { return; }

        m_nextFrameCmd = value;
        OnPropertyChanged();
      }
    }

    public ICommand CollapseCommand {
      get => m_collapseCmd;
      set {
        if(m_collapseCmd==value) { return; }

        m_collapseCmd = value;
        OnPropertyChanged();
      }
    }

    public CallStackAspect() : base(EqualityComparer<BaseTaskItem>.Default) { }

    /// <summary>
    /// Moves the selection to the next higher frame index. Example with 4 frames: len is 3, and
    /// with frame 1 selected next is 2, so HasPrevFrame is true (3-2 is 1) and HasNextFrame is
    /// true. With nothing selected or a non-frame selection, IndexOf gives -1, which is clamped to
    /// 0, so frame 1 is chosen. Nothing happens unless TryGetCurrentTask finds a matching thread
    /// item.
    /// </summary>
    public Task PrevFrame() {
      if(this.TryGetCurrentTask(out var task)) {
        // CreateItem adds frame items in Frames order, so a position in this array matches the
        // same position among the task's frame items.
        var frames = task.Thread.Frames.ToArray();
        var len = frames.Length-1;
        var index = (this.Selected is ICallStackFrameItem fi) ? Array.IndexOf(frames,fi.Frame) : -1;
        index = index<=0?0:index;
        var next = index+1;
        // Clamped to the last index, so at the last frame the selection stays put and HasPrevFrame
        // turns false. With no frames len is -1, next becomes -1, ElementAtOrDefault yields null
        // and the selection is kept.
        next = next>=len?len:next;
        if(task.GetFrameItems().ElementAtOrDefault(next) is FrameItem selected) {
          this.Selected = selected;
        }
        this.HasPrevFrame = (len-next)>=1;
        this.HasNextFrame = next>0;
      }
      return Task.CompletedTask;
    }
    /// <summary>
    /// Mirror of PrevFrame toward index 0. Example with 4 frames and frame 2 selected: next is 1,
    /// HasPrevFrame is true (3-1) and HasNextFrame is true. From frame 1, next is 0 and
    /// HasNextFrame becomes false; index 0 or no selection stays at 0.
    /// </summary>
    public Task NextFrame() {
      if(this.TryGetCurrentTask(out var task)) {
        var frames = task.Thread.Frames.ToArray();
        var len = frames.Length-1;
        var index = (this.Selected is ICallStackFrameItem fi) ? Array.IndexOf(frames,fi.Frame) : -1;
        index = index<=0?0:index;
        var next = index-1;
        next = next<=0?0:next;
        if(task.GetFrameItems().ElementAtOrDefault(next) is FrameItem selected) {
          this.Selected = selected;
        }
        this.HasPrevFrame = (len-next)>=1;
        this.HasNextFrame = next>0;
      }
      return Task.CompletedTask;
    }

    /// <summary>
    /// Contains keeps the group free of duplicates, so locking twice adds the context once.
    /// </summary>
    public void LockContext(ContextIdentity contextId) {
      if(this.m_locks==null) { return; }
      if(!m_locks.Contains(contextId)) {
        m_locks.Add(contextId);
      }
    }
    public void UnlockContext(ContextIdentity contextId) {
      if(this.m_locks==null) { return; }
      if(m_locks.Contains(contextId)) {
        m_locks.Remove(contextId);
      }
    }

    /// <summary>
    /// Collapses every top-level item and its subtree, then lets subclasses react through
    /// OnCallStackItemsChanged.
    /// </summary>
    public void TryReduce() {
      this.m_items.ForEach(i => i.TryReduce());
      this.OnCallStackItemsChanged();
    }

    /// <summary>
    /// A newly attached debugger starts with an empty tree. This drop runs through InvokeEvent, as
    /// do the rebuilds on detach and pause.
    /// </summary>
    protected override void OnDebuggerAttached(Guid id,IExecTracer tracer) {
      base.OnDebuggerAttached(id,tracer);
      this.InvokeEvent(() => { DropCallStack(); });
    }
    protected override void OnDebuggerDetached(IExecTracer tracer) {
      base.OnDebuggerDetached(tracer);
      this.InvokeEvent(() => { RefreshCallStack(); });
    }
    protected override void OnDebuggerPaused(IDebugControls controls) {
      base.OnDebuggerPaused(controls);
      this.InvokeEvent(() => { RefreshCallStack(); });
    }
    /// <summary>
    /// Unlike attach, detach and pause, change and reset update the tree directly rather than
    /// through InvokeEvent.
    /// </summary>
    protected override void OnDebuggerChanged(IDebugControls controls) {
      base.OnDebuggerChanged(controls);
      this.RefreshCallStack();
    }
    protected override void OnDebuggerReset(IDebugControls controls) {
      base.OnDebuggerReset(controls);
      this.DropCallStack();
    }

    /// <summary>
    /// CurrentFrame's setter raises no notification, so the change is announced explicitly after
    /// recomputing it.
    /// </summary>
    protected override void OnSelectedChanged() {
      base.OnSelectedChanged();
      this.CurrentFrame = GetCurrentFrame();
      OnPropertyChanged(nameof(CurrentFrame));
    }

    /// <summary>
    /// Resyncs every top-level context item's lock flag with the group. The handler is detached
    /// during the loop because each flag change calls LockContext or UnlockContext on this same
    /// group; it is re-attached afterwards.
    /// </summary>
    protected void OnContextGroupChanged(object sender,NotifyCollectionChangedEventArgs e) {
      var locks = this.m_locks;
      if(locks==null) { return; }
      locks.CollectionChanged -= OnContextGroupChanged;
      foreach(var context in m_items.OfType<BaseContextItem>()) {
        context.IsLockedContext = locks.Contains(context.Context);
      }
      locks.CollectionChanged += OnContextGroupChanged;
    }
    protected virtual void OnShowContextLocksChanged() {
      foreach(var context in m_items.OfType<BaseContextItem>()) {
        context.IsShowingContextLock = this.m_showLocks;
      }
    }
    /// <summary>
    /// Empty hook called after each rebuild, drop or collapse of the tree.
    /// </summary>
    protected virtual void OnCallStackItemsChanged() {
    }
    protected virtual void BeginLocks(ContextIdentityGroup locks) {
      if(locks!=null) {
        locks.CollectionChanged += OnContextGroupChanged;
      }
    }
    protected virtual void EndLocks(ContextIdentityGroup locks) {
      if(locks!=null) {
        locks.CollectionChanged -= OnContextGroupChanged;
      }
    }

    /// <summary>
    /// Factories for the four item kinds; CreateItem chooses which ones are used and passes the
    /// parent links.
    /// </summary>
    protected abstract ContextItem CreateContextItem(ContextIdentity context,CallStackTaskState state,bool current,string description,bool expanded);
    protected abstract ContextThreadItem CreateContextThreadItem(ContextIdentity context,CallStackTaskState state,ExecThread thread,bool current,string threadname,string description,bool expanded);
    protected abstract ThreadItem CreateThreadItem(CallStackTaskState state,ExecThread thread,bool current,string title,bool expanded,BaseTaskItem parent);
    protected abstract FrameItem CreateFrameItem(ExecThread thread,ExecFrame frame,bool current,BaseTaskItem parent);

    /// <summary>
    /// Text providers. The no-thread, one-thread and many-thread description groups are chosen by
    /// task state in CreateItem.
    /// </summary>
    protected abstract string GetThreadName(ExecThreadId threadId);
    protected abstract string GetThreadPrefixManaged();
    protected abstract string GetThreadPrefixNative();
    protected abstract string GetNoThreadStoppedDescription();
    protected abstract string GetNoThreadDisconnectedDescription();
    protected abstract string GetNoThreadAwaitingDescription();
    protected abstract string GetOneThreadStoppedDescription();
    protected abstract string GetOneThreadDisconnectedDescription();
    protected abstract string GetOneThreadAwaitingDescription();
    protected abstract string GetOneThreadCompletedWithErrorsDescription();
    protected abstract string GetOneThreadCompletedDescription();
    protected abstract string GetOneThreadPausedDescription();
    protected abstract string GetOneThreadPausedAwaitingDescription();
    protected abstract string GetManyThreadsStoppedDescription();
    protected abstract string GetManyThreadsDisconnectedDescription();
    protected abstract string GetManyThreadsAwaitingDescription();
    protected abstract string GetManyThreadsCompletedWithErrorsDescription();
    protected abstract string GetManyThreadsCompletedDescription();
    protected abstract string GetManyThreadsPausedDescription();

    /// <summary>
    /// Rebuilds the top-level items from the debugger results. Without controls the tree is left
    /// untouched; with no runs it is cleared.
    /// </summary>
    protected void RefreshCallStack() {
      var controls = m_controls;
      if(controls==null) { return; }

      var results = controls.Results;
      var runs = results.GetRunCount();
      if(runs<=0) {
        m_items.Clear();
        OnCallStackItemsChanged();
        return;
      }

      var controlstate = controls.State;
      // Contexts are sorted by their default ordering and then reversed, so the highest comes
      // first in the tree.
      var contexts = results.GetContexts(runs).OrderBy(c=>c).Reverse().ToArray();
      // The debugger's thread supplies the frame that contexts are filtered by, and later the
      // initial navigation flags.
      var tcontext = GetDebuggerThread();

      var ctxs = new List<BaseContextItem>();
      // A context is yielded at most once, on its first matching thread, so each context produces
      // a single item here.
      foreach(var context in GetCodeContexts(results,runs,contexts,tcontext.CurrentFrame)) {
        // Threads are fetched again here because CreateItem switches on their count.
        var item = CreateItem(controlstate,results,context,results.GetThreads(runs,context).ToArray());
        ctxs.Add(item);
      }
      m_items.ReplaceAny(ctxs);

      // The selection is cleared so navigation restarts from the top frame: HasPrevFrame is true
      // when the debugger thread has more than one frame, and HasNextFrame is false.
      this.Selected = null;
      this.HasPrevFrame = tcontext.Frames.Length>1;
      this.HasNextFrame = false;
      OnCallStackItemsChanged();
    }
    protected void DropCallStack() {
      m_items.Clear();
      this.HasPrevFrame = false;
      this.HasNextFrame = false;
      OnCallStackItemsChanged();
    }

    /// <summary>
    /// Keeps a context when any of its threads has no frames, has a single frame with an Empty
    /// current frame, or has a frame referencing the given frame. A context with no threads
    /// produces nothing, since the inner loop never runs.
    /// </summary>
    protected IEnumerable<ContextIdentity> GetCodeContexts(IDebugData results,int runs,IEnumerable<ContextIdentity> contexts,ExecFrame frame) {
      foreach(var context in contexts) {
        foreach(var thread in results.GetThreads(runs,context)) {
          if(thread.Frames.Length==0) {
            yield return context;
            break;
          }
          if(thread.Frames.Length==1&&thread.CurrentFrame==ExecFrame.Empty) {
            yield return context;
            break;
          }
          if(thread.Frames.Any(f => f.Reference.References(frame))) {
            yield return context;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Builds one top-level item per context, shaped by thread count. None gives a childless
    /// ContextItem, one gives a ContextThreadItem holding frames, and more gives a ContextItem of
    /// ThreadItems. Each gets the current lock display, and its lock flag is false when there is no
    /// group.
    /// </summary>
    protected BaseContextItem CreateItem(DebugControlsState controlState,IDebugData results,ContextIdentity context,ExecThread[] threads) {
      var running = results.IsRunning(context);
      var current = (results.CurrentContext==context);

      switch(threads.Length) {
        case 0: {
            // Stopped maps to Stopped, Disconnected to Completed, and any other control state to
            // Awaiting while the context runs, otherwise Completed.
            var state = GetTaskState(controlState,running);
            var desc = (state==CallStackTaskState.Disconnected)?this.GetNoThreadDisconnectedDescription():(state==CallStackTaskState.Stopped)?this.GetNoThreadStoppedDescription():this.GetNoThreadAwaitingDescription();
            var ctx = this.CreateContextItem(context,state,current,desc,false);
            ctx.IsShowingContextLock = m_showLocks;
            ctx.IsLockedContext = m_locks?.Contains(context)??false;
            return ctx;
          }
        case 1: {
            var thread = threads[0];
            var state = GetTaskState(controlState,thread,current);
            var threadname = this.GetThreadName(thread.Id);
            // Paused and PausedOnBreakPoint fall through to GetOneThreadDescription, which can
            // append thread details.
            var desc = (state==CallStackTaskState.Stopped)?this.GetOneThreadStoppedDescription():(state==CallStackTaskState.Disconnected)?this.GetOneThreadDisconnectedDescription():(state==CallStackTaskState.Awaiting)?this.GetOneThreadAwaitingDescription():(state==CallStackTaskState.CompletedErrored)?this.GetOneThreadCompletedWithErrorsDescription():(state==CallStackTaskState.Completed)?this.GetOneThreadCompletedDescription():GetOneThreadDescription(thread.Id,state);
            // Only a thread paused on the breakpoint starts expanded.
            var item = this.CreateContextThreadItem(context,state,thread,current,threadname,desc,CallStackTaskState.PausedOnBreakPoint==state);
            item.IsShowingContextLock = m_showLocks;
            item.IsLockedContext = m_locks?.Contains(context)??false;
            // Only the first frame in Frames is marked current here, unlike the many-thread case,
            // which compares against CurrentFrame.
            var isfirst = true;
            foreach(var frame in thread.Frames) {
              var fitem = this.CreateFrameItem(thread,frame,isfirst,item);
              item.AddFrameItem(fitem);
              isfirst = false;
            }
            return item;
          }
        default: {
            var state = GetTaskState(controlState,threads);
            var desc = state==CallStackTaskState.Stopped?GetManyThreadsStoppedDescription():state==CallStackTaskState.Disconnected?GetManyThreadsDisconnectedDescription():state==CallStackTaskState.Awaiting?GetManyThreadsAwaitingDescription():state==CallStackTaskState.CompletedErrored?GetManyThreadsCompletedWithErrorsDescription():state==CallStackTaskState.Completed?GetManyThreadsCompletedDescription():GetManyThreadsPausedDescription();
            var cxt = this.CreateContextItem(context,state,current,desc,CallStackTaskState.PausedOnBreakPoint==state);
            cxt.IsShowingContextLock = m_showLocks;
            cxt.IsLockedContext = m_locks?.Contains(context)??false;
            foreach(var thread in threads) {
              // Currency is decided by thread id, and a current thread paused on the breakpoint
              // starts expanded.
              var tcurrent = results.CurrentThread.Id==thread.Id;
              var tstate = GetTaskState(controlState,thread,tcurrent);
              var ctx = this.CreateThreadItem(tstate,thread,tcurrent,GetThreadName(thread.Id),CallStackTaskState.PausedOnBreakPoint==tstate,cxt);
              foreach(var frame in thread.Frames) {
                // Here the current frame is the one equal to the thread's CurrentFrame, not simply
                // the first.
                var fitem = this.CreateFrameItem(thread,frame,thread.CurrentFrame==frame,ctx);
                ctx.AddFrameItem(fitem);
              }
              cxt.AddThreadItem(ctx);
            }
            return cxt;
          }
      }
    }
    /// <summary>
    /// Example: a breakpoint pause on a native thread gives the paused text, a line break, then the
    /// managed and native ids on two lines. Other ids add nothing after the paused text.
    /// </summary>
    protected string GetOneThreadDescription(ExecThreadId threadId,CallStackTaskState state) {
      var builder = new StringBuilder();
      builder.Append(state==CallStackTaskState.PausedOnBreakPoint?this.GetOneThreadPausedDescription():this.GetOneThreadPausedAwaitingDescription());
      if(this.TryGetThreadInfo(threadId,out var info)) {
        builder.AppendLine();
        builder.Append(info);
      }
      return builder.ToString();
    }
    /// <summary>
    /// Only top-level items are searched, so it can match a ContextThreadItem paused on the
    /// breakpoint whose thread equals the results' current thread. Threads nested under a
    /// ContextItem are never found, and frame navigation then does nothing.
    /// </summary>
    protected bool TryGetCurrentTask(out ICallStackThreadItem item)  {
      item = null;
      var tcurrent = m_controls?.Results.CurrentThread;
      if(tcurrent!=null) {
        foreach(var m_item in m_items.OfType<ICallStackThreadItem>()) {
          if(CallStackTaskState.PausedOnBreakPoint==m_item.State&&tcurrent.Equals(m_item.Thread)) {
            item = m_item;
            return true;
          }
        }
      }
      return false;
    }
    /// <summary>
    /// Only native thread ids produce info: the managed prefix and id on one line, then the native
    /// prefix and native id. Empty and other ids return false with null info.
    /// </summary>
    protected bool TryGetThreadInfo(ExecThreadId threadId,out string info) {
      info = null;
      if(threadId==ExecThreadId.Empty) { return false; }
      if(threadId is ExecThreadIdNative native) {
        var builder = new StringBuilder();
        builder.Append(GetThreadPrefixManaged());
        builder.AppendLine(threadId.Id.ToString());
        builder.Append(GetThreadPrefixNative());
        builder.Append(native.NativeThreadId);
        info = builder.ToString();
        return true;
      }
      return false;
    }
    protected ExecFrame GetCurrentFrame() {
      var item = this.Selected;
      // A ContextThreadItem also counts as a thread item, so selecting a single-thread context
      // yields its thread's current frame.
      if(item is ICallStackThreadItem thread) { return thread.Thread.CurrentFrame??ExecFrame.Empty; }
      if(item is ICallStackFrameItem frame) { return frame.Frame??ExecFrame.Empty; }
      return null;
    }

    /// <summary>
    /// Used for contexts without threads, where only the control state and whether the context is
    /// running are known.
    /// </summary>
    protected static CallStackTaskState GetTaskState(DebugControlsState controlState,bool running) {
      switch(controlState) {
        case DebugControlsState.Stopped: return CallStackTaskState.Stopped;
        case DebugControlsState.Disconnected: return CallStackTaskState.Completed;
        default: return (!running)?CallStackTaskState.Completed:CallStackTaskState.Awaiting;
      }
    }
    /// <summary>
    /// The frame-stack state decides first: Errored and Completed win over any control state, and
    /// Awaited passes Stopped and Disconnected through and otherwise gives Awaiting.
    /// </summary>
    protected static CallStackTaskState GetTaskState(DebugControlsState controlState,ExecThread thread,bool current) {
      switch(thread.Frames.State) {
        case ExecFrameStackState.Errored: return CallStackTaskState.CompletedErrored;
        case ExecFrameStackState.Completed:
          switch(controlState) {
            default: return CallStackTaskState.Completed;
          }
        case ExecFrameStackState.Awaited:
          switch(controlState) {
            case DebugControlsState.Stopped: return CallStackTaskState.Stopped;
            case DebugControlsState.Disconnected: return CallStackTaskState.Disconnected;
            default: return CallStackTaskState.Awaiting;
          }
        default:
          switch(controlState) {
            // While paused, only the current thread counts as stopped on the breakpoint; the
            // others are shown as plain Paused.
            case DebugControlsState.Paused: return !current?CallStackTaskState.Paused:CallStackTaskState.PausedOnBreakPoint;
            case DebugControlsState.Stopped: return CallStackTaskState.Stopped;
            case DebugControlsState.Disconnected: return CallStackTaskState.Disconnected;
            default: return CallStackTaskState.Paused;
          }
      }
    }
    /// <summary>
    /// Ignores both arguments and returns Awaiting, so a many-thread context gets the awaiting
    /// description and starts collapsed.
    /// </summary>
    protected static CallStackTaskState GetTaskState(DebugControlsState __,ExecThread[] _) {
      return CallStackTaskState.Awaiting;
    }

    /// <summary>
    /// Clearing LockedContexts unsubscribes from the group's CollectionChanged, so the group no
    /// longer holds a delegate bound to this aspect.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if(disposing) {
        this.LockedContexts = null;
      }
      base.Dispose(disposing);
    }
  }
}
