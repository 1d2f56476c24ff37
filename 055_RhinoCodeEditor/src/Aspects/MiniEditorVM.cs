/*
 * Adds the mini editor's inline search and replace bars on top of the general editor view model
 * and limits which browser trays can be selected. The two bar flags are kept consistent through a
 * chain of change handlers: showing replace turns search on, hiding search hides replace, and
 * showing search restores the replace state last requested. Both bars are withdrawn when the
 * search aspect reports it can no longer search or replace. The search bar is also closed when
 * browser visibility changes while the Search tray is current.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Aspects
{
  public abstract class MiniEditorVM<TCommands, TLanguages, TActions, TOptions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard> :
    EditorVM<TCommands, TLanguages, TActions, TOptions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard>, IMiniEditor
    where TCommands : IMiniCommands
    where TLanguages : IEditorLanguages
    where TActions : IEditorActions
    where TOptions : IMiniOptions
    where TCodes : IEditorCodes
    where TMenuBar : IMiniMenuBar
    where TPrompts : IEditorPrompts
    where TSearch : IEditorSearch
    where TTemplates : IEditorTemplates
    where TExamples : IEditorExamples
    where THelp : IEditorHelp
    where TTerminal : IEditorTerminal
    where TProblems : IEditorProblems
    where TBreakpoints : IEditorBreakpoints
    where TVariables : IEditorVariables
    where TWatches : IEditorWatch
    where TCallStack : IEditorCallStack
    where THelpCard : IEditorHelpCard
  {
    IMiniCommands IMiniEditor.Commands => m_commands;

    IMiniOptions IMiniEditor.Options => m_options;

    /// <summary>
    /// The project, explorer and tests browsers are not offered in the mini editor, so
    /// requests for them are ignored.
    /// </summary>
    public override BrowserTray CurrentBrowser
    {
      get => m_browser;
      set
      {
        switch (value)
        {
          case BrowserTray.Project: return;
          case BrowserTray.Explorer: return;
          case BrowserTray.Tests: return;
        }

        // Only an actual change updates the field and raises the browser-changed notification.
        if (m_browser != value)
        {
          m_browser = value;
          OnCurrentBrowserChanged();
        }
      }
    }

    protected bool m_showSearchBar;
    public bool ShowSearchBar
    {
      get => m_showSearchBar;
      set
      {
        // Showing is refused while the search aspect cannot search; hiding is always allowed.
        if (value && !m_search.CanSearch)
        {
          return;
        }

        if (m_showSearchBar != value)
        {
          m_showSearchBar = value;
          OnShowSearchBarChanged();
        }
      }
    }

    protected bool m_showReplaceBar;
    /// <summary>
    /// Remembers the replace state most recently requested through ShowReplaceBar, so it can be
    /// restored when the search bar reopens.
    /// </summary>
    protected bool m_showReplaceBarLast;
    public bool ShowReplaceBar
    {
      get => m_showReplaceBar;
      set
      {
        if (value && !m_search.CanReplace)
        {
          return;
        }

        if (m_showReplaceBar != value)
        {
          // Worked case with the search bar hidden: setting true stores true here, SetReplaceBar
          // shows replace, OnShowReplaceBarChanged turns the search bar on, and
          // OnShowSearchBarChanged calls SetReplaceBar(true) again, after which both flags are
          // true and the chain stops.
          m_showReplaceBarLast = value;
          SetReplaceBar(value);
        }
      }
    }

    public MiniEditorVM(LaunchConfigs configs, TLanguages languages, TActions actions, TOptions options, TCodes codes, TMenuBar menus, TPrompts prompts, TSearch search, TTemplates templates, TExamples examples, THelp help, TTerminal terminal, TProblems problems, TBreakpoints breakpoints, TVariables variables, TWatches watches, TCallStack callstack, THelpCard helpCard)
    : base(configs, languages, actions, options, codes, menus, prompts, search, templates, examples, help, terminal, problems, breakpoints, variables, watches, callstack, helpCard)
    {
      // Keeps the menu bar's Commands in step with this editor's Commands property through the
      // assigning lambda.
      Bind<IMiniCommands>(c=> m_menus.Commands = c, this, nameof(Commands));

      // Reacts to capability changes of the search aspect so open bars are closed when they lose
      // support.
      Bind(OnCanSearchChanged, m_search, nameof(ISearchAspect.CanSearch));
      Bind(OnCanReplaceChanged, m_search, nameof(ISearchAspect.CanReplace));
    }

    /// <summary>
    /// Unlike the ShowSearchBar setter, this skips the CanSearch check and raises the change
    /// notification even when the bar is already shown.
    /// </summary>
    public void FocusSearchBar()
    {
      m_showSearchBar = true;
      OnShowSearchBarChanged();
    }

    protected override void OnShowBrowserChanged()
    {
      base.OnShowBrowserChanged();

      // Runs on any change of browser visibility, not only when the browser becomes shown.
      if ((BrowserTray.Search == CurrentBrowser) && ShowSearchBar)
      {
        ShowSearchBar = false;
      }
    }

    protected virtual void OnCanSearchChanged()
    {
      if (!m_search.CanSearch)
      {
        if (ShowSearchBar)
        {
          ShowSearchBar = false;
        }
      }
    }

    protected virtual void OnCanReplaceChanged()
    {
      if (!m_search.CanReplace)
      {
        if (ShowReplaceBar)
        {
          ShowReplaceBar = false;
        }
      }
    }

    protected virtual void OnShowSearchBarChanged()
    {
      OnPropertyChanged(nameof(ShowSearchBar));

      // Reopening restores the last requested replace state; closing hides replace but leaves
      // m_showReplaceBarLast as it was, so closing and reopening search brings replace back.
      if (m_showSearchBar)
      {
        SetReplaceBar(m_showReplaceBarLast);
      }
      else if (m_showReplaceBar)
      {
        SetReplaceBar(false);
      }
    }

    protected virtual void OnShowReplaceBarChanged()
    {
      if (m_showReplaceBar && !m_showSearchBar)
      {
        ShowSearchBar = true;
      }
    }

    /// <summary>
    /// Sets the field without comparing, so every call raises a ShowReplaceBar notification, then
    /// applies the rule that a shown replace bar needs the search bar.
    /// </summary>
    protected void SetReplaceBar(bool show)
    {
      m_showReplaceBar = show;
      OnPropertyChanged(nameof(ShowReplaceBar));
      OnShowReplaceBarChanged();
    }
  }
}
