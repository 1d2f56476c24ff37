/*
 * Keeps a flat list of the non-hidden diagnostics of every code in an ICodesList. Setting Codes
 * detaches from the old list and attaches to the new list's collection and property changes and to
 * each code's Diagnostics.Changed. Each of those events goes through InvokeEvent, which subclasses
 * provide, to WatchCodes or RefreshItems. Both rebuild every item from scratch. m_watched records
 * the codes holding a handler, so detaching works even after the list's contents have changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;

using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// List of the diagnostics (problems) of the codes in the codes list. The list is rebuilt whenever
  /// a code is added or removed or the diagnostics of a code change.
  /// </summary>
  public abstract class ProblemsAspect
    : SelectListAspect<ProblemsAspect.ProblemItem, IProblemItem>,
      IProblemsAspect
  {
    /// <summary>
    /// One row in the list: a diagnostic, titled by its message.
    /// </summary>
    public class ProblemItem : Binder, IProblemItem
    {
      protected readonly ProblemsAspect m_model;

      public Diagnostic Diagnostic { get; }

      public string Title { get; }

      public ProblemItem(ProblemsAspect model, Diagnostic diagnostic)
      {
        m_model = model;
        Diagnostic = diagnostic;
        // A diagnostic without a message gets an empty title.
        Title = diagnostic.Message ?? string.Empty;
      }
    }

    protected ICodesList m_codes;
    /// <summary>
    /// Codes that currently hold the diagnostics handler; UnwatchCodes detaches from exactly these,
    /// whatever the list now contains.
    /// </summary>
    protected readonly List<Code> m_watched = new List<Code>();

    protected ProblemsAspect()
      : base(-1)
    {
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

    public ICodesList Codes
    {
      get => m_codes;
      set
      {
        if (m_codes == value)
        {
          return;
        }

        // The old list is released before the new one is attached. Setting null leaves no watched
        // codes, and the rebuild then empties the items.
        EndCodes(m_codes);
        m_codes = value;
        BeginCodes(m_codes);

        OnPropertyChanged(nameof(Codes));
      }
    }

    /// <summary>
    /// Without a list, nothing is diagnosing.
    /// </summary>
    public bool IsDiagnosing => m_codes?.IsDiagnosing ?? false;

    /// <summary>
    /// Computed from the current items on each read; RefreshItems raises its change notice after
    /// every rebuild.
    /// </summary>
    public bool HasErrors => m_items.Any(i => i.Diagnostic.Severity == DiagnosticSeverity.Error);

    public IToggleCommand ToggleWarningsCommand
    {
      get => m_toggleWarningsCmd;
      set
      {
        if (m_toggleWarningsCmd == value)
        {
          return;
        }
        m_toggleWarningsCmd = value;
        OnPropertyChanged(nameof(ToggleWarningsCommand));
      }
    }
    protected IToggleCommand m_toggleWarningsCmd;

    public IToggleCommand ToggleInfosCommand
    {
      get => m_toggleInfosCmd;
      set
      {
        if (m_toggleInfosCmd == value)
        {
          return;
        }
        m_toggleInfosCmd = value;
        OnPropertyChanged(nameof(ToggleInfosCommand));
      }
    }
    protected IToggleCommand m_toggleInfosCmd;

    public virtual void StorePrefs(IAspectPrefs prefs) { }

    public virtual void LoadPrefs(IAspectPrefs prefs) { }

    protected abstract ProblemItem CreateItem(Diagnostic diagnostic);

    protected abstract void InvokeEvent(Action action);

    protected virtual void OnDiagnosticItemsChanged() { }

    protected virtual void BeginCodes(ICodesList codes)
    {
      if (codes != null)
      {
        codes.CollectionChanged += OnCodesListChanged;
        codes.PropertyChanged += OnCodesListPropertyChanged;
      }
      WatchCodes();
    }

    protected virtual void EndCodes(ICodesList codes)
    {
      if (codes != null)
      {
        codes.CollectionChanged -= OnCodesListChanged;
        codes.PropertyChanged -= OnCodesListPropertyChanged;
      }
      UnwatchCodes();
    }

    protected void WatchCodes()
    {
      // Detaching first keeps each code subscribed only once, even when WatchCodes runs on every
      // collection change.
      UnwatchCodes();
      if (m_codes != null)
      {
        foreach (var code in m_codes.GetItems())
        {
          code.Diagnostics.Changed += OnCodeDiagnosticsChanged;
          m_watched.Add(code);
        }
      }
      RefreshItems();
    }

    protected void UnwatchCodes()
    {
      foreach (var code in m_watched)
      {
        code.Diagnostics.Changed -= OnCodeDiagnosticsChanged;
      }
      m_watched.Clear();
    }

    /// <summary>
    /// Hidden diagnostics are not listed; the others keep the order of the codes and of their
    /// diagnostics.
    /// </summary>
    protected void RefreshItems()
    {
      // Example: code A with an error and a hidden diagnostic, and code B with a warning, give the
      // items A's error, then B's warning.
      var items = m_watched
        .SelectMany(c => c.Diagnostics)
        .Where(d => d.Severity != DiagnosticSeverity.Hidden)
        .Select(CreateItem)
        .ToArray();

      // Old items are disposed before being replaced. The selection is cleared because the
      // selected item is no longer in the list.
      m_items.ForEach(i => i.Dispose());
      m_items.Reset(items);
      Selected = null;
      OnDiagnosticItemsChanged();

      OnPropertyChanged(nameof(HasErrors));
    }

    protected void OnCodesListChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Any kind of collection change resubscribes every code and rebuilds the list; InvokeEvent
      // decides where that runs.
      InvokeEvent(WatchCodes);
    }

    protected void OnCodesListPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(ICodesList.IsDiagnosing))
      {
        InvokeEvent(() => OnPropertyChanged(nameof(IsDiagnosing)));
      }
    }

    protected void OnCodeDiagnosticsChanged(Code code)
    {
      // The code argument is ignored: the whole list is rebuilt from every watched code.
      InvokeEvent(RefreshItems);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unsubscribes without rebuilding the list, which is being disposed.
        EndCodes(m_codes);
        // Codes reads null after disposal, so no later change reattaches handlers.
        m_codes = null;
      }
      base.Dispose(disposing);
    }
  }
}
