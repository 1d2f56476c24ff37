/*
 * Adapts the runtime call stack aspect to Eto tree grid controls. The base class builds context,
 * thread and frame items through the Create* factory overrides. Here those overrides return
 * subclasses that also implement ITreeGridItem. Whenever the item list changes, the items are cast
 * and reloaded into m_tree, which the view binds to through Tree, and the panel title is updated
 * with the item count. InvokeEvent moves event raising onto the Eto UI thread. The remaining
 * overrides supply localized thread prefixes and no-thread, one-thread and many-thread status
 * texts, and Dispose releases the tree collection before the base.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Serialization;
using RhinoCodeEditor.Models;
using Rhino.UI;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
  ////////////////////////////////////////////////////////////////
  public class EditorCallStackVM : CallStackAspect, IEditorCallStack
  {
    /// <summary>
    /// Exposes the readonly m_tree, so the grid keeps one collection instance for the whole life of
    /// this view model and sees each reload in place.
    /// </summary>
    public TreeGridItemCollection Tree => m_tree;

    public string TaskLockTip { get; protected set; }
    = Localization.LocalizeString("Follow This Call Stack", 305);

    /// <summary>
    /// Owned by this view model and disposed in Dispose(true).
    /// </summary>
    protected readonly TreeCollection m_tree = new TreeCollection();
    protected string m_defaultTitle = Localization.LocalizeString("Call Stack", 303);
    /// <summary>
    /// The {0} placeholder receives Count; in English, three items give "Call Stack (3 Items)".
    /// </summary>
    protected string m_itemCountTitle = Localization.LocalizeString("Call Stack ({0} Items)", 304);

    public EditorCallStackVM() : base()
    {
      Title = m_defaultTitle;
    }

    protected override void OnCallStackItemsChanged()
    {
      // The base handling runs first; the reload and title below then read m_items and Count.
      base.OnCallStackItemsChanged();
      // Cast relies on every item being one of the Tree* types built by the factory overrides
      // below. Any other item type would throw InvalidCastException when the sequence is
      // enumerated.
      m_tree.Reload(m_items.Cast<ITreeGridItem>());
      // An empty stack falls back to the plain title instead of showing "(0 Items)".
      if(Count > 0)
      {
        Title = string.Format(m_itemCountTitle, Count);
      }
      else
      {
        Title = m_defaultTitle;
      }
    }

    // This overrides the base class method to create a context item with a
    // custom rendering class that works with Eto
    protected override ContextItem CreateContextItem(ContextIdentity context,
      CallStackTaskState state, bool current, string description, bool expanded)
    {
      // The view model passes itself to the base item as its owner, as each factory below does.
      return new TreeContextItem(this, context, state, current, description,
        expanded);
    }

    protected override ContextThreadItem CreateContextThreadItem(
      ContextIdentity context, CallStackTaskState state, ExecThread thread,
      bool current, string threadname, string description, bool expanded)
    {
      return new TreeContextThreadItem(this, context, state, thread, current,
        threadname, description, expanded);
    }

    protected override ThreadItem CreateThreadItem(CallStackTaskState state,
      ExecThread thread, bool current, string title, bool expanded,
      BaseTaskItem parent)
    {
      return new TreeThreadItem(this, state, thread, current, title, expanded,
        parent);
    }

    // This overrides the base class method to create a frame item with a
    // custom rendering class that works with Eto
    protected override FrameItem CreateFrameItem(ExecThread thread,
      ExecFrame frame, bool current, BaseTaskItem parent)
    {
      return new TreeFrameItem(this, thread, frame, current, parent);
    }

    // This overrides the base class method to raise events on the UI thread
    protected override void InvokeEvent(Action action)
    {
      // Eto's Invoke runs the action synchronously on the UI thread and blocks the calling thread
      // until it finishes, so bound controls are only touched from their own thread.
      Application.Instance.Invoke(action);
    }

    protected override string GetThreadName(ExecThreadId threadId)
    {
      // The name and the id are joined by a space: a thread named "Main" with id 7 gives "Main 7".
      return string.Format("{0} {1}", threadId.Name, threadId.Id);
    }

    protected override string GetThreadPrefixManaged()
    {
      // The prefix ends in a space, so text joined after it stays separated.
      return Localization.LocalizeString("Managed Thread Id: ", 306);
    }

    protected override string GetThreadPrefixNative()
    {
      return Localization.LocalizeString("Native Thread Id: ", 307);
    }

    protected override string GetNoThreadStoppedDescription()
    {
      return Localization.LocalizeString("Stopped before being executed", 316);
    }

    protected override string GetNoThreadDisconnectedDescription()
    {
      return Localization.LocalizeString("Disconnected before being executed", 317);
    }

    protected override string GetNoThreadAwaitingDescription()
    {
      return Localization.LocalizeString("Waiting to be executed. Debugger is connected", 318);
    }

    protected override string GetOneThreadStoppedDescription()
    {
      return Localization.LocalizeString("Stopped", 319);
    }

    protected override string GetOneThreadDisconnectedDescription()
    {
      return Localization.LocalizeString("Disconnected", 321);
    }

    protected override string GetOneThreadAwaitingDescription()
    {
      return Localization.LocalizeString("Not Started", 322);
    }

    protected override string GetOneThreadCompletedWithErrorsDescription()
    {
      return Localization.LocalizeString("Completed with errors", 326);
    }

    protected override string GetOneThreadCompletedDescription()
    {
      return Localization.LocalizeString("Completed", 327);
    }

    protected override string GetOneThreadPausedDescription()
    {
      return Localization.LocalizeString("Paused on breakpoint", 329);
    }

    protected override string GetOneThreadPausedAwaitingDescription()
    {
      return Localization.LocalizeString(
        "Paused (Waiting for thread on breakpoint)", 346);
    }

    protected override string GetManyThreadsStoppedDescription()
    {
      // Same English text as the one-thread "Stopped", but it has its own localization id (347
      // rather than 319), so translations can differ.
      return Localization.LocalizeString("Stopped", 347);
    }

    protected override string GetManyThreadsDisconnectedDescription()
    {
      return Localization.LocalizeString("Disconnected", 350);
    }

    protected override string GetManyThreadsAwaitingDescription()
    {
      return Localization.LocalizeString("Not Started", 355);
    }

    protected override string GetManyThreadsCompletedWithErrorsDescription()
    {
      return Localization.LocalizeString("Completed with errors in at least one thread", 356);
    }

    protected override string GetManyThreadsCompletedDescription()
    {
      return Localization.LocalizeString("Completed on all threads", 357);
    }

    protected override string GetManyThreadsPausedDescription()
    {
      return Localization.LocalizeString("Paused on at least one thread", 358);
    }

    protected override void Dispose(bool disposing)
    {
      // Only managed resources are released when disposing is true; the base Dispose runs in
      // either case.
      if(disposing)
      {
        m_tree.Dispose();
      }
      base.Dispose(disposing);
    }

    ////////////////////////////////////////////////////////////////

    // Overriding base class methods to create items that implement ITreeGridItem
    // in order to work with Eto controls.

    public class TreeContextItem : ContextItem, ITreeGridItem<ITreeGridItem>
    {
      /// <summary>
      /// Exposes a base context item to Eto through ITreeGridItem. Count and the indexer read the
      /// base m_childs list. The Expanded and Parent setters ignore the assigned value, so Eto can
      /// read these values but never change them. The indexer uses "as", so a child that is not an
      /// ITreeGridItem yields null rather than throwing.
      /// </summary>
      public TreeContextItem(EditorCallStackVM vm, ContextIdentity context,
        CallStackTaskState state, bool current, string description,
        bool expanded)
        : base(vm, context, state, current, description, expanded)
      {
      }

      public bool Expandable => IsExpandable;
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      bool ITreeItem<ITreeGridItem>.Expanded { get => Expanded; set => _ = 0; }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => Parent as ITreeGridItem; set => _ = 0; }
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index] as ITreeGridItem;
    }

    /// <summary>
    /// Same adapter pattern as TreeContextItem, applied to context-thread items.
    /// </summary>
    public class TreeContextThreadItem : ContextThreadItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeContextThreadItem(EditorCallStackVM vm, ContextIdentity context,
        CallStackTaskState state, ExecThread thread, bool current,
        string threadname, string description, bool expanded)
        : base(vm, context, state, thread, current, threadname, description, expanded)
      {
      }

      public bool Expandable => IsExpandable;
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      bool ITreeItem<ITreeGridItem>.Expanded { get => Expanded; set => _ = 0; }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => Parent as ITreeGridItem; set => _ = 0; }
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index] as ITreeGridItem;
    }

    /// <summary>
    /// Same adapter pattern as TreeContextItem, applied to thread items.
    /// </summary>
    public class TreeThreadItem : ThreadItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeThreadItem(EditorCallStackVM vm, CallStackTaskState state,
        ExecThread thread, bool current, string title, bool expanded,
        BaseTaskItem parent)
        : base(vm, state, thread, current, title, expanded, parent)
      {
      }

      public bool Expandable => IsExpandable;
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      bool ITreeItem<ITreeGridItem>.Expanded { get => Expanded; set => _ = 0; }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => Parent as ITreeGridItem; set => _ = 0; }
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index] as ITreeGridItem;
    }

    /// <summary>
    /// Same adapter pattern as TreeContextItem, applied to frame items.
    /// </summary>
    public class TreeFrameItem : FrameItem, ITreeGridItem<ITreeGridItem>
    {
      public TreeFrameItem(EditorCallStackVM vm, ExecThread thread, ExecFrame frame,
        bool current, BaseTaskItem parent)
        : base(vm, thread, frame, current, parent)
      {
      }

      public bool Expandable => IsExpandable;
      int IDataStore<ITreeGridItem>.Count => m_childs.Count;
      bool ITreeItem<ITreeGridItem>.Expanded { get => Expanded; set => _ = 0; }
      ITreeGridItem ITreeItem<ITreeGridItem>.Parent { get => Parent as ITreeGridItem; set => _ = 0; }
      ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => m_childs[index] as ITreeGridItem;
    }
  }
}
