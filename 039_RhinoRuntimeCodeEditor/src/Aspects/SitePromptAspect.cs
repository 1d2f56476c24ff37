/*
 * Drives a searchable command prompt over a site library. The search term is copied into the owned
 * filters, and changes to the project or unknown enumeration filters start a new refresh. A
 * refresh disposes the old commands, then either builds the list from the base shelf in one step
 * when the term is empty, or walks the library with this object as visitor. During a walk Begin
 * sets IsQuerying, each matching code becomes a command collected in a bag and flushed into the
 * list in batches, and End flushes the rest, clears IsQuerying and selects the first item.
 * Subclasses supply command creation and how InvokeEvent runs its callbacks.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class SitePromptAspect<TEditor, TLibrary>
    : SelectorAsyncAspect<ICommand>, ISitePromptAspect, ILibraryVisitor
    where TLibrary : ISiteAspect
    where TEditor : IEditor
  {
    /// <summary>
    /// Filter state owned by this prompt; its SearchTerm follows this aspect's SearchTerm through
    /// the binding set up in the constructor.
    /// </summary>
    protected readonly F m_filters;
    protected readonly TEditor m_editor;
    protected readonly TLibrary m_aspect;

    /// <summary>
    /// Visited commands collect here before moving into m_items; with m_bagSize at 5 the bag is
    /// flushed when its sixth command arrives, so each flush during a walk adds six items and End
    /// adds whatever is left.
    /// </summary>
    protected readonly List<ICommand> m_bag = new List<ICommand>();
    protected int m_bagSize = 5;

    protected IToggleCommand m_toggleEnumProjectsCmd;
    protected IToggleCommand m_toggleEnumAnyCmd;


    public ISiteFiltersAspect FiltersAspect => m_filters;

    public IToggleCommand ToggleEnumerateProjectsCommand
    {
      get => m_toggleEnumProjectsCmd;
      set
      {
        if (m_toggleEnumProjectsCmd == value) return;
        m_toggleEnumProjectsCmd = value;
        OnPropertyChanged(nameof(ToggleEnumerateProjectsCommand));
      }
    }

    public IToggleCommand ToggleEnumerateAnyCommand
    {
      get => m_toggleEnumAnyCmd;
      set
      {
        if (m_toggleEnumAnyCmd == value) return;
        m_toggleEnumAnyCmd = value;
        OnPropertyChanged(nameof(ToggleEnumerateAnyCommand));
      }
    }


    protected SitePromptAspect(TEditor editor, TLibrary aspect, EnumerateProjectKind enumProjectsKind)
      : base(-1)
    {
      m_editor = editor;
      m_aspect = aspect;
      m_filters = new F(aspect, enumProjectsKind);

      // Changing either enumeration filter starts a new refresh with a fresh search token.
      Bind(() => {
        RefreshItems(m_searchTokens.NextToken());
      }, m_filters, nameof(m_filters.EnumerateProjectsKind));

      Bind(() => {
        RefreshItems(m_searchTokens.NextToken());
      }, m_filters, nameof(m_filters.EnumerateUnknowns));

      Bind<string>((s) => {
        // A null term is stored as empty, which SafeRefreshItems treats as the no-search case.
        m_filters.SearchTerm = s ?? string.Empty;
      }, this, nameof(this.SearchTerm));
    }


    void ILibraryVisitor.Begin()
    {
      InvokeEvent(() => {
        IsQuerying = true;
      });
    }

    void ILibraryVisitor.End()
    {
      InvokeEvent(() => {
        if (m_bag.Count > 0)
          EmptyBag();

        IsQuerying = false;
        // Always select the first command
        SetSelected(0);
      });
    }

    void ILibraryVisitor.Visit(ILibraryPath path)
    {
    }

    void ILibraryVisitor.Visit(ICode code)
    {
      // The filter test runs outside InvokeEvent; only command creation and the bag update go
      // through it.
      if (m_filters.Visits(code))
      {
        InvokeEvent(() => {

          if (TryCreateCommand(m_editor, code, out ICommand command))
          {
            m_bag.Add(command);
            if (m_bag.Count > m_bagSize)
              EmptyBag();
          }
        });
      }
    }

    protected override Task SafeRefreshItems(CancellationToken token)
    {
      // Every refresh creates new command instances, so the previous ones are disposed before the
      // list is cleared.
      m_items.ForEach((ICommand c) => { c.Dispose(); });
      m_items.Reset();

      // With no search term the base shelf fills the list in one Reset; otherwise the library walk
      // fills it step by step through the ILibraryVisitor members.
      if (string.IsNullOrEmpty(m_filters.SearchTerm))
        return SetBaseItems(token);
      else
        return m_aspect.Visit(this, token);
    }

    protected virtual void EmptyBag()
    {
      m_items.AddMany(m_bag);
      m_bag.Clear();
    }

    protected async Task SetBaseItems(CancellationToken token)
    {
      var shelf = await m_aspect.GetBaseShelf();

      // Bail out if this change is cancelled or invalid
      if (shelf is null || token.IsCancellationRequested) return;

      var items = new List<ICommand>();

      foreach (var code in shelf.GetCodes())
      {
        if (m_filters.Visits(code)
          && TryCreateCommand(m_editor, code, out ICommand command))
        {
          items.Add(command);
        }
      }

      // The list is replaced in one step, and only when the token was not cancelled before this
      // point.
      m_items.Reset(items);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_items.ForEach((ICommand c) => { c.Dispose(); });
      }

      base.Dispose(disposing);
    }

    protected abstract void InvokeEvent(Action action);

    protected abstract bool TryCreateCommand(TEditor editor, ICode code, out ICommand command);

    /// <summary>
    /// Gives the inherited two-argument Visits test a one-argument form that checks a code against
    /// the base's m_aspect.
    /// </summary>
    protected class F : SiteFiltersAspect<ISiteAspect>
    {
      public F(ISiteAspect siteAspect, EnumerateProjectKind enumProjectsKind) : base(siteAspect, enumProjectsKind) { }

      public bool Visits(ICode code)
      {
        return this.Visits(m_aspect, code);
      }
    }
  }


}
