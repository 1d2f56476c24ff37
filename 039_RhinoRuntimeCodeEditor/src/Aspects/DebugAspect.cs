namespace Rhino.Runtime.Code.Editor.Aspects
{
  using Rhino.Runtime.Code.Editor.Models;
  using Rhino.Runtime.Code.Execution;
  using Rhino.Runtime.Code.Execution.Debugging;
  using Rhino.Runtime.Code.Serialization;

  using System;
  using System.Collections.Generic;

  /// <summary>Provides an abstract aspect for a debugging interpreter.</summary>
  /// <typeparam name="TItem">Specifies the item type.</typeparam>
  /// <typeparam name="TItemOut">Specifies the item out type.</typeparam>
  public abstract class DebugAspect<TItem, TItemOut>
    : SelectListAspect<TItem, TItemOut>, IDebugAspect<TItemOut> where TItem :
    DebugAspect<TItem, TItemOut>.DebugItem, TItemOut where TItemOut : IDebugItem
  {
    #region Public and protected fields

    /// <summary>The title.</summary>
    protected string m_title = string.Empty;

    /// <summary>The context.</summary>
    protected IRunContextAspect m_context;

    /// <summary>The controls.</summary>
    protected IDebugControls m_controls;

    /// <summary>The inspection flag.</summary>
    protected bool m_canInspect;

    #endregion

    #region Public constructors

    /// <summary>Initializes a new instance of the <see cref="DebugAspect{TItem, TItemOut}"/> class.</summary>
    /// <param name="comparer">The comparer.</param>
    public DebugAspect(IEqualityComparer<TItem> comparer) : base(-1, comparer)
    {
    }

    #endregion

    #region Public properties

    /// <summary>Gets or sets the title.</summary>
    /// <value>The title.</value>
    public string Title
    {
      get => m_title;
      protected set
      {
        // Null is stored as an empty string, so Title is never null.
        var s = value ?? string.Empty;
        if (m_title == s) return;
        m_title = s;
        OnPropertyChanged(nameof(Title));
      }
    }

    /// <summary>Gets or sets the run context aspect.</summary>
    /// <value>The run context aspect.</value>
    public IRunContextAspect RunContext
    {
      get => m_context;
      set
      {
        if (m_context == value) return;
        m_context = value;
        OnPropertyChanged(nameof(RunContext));
      }
    }

    /// <summary>Gets or sets the debug controls.</summary>
    /// <value>The debug controls.</value>
    public IDebugControls DebugControls
    {
      get => m_controls;
      set
      {
        if (m_controls == value) return;
        // The old controls are unsubscribed before the new ones are subscribed, so handlers are
        // never attached to two instances.
        EndDebugControls(m_controls);
        m_controls = value;
        BeginDebugControls(m_controls);
        OnPropertyChanged(nameof(DebugControls));
        // CanInspect also depends on m_controls being set, so it is raised again when the controls
        // change.
        OnPropertyChanged(nameof(CanInspect));
      }
    }

    /// <summary>Gets or sets a value indicating whether this instance can inspect.</summary>
    public bool CanInspect
    {
      // Inspection requires both a pause (see OnDebuggerPaused) and attached controls.
      get => m_canInspect && m_controls is not null;
      protected set
      {
        if (m_canInspect == value) return;
        m_canInspect = value;
        OnPropertyChanged(nameof(CanInspect));
      }
    }

    #endregion

    #region ISelectListAspect<TItemOut> implementation

    /// <inheritdoc />
    TItemOut ISelectListAspect<TItemOut>.Selected
    {
      get => Selected;
      set
      {
        // A null value clears the selection to the default value instead of failing the type
        // check.
        if (value is null)
        {
          Selected = default;
          return;
        }

        if (value is TItem item)
        {
          Selected = item;
          return;
        }

        // Values of any other item type are rejected, because the list holds only TItem.
        throw new ArgumentTypeException(nameof(Selected), typeof(TItem));
      }
    }

    #endregion

    #region IListAspect<TItemOut> implementation

    /// <inheritdoc />
    IEnumerable<TItemOut> IListAspect<TItemOut>.GetItems()
    {
      return m_items;
    }

    /// <inheritdoc />
    TItemOut IListAspect<TItemOut>.GetItemAt(int index)
    {
      return GetItemAt(index);
    }

    #endregion

    #region IAspectWithPrefs implementation

    /// <inheritdoc />
    public virtual void StorePrefs(IAspectPrefs prefs)
    {
    }

    /// <inheritdoc />
    public virtual void LoadPrefs(IAspectPrefs prefs)
    {
    }

    #endregion

    #region Protected methods

    /// <summary>Gets the debugger thread.</summary>
    /// <returns>The debugger thread.</returns>
    protected ExecThread GetDebuggerThread()
    {
      // Without controls the empty thread is returned instead of null.
      return m_controls?.Results.CurrentThread ?? ExecThread.Empty;
    }

    /// <summary>Gets the debugger frame.</summary>
    /// <returns>The debugger frame.</returns>
    protected ExecFrame GetDebuggerFrame()
    {
      // Without controls the empty frame is returned instead of null.
      return m_controls?.Results.CurrentThread.CurrentFrame ?? ExecFrame.Empty;
    }

    /// <summary>Handles the event change of debugger attachment.</summary>
    /// <param name="id">The debugger id.</param>
    /// <param name="tracer">The debugger tracer.</param>
    protected virtual void OnDebuggerAttached(Guid id, IExecTracer tracer)
    {
      InvokeEvent(delegate { CanInspect = false; });
    }

    /// <summary>Handles the event change of debugger detachment.</summary>
    /// <param name="tracer">The execution tracer.</param>
    protected virtual void OnDebuggerDetached(IExecTracer tracer)
    {
      InvokeEvent(delegate { CanInspect = false; });
    }

    /// <summary>Handles the event change of debugger pause.</summary>
    /// <param name="controls">The debug controls.</param>
    protected virtual void OnDebuggerPaused(IDebugControls controls)
    {
      // Inspection is allowed only while the debugger is paused; any continue or step turns it off
      // again.
      InvokeEvent(delegate { CanInspect = true; });
    }

    /// <summary>Handles the event change of debugger change.</summary>
    /// <param name="controls">The debug controls.</param>
    protected virtual void OnDebuggerChanged(IDebugControls controls)
    {
      InvokeEvent(delegate { CanInspect = false; });
    }

    /// <summary>Handles the event change of debugger stop.</summary>
    /// <param name="controls">The debug controls.</param>
    protected virtual void OnDebuggerStopped(IDebugControls controls)
    {
    }

    /// <summary>Handles the event change of debugger disconnect.</summary>
    /// <param name="controls">The debug controls.</param>
    protected virtual void OnDebuggerDisconnected(IDebugControls controls)
    {
    }

    /// <summary>Handles the event change of debugger reset.</summary>
    /// <param name="controls">The debug controls.</param>
    protected virtual void OnDebuggerReset(IDebugControls controls)
    {
    }

    /// <summary>Handles the debugger breakpoints change event.</summary>
    protected virtual void OnDebuggerBreakpointsChanged(DebugBreakpointSet breakpointSet)
    {
    }

    /// <summary>Begins an instance of debug controls.</summary>
    /// <param name="controls">The debug controls.</param>
    protected virtual void BeginDebugControls(IDebugControls controls)
    {
      if (controls is null) return;
      controls.Attached += OnDebuggerAttached;
      controls.Detached += OnDebuggerDetached;
      controls.Paused += OnDebuggerPaused;
      // Continue and all three step events share one handler, because each of them leaves the
      // paused state.
      controls.Continued += OnDebuggerChanged;
      controls.SteppedOver += OnDebuggerChanged;
      controls.SteppedIn += OnDebuggerChanged;
      controls.SteppedOut += OnDebuggerChanged;
      controls.Disconnected += OnDebuggerDisconnected;
      controls.Stopped += OnDebuggerStopped;
      controls.Resetted += OnDebuggerReset;
      controls.Breakpoints.Changed += OnDebuggerBreakpointsChanged;
    }

    /// <summary>Ends an instance of debug controls.</summary>
    /// <param name="controls">The debug controls.</param>
    protected virtual void EndDebugControls(IDebugControls controls)
    {
      // Must remove exactly the handlers BeginDebugControls added, or the old controls keep this
      // instance alive and keep calling it.
      if (controls is null) return;
      controls.Attached -= OnDebuggerAttached;
      controls.Detached -= OnDebuggerDetached;
      controls.Paused -= OnDebuggerPaused;
      controls.Continued -= OnDebuggerChanged;
      controls.SteppedOver -= OnDebuggerChanged;
      controls.SteppedIn -= OnDebuggerChanged;
      controls.SteppedOut -= OnDebuggerChanged;
      controls.Disconnected -= OnDebuggerDisconnected;
      controls.Stopped -= OnDebuggerStopped;
      controls.Resetted -= OnDebuggerReset;
      controls.Breakpoints.Changed -= OnDebuggerBreakpointsChanged;
    }

    /// <summary>Gets the expand states for the specified items.</summary>
    /// <param name="states">The states.</param>
    /// <param name="items">The items.</param>
    protected static void GetExpandStates(ExpandStates<TItem> states,
      IEnumerable<TItem> items)
    {
      // Depth-first and pre-order: each item is recorded before its children.
      foreach (var item in items)
      {
        states.AddItem(item);
        GetExpandStates(states, item.Children);
      }
    }

    #endregion

    #region Protected overrides

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Assigning null goes through the setter, which unsubscribes from the current controls.
        DebugControls = null;
      }

      base.Dispose(disposing);
    }

    /// <summary>Invokes the event.</summary>
    /// <param name="action">The action.</param>
    protected abstract void InvokeEvent(Action action);

    #endregion

    #region Nested types

    /// <summary>Provides an abstract debug item.</summary>
    public abstract class DebugItem : Expandable, IDebugItem
    {
      #region Protected fields

      /// <summary>The immediate parent item.</summary>
      protected TItem m_parent;

      /// <summary>The title.</summary>
      protected string m_title = string.Empty;

      /// <summary>The description.</summary>
      protected string m_descr = string.Empty;

      /// <summary>The selection flag.</summary>
      protected bool m_isSelected;

      /// <summary>The chils list.</summary>
      protected readonly List<TItem> m_childs = new List<TItem>();

      #endregion

      #region Protected constructors

      /// <summary>Initializes a new instance of the <see cref="DebugItem"/> class.</summary>
      protected DebugItem()
      {
      }

      #endregion

      #region Public properties

      /// <summary>Gets or sets the title.</summary>
      /// <value>The title.</value>
      public string Title
      {
        get => m_title;
        protected set
        {
          var s = value ?? string.Empty;
          if (m_title == s) return;
          m_title = s;
          OnPropertyChanged(nameof(Title));
        }
      }

      /// <summary>Gets or sets the description.</summary>
      /// <value>The description.</value>
      public string Description
      {
        get => m_descr;
        protected set
        {
          var s = value ?? string.Empty;
          if (m_descr == s) return;
          m_descr = s;
          OnPropertyChanged(nameof(Description));
        }
      }

      #endregion

      #region IDebugItem implementation

      /// <inheritdoc />
      IDebugItem IDebugItem.Parent => m_parent;

      /// <inheritdoc />
      public TItem Parent
      {
        get => m_parent;
        set
        {
          // Assigning the same parent again raises no change notification.
          if (m_parent == value) return;
          m_parent = value;
          OnPropertyChanged(nameof(Parent));
        }
      }

      /// <inheritdoc />
      IEnumerable<IDebugItem> IDebugItem.Children => m_childs;

      /// <inheritdoc />
      public IEnumerable<TItem> Children => m_childs;

      #endregion

      /// <summary>Drops the children.</summary>
      protected void DropChildren()
      {
        // A parent owns its children: they are disposed before the list is cleared.
        m_childs.ForEach(c => c.Dispose());
        m_childs.Clear();
      }

      /// <inheritdoc />
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          DropChildren();
          // The parent reference is cleared so a disposed child no longer keeps its parent
          // reachable.
          m_parent = null;
        }

        base.Dispose(disposing);
      }
    }

    #endregion
  }
}
