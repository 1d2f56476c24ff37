/*
 * Shows the breakpoints of the current code as a selectable list of items. It follows two sources:
 * debug controls, whose breakpoint set raises Changed, and a codes list, whose CurrentIndex notice
 * selects the current code. Either change starts a refresh that builds items on a worker thread.
 * Unless its token was cancelled meanwhile, the refresh then replaces the list and updates
 * HasBreakpoints and HasActiveBreakpoints. Toggle, Remove and Clear unhook Changed while they edit
 * the set and refresh explicitly, so their own edit does not start a second refresh. Subclasses
 * supply the concrete items through CreateItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class BreakpointsAspect
    : SelectListAspect<BreakpointsAspect.BreakpointItem, IBreakpointItem>,
      IBreakpointsAspect
  {

    /// <summary>
    /// One list entry wraps one debugger breakpoint; Title and Line turn null into an empty string
    /// and notify only on a real change.
    /// </summary>
    public abstract class BreakpointItem : Binder, IBreakpointItem, IParentOnly
    {

      public DebugBreakpoint Breakpoint { get; }

      /// <summary>
      /// The as cast yields null for a breakpoint of another type, so the method returns false with
      /// breakpoint null.
      /// </summary>
      public bool TryGetBreakpoint<T>(out T breakpoint) where T : DebugBreakpoint
      {
        breakpoint = Breakpoint as T;
        return breakpoint is not null;
      }

      public string Title
      {
        get => m_title;
        protected set
        {
          var text = value ?? string.Empty;

          if (m_title != text)
          {
            m_title = text;
            OnPropertyChanged(nameof(Title));
          }
        }
      }

      protected string m_title = string.Empty;

      public string Line
      {
        get => m_line;
        protected set
        {
          var text = value ?? string.Empty;

          if (m_line != text)
          {
            m_line = text;
            OnPropertyChanged(nameof(Line));
          }
        }
      }

      protected string m_line = string.Empty;
      protected readonly BreakpointsAspect m_model;


      protected BreakpointItem(
        BreakpointsAspect model, DebugBreakpoint breakpoint, string title, string line
        )
      {
        m_model = model;
        Breakpoint = breakpoint;
        Title = title;
        Line = line;
      }

      /// <summary>
      /// This explicit implementation lets the owning aspect rename an item while the Title setter
      /// stays protected; OnCurrentCodeTitleChanged uses it.
      /// </summary>
      void IParentOnly.SetTitle(string title)
      {
        Title = title;
      }

      public Task Toggle()
      {
        // Passes the opposite of the current active state, so an active breakpoint is deactivated
        // and an inactive one activated.
        return m_model.Toggle(this, !Breakpoint.IsActive);
      }

      public Task Remove()
      {
        return m_model.Remove(this);
      }

    }

    /// <summary>
    /// Passed to the base list so items compare by their breakpoint, not by instance; two nulls are
    /// equal, and null never equals an item.
    /// </summary>
    protected class ItemComparer : IEqualityComparer<BreakpointItem>
    {
      public bool Equals(BreakpointItem x, BreakpointItem y)
      {
        if (x == null)
        {
          return y == null;
        }

        if (y == null)
        {
          return false;
        }

        return x.Breakpoint.Equals(y.Breakpoint);
      }

      public int GetHashCode(BreakpointItem obj)
      {
        // Null hashes to 0, consistent with Equals treating only null as equal to null.
        return obj?.Breakpoint.GetHashCode() ?? 0;
      }
    }

    protected interface IParentOnly
    {
      void SetTitle(string title);
    }


    protected IDebugControls m_controls;
    protected ICodesList m_codes;
    /// <summary>
    /// The code whose breakpoints are listed; it can be set while no debug controls are attached,
    /// and BeginDebugControls refreshes from it later.
    /// </summary>
    protected Code m_current;

    /// <summary>
    /// CreateBreakpointItems reads both flags, and changing either one rebuilds the list.
    /// </summary>
    protected bool m_showCodeTitle = true;
    protected bool m_showCodeLines;

    protected bool m_hasBreakpts;
    protected bool m_hasActiveBreakpts;

    /// <summary>
    /// Each refresh draws a token here, and OnCurrentCodeChanged and SetNoBreakpoints call Cancel.
    /// A refresh whose token reports cancellation after its worker step discards its result.
    /// </summary>
    protected readonly AutoTokenSource m_refreshTokens = new AutoTokenSource();


    public BreakpointsAspect()
      : base(-1, (IEqualityComparer<BreakpointItem>)new ItemComparer())
    {
    }

    #region IBreakpointsAspect

    public string Title
    {
      get => m_title;
      protected set
      {
        var text = value ?? string.Empty;

        if (m_title != text)
        {
          m_title = text;
          OnPropertyChanged(nameof(Title));
        }
      }
    }

    protected string m_title = string.Empty;

    public IDebugControls DebugControls
    {
      get => m_controls;
      set
      {
        if (m_controls == value)
        {
          return;
        }

        // The old controls are detached first, which empties the list, and then the new ones are
        // attached and refreshed; assigning the same instance does nothing.
        EndDebugControls(m_controls);
        m_controls = value;
        BeginDebugControls(m_controls);

        OnPropertyChanged(nameof(DebugControls));
      }
    }

    public ICodesList Codes
    {
      get => m_codes;
      set
      {
        if (m_codes == value)
        {
          return;
        }

        // Replacing the list unhooks the old one and empties the items, then adopts the new list's
        // current code.
        EndCodes(m_codes);
        m_codes = value;
        BeginCodes(m_codes);

        OnPropertyChanged(nameof(Codes));
      }
    }

    public bool ShowCodeTitle
    {
      get => m_showCodeTitle;
      set
      {
        if (m_showCodeTitle != value)
        {
          m_showCodeTitle = value;
          // The refresh is not awaited, so the property notice fires before the items are rebuilt.
          RefreshBreakpoints();
          OnPropertyChanged(nameof(ShowCodeTitle));
        }
      }
    }

    public bool ShowCodeLines
    {
      get => m_showCodeLines;
      set
      {
        if (m_showCodeLines != value)
        {
          m_showCodeLines = value;
          RefreshBreakpoints();
          OnPropertyChanged(nameof(ShowCodeLines));
        }
      }
    }

    public bool HasBreakpoints
    {
      get => m_hasBreakpts;
      protected set
      {
        if (m_hasBreakpts != value)
        {
          m_hasBreakpts = value;
          OnPropertyChanged(nameof(HasBreakpoints));
        }
      }
    }

    public bool HasActiveBreakpoints
    {
      get => m_hasActiveBreakpts;
      protected set
      {
        if (m_hasActiveBreakpts != value)
        {
          m_hasActiveBreakpts = value;
          OnPropertyChanged(nameof(HasActiveBreakpoints));
        }
      }
    }

    public IToggleCommand ToggleBreakpointsCommand
    {
      get => m_toggleCmd;
      set
      {
        if (m_toggleCmd == value)
        {
          return;
        }
        m_toggleCmd = value;
        OnPropertyChanged(nameof(ToggleBreakpointsCommand));
      }
    }
    protected IToggleCommand m_toggleCmd;

    public IToggleCommand ToggleShowContextCommand
    {
      get => m_toggleShowCtxCmd;
      set
      {
        if (m_toggleShowCtxCmd == value)
        {
          return;
        }
        m_toggleShowCtxCmd = value;
        OnPropertyChanged(nameof(ToggleShowContextCommand));
      }
    }
    protected IToggleCommand m_toggleShowCtxCmd;

    public ICommand SwitchPauseOnExceptionPolicyCommand
    {
      get => m_switchPausePolicyCmd;
      set
      {
        if (m_switchPausePolicyCmd == value)
        {
          return;
        }
        m_switchPausePolicyCmd = value;
        OnPropertyChanged(nameof(SwitchPauseOnExceptionPolicyCommand));
      }
    }
    protected ICommand m_switchPausePolicyCmd;

    public ICommand ClearCommand
    {
      get => m_clearCmd;
      set
      {
        if (m_clearCmd == value)
        {
          return;
        }
        m_clearCmd = value;
        OnPropertyChanged(nameof(ClearCommand));
      }
    }
    protected ICommand m_clearCmd;

    IBreakpointItem ISelectListAspect<IBreakpointItem>.Selected
    {
      get => Selected;
      set
      {
        // Only null or this aspect's own item type is accepted; any other IBreakpointItem throws
        // ArgumentTypeException.
        if (value == null)
        {
          Selected = null;
        }
        else if (value is BreakpointItem item)
        {
          Selected = item;
        }
        else throw new ArgumentTypeException(
          nameof(Selected), typeof(BreakpointItem)
          );
      }
    }

    IEnumerable<IBreakpointItem> IListAspect<IBreakpointItem>.GetItems()
    {
      return m_items;
    }

    IBreakpointItem IListAspect<IBreakpointItem>.GetItemAt(int index)
    {
      return GetItemAt(index);
    }

    public async Task Toggle(IBreakpointItem item, bool state)
    {
      await ToggleItems(new IBreakpointItem[] { item }, state);
    }

    public async Task ToggleAny(bool state)
    {
      // The items are snapshotted first because the refresh inside ToggleItems replaces m_items.
      var items = m_items.ToArray();
      await ToggleItems(items, state);
    }

    public async Task Remove(IBreakpointItem item)
    {
      if (m_controls == null)
      {
        return;
      }

      m_controls.Breakpoints.Changed -= OnDebuggerBreakpointsChanged;
      try
      {
        m_controls.Breakpoints.Remove(item.Breakpoint);
        await RefreshBreakpoints(m_controls.Breakpoints);
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error(
          $"Error removing breakpoint | {error}"
          );
      }
      finally
      {
        // The finally block rehooks the handler even when the removal throws; errors are only
        // logged.
        m_controls.Breakpoints.Changed += OnDebuggerBreakpointsChanged;
      }
    }

    public async Task Clear()
    {
      if (m_controls == null)
      {
        return;
      }

      m_controls.Breakpoints.Changed -= OnDebuggerBreakpointsChanged;
      try
      {
        var current = m_current;
        // Only the current code's breakpoints are removed, and with no current code nothing
        // changes.
        if (current != null)
        {
          m_controls.Breakpoints.RemoveBreakpoints(current);
          await RefreshBreakpoints(
            m_controls.Breakpoints, current, m_refreshTokens.NextToken()
            );
        }
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error(
          $"Error clearing breakpoints | {error}"
          );
      }
      finally
      {
        m_controls.Breakpoints.Changed += OnDebuggerBreakpointsChanged;
      }
    }

    #endregion

    public virtual void StorePrefs(IAspectPrefs prefs)
    { }

    public virtual void LoadPrefs(IAspectPrefs prefs)
    { }

    protected virtual void OnBreakpointItemsChanged()
    {
    }

    /// <summary>
    /// Starts an unawaited refresh and then subscribes, so later set changes refresh as well.
    /// </summary>
    protected virtual void BeginDebugControls(IDebugControls controls)
    {
      if (controls != null)
      {
        RefreshBreakpoints(controls.Breakpoints); // Note the intentional missing await.
        controls.Breakpoints.Changed += OnDebuggerBreakpointsChanged;
      }
    }

    protected virtual void EndDebugControls(IDebugControls controls)
    {
      if (controls != null)
      {
        controls.Breakpoints.Changed -= OnDebuggerBreakpointsChanged;

        // Without controls there is no breakpoint source, so pending refreshes are cancelled and
        // the list is emptied.
        SetNoBreakpoints();
      }
    }

    protected virtual void BeginCodes(ICodesList codes)
    {
      if (codes != null)
      {
        // Shows the new list's current code at once; later switches arrive through CurrentIndex
        // notices.
        OnCurrentCodeChanged(codes.Current); // Note the intentional missing await.
        codes.PropertyChanged += OnCodesListPropertyChanged;
      }
    }

    protected virtual void EndCodes(ICodesList codes)
    {
      if (codes != null)
      {
        codes.PropertyChanged -= OnCodesListPropertyChanged;

        SetNoBreakpoints();
      }
    }

    protected async Task RefreshBreakpoints()
    {
      var controls = m_controls;
      if (controls != null)
      {
        await RefreshBreakpoints(controls.Breakpoints);
      }
    }

    /// <summary>
    /// With no current code this falls back to an empty list. Exceptions are logged, not rethrown,
    /// so the unawaited callers never get a faulted task.
    /// </summary>
    protected async Task RefreshBreakpoints(DebugBreakpointSet breakpointSet)
    {
      try
      {
        var current = m_current;
        if (current != null)
        {
          await RefreshBreakpoints(breakpointSet, current, m_refreshTokens.NextToken());
        }
        else
        {
          SetNoBreakpoints();
        }
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error(
          $"Error refreshing breakpoints | {error}"
          );
      }
    }

    /// <summary>
    /// The set is queried on a worker thread; the list, selection and flags are touched only after
    /// the await and only when the token is not cancelled. If the user switches code while the
    /// query runs, OnCurrentCodeChanged cancels this token, this result is dropped, and the newer
    /// refresh fills the list.
    /// </summary>
    protected async Task RefreshBreakpoints(
      DebugBreakpointSet breakpointSet, Code code, CancellationToken token
      )
    {
      var hasActive = false;
      // hasActive is written inside the lambda and read only after the awaited task has completed.
      var items = await Task.Run(() =>
      {
        hasActive = breakpointSet.HasActive(code);
        return CreateBreakpointItems(breakpointSet.WhereBreaks(code).ToArray());
      });

      if (token.IsCancellationRequested)
      {
        return;
      }

      // Old items are disposed before the replacement, and the selection is cleared because the
      // selected item has been disposed.
      m_items.ForEach(i => i.Dispose());
      m_items.ReplaceAny(items);
      Selected = null;
      OnBreakpointItemsChanged();

      HasBreakpoints = m_items.Count > 0;
      HasActiveBreakpoints = hasActive;
    }

    /// <summary>
    /// Frame breakpoints come first, ordered by FrameId and titled by its name with no line text;
    /// reference breakpoints follow in source position order.
    /// </summary>
    protected IEnumerable<BreakpointItem> CreateBreakpointItems(DebugBreakpoint[] breakpoints)
    {
      var items = new List<BreakpointItem>();

      foreach (var breakpt in breakpoints.OfType<CodeFrameBreakpoint>().OrderBy(b => b.FrameId))
      {
        items.Add(CreateItem(breakpt, breakpt.FrameId.Name, string.Empty));
      }

      foreach (var breakpt in breakpoints.OfType<CodeReferenceBreakpoint>().OrderBy(b => b.Reference.Position))
      {
        string title, line;
        // When no code is current and ShowCodeTitle is true, the title comes from the breakpoint's
        // URI name. When both flags are off, GetItemTitle returns an empty string and the line
        // stays empty.
        if ((m_showCodeTitle || m_showCodeLines) && m_current != null)
        {
          title = GetItemTitle(m_current);
          line = GetItemLine(m_current, breakpt);
        }
        else
        {
          title = GetItemTitle(breakpt);
          line = string.Empty;
        }

        items.Add(CreateItem(breakpt, title, line));
      }

      return items;
    }

    protected abstract BreakpointItem CreateItem(DebugBreakpoint breakpoint, string title, string line);

    protected string GetItemTitle(Code code)
    {
      if (!ShowCodeTitle)
      {
        return string.Empty;
      }

      return code.Title;
    }

    protected string GetItemTitle(CodeReferenceBreakpoint bp)
    {
      // Used only when there is no current code or both display flags are off; it returns an empty
      // string when ShowCodeTitle is off.
      var title = bp.Reference.Uri.GetName();

      if (!ShowCodeTitle)
      {
        return string.Empty;
      }

      return title;
    }

    protected string GetItemLine(Code code, CodeReferenceBreakpoint bp)
    {
      var line = string.Empty;

      // Returns the source line at the breakpoint trimmed, or an empty string when lines are
      // hidden or TryGetLine fails; for example, "  x = 1 " becomes "x = 1".
      if (m_showCodeLines && code.Text.TryGetLine(bp.Reference.Position, out string text))
      {
        line = text.Trim();
      }

      return line;
    }

    /// <summary>
    /// Stores the new code in m_current even while no controls are attached. BeginDebugControls
    /// refreshes from that m_current later.
    /// </summary>
    protected async Task OnCurrentCodeChanged(Code code)
    {
      // Cancelling first stops a refresh started for the previous code from overwriting the list
      // of the new one.
      m_refreshTokens.Cancel();

      if (m_current != null)
      {
        // The title handler moves from the old code to the new one, so only the current code
        // renames items.
        m_current.TitleSet -= OnCurrentCodeTitleChanged;
      }

      m_current = code;

      if (m_current != null)
      {
        m_current.TitleSet += OnCurrentCodeTitleChanged;
        await RefreshBreakpoints();
      }
      else
      {
        SetNoBreakpoints();
      }
    }

    protected void OnCurrentCodeTitleChanged(Code code, Code.TitleSetEventArgs args)
    {
      // Only reference breakpoint items carry the code title; frame items keep their frame name.
      foreach (var item in m_items.Where(i => i.Breakpoint is CodeReferenceBreakpoint))
      {
        var title = GetItemTitle(code);
        ((IParentOnly)item).SetTitle(title);
      }
    }

    protected async Task ToggleItems(IBreakpointItem[] items, bool state)
    {
      // Returns without any change when there are no controls or the array is empty.
      if (m_controls == null || items.Length == 0)
      {
        return;
      }

      m_controls.Breakpoints.Changed -= OnDebuggerBreakpointsChanged;
      try
      {
        foreach (var item in items)
        {
          if (state)
          {
            m_controls.Breakpoints.Activate(item.Breakpoint);
          }
          else
          {
            m_controls.Breakpoints.Deactivate(item.Breakpoint);
          }
        }

        await RefreshBreakpoints(m_controls.Breakpoints);
      }
      catch (Exception error)
      {
        RhinoCode.Logger.Error(
          $"Error toggling breakpoints | {error}"
          );
      }
      finally
      {
        m_controls.Breakpoints.Changed += OnDebuggerBreakpointsChanged;
      }
    }

    protected void SetNoBreakpoints()
    {
      // Cancelling before emptying keeps a late refresh result from refilling the list.
      m_refreshTokens.Cancel();

      m_items.ForEach(b => b.Dispose());
      m_items.Reset();

      HasBreakpoints = false;
      HasActiveBreakpoints = false;
    }

    protected void OnCodesListPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only CurrentIndex notices matter; other property changes of the codes list are ignored.
      if (e.PropertyName == nameof(ICodesList.CurrentIndex))
      {
        OnCurrentCodeChanged(m_codes?.Current); // Note the intentional missing await.
      }
    }

    protected void OnDebuggerBreakpointsChanged(DebugBreakpointSet breakpointSet)
    {
      // Called from the set's Changed event; errors are logged inside the refresh.
      RefreshBreakpoints(breakpointSet); // Note the intentional missing await.
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Setting both to null runs the End handlers, which unhook events and call Cancel; this
        // must happen before the token source is disposed.
        DebugControls = null;
        Codes = null;

        m_refreshTokens.Dispose();
      }
      base.Dispose(disposing);
    }

    public override void Read(IReader reader)
    {
      base.Read(reader);

      // showLines is optional, and when it is missing the current setting stays.
      if (reader.TryReadBoolean("showLines", out bool showLines))
      {
        ShowCodeLines = showLines;
      }
    }

    public override void Write(IWriter writer)
    {
      base.Write(writer);

      // Only true is written, so a missing key reads back as the default false.
      if (ShowCodeLines)
      {
        writer.WriteBoolean("showLines", ShowCodeLines);
      }
    }

  }

}
