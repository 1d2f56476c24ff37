/*
 * Provides two browser panels for an editor: a compact one whose non-help trays all show a single
 * search view, and a full one with a separate view for each tray. Help is the one tray both panels
 * share, using `m_help`, which is inherited from the base. Each constructor does three things. It
 * creates child views that follow this panel's theme (and, in the full panel, its card). It
 * creates one tab per tray, taking the tab's command, title and style from the editor model in the
 * data context. It then binds the model's `CurrentBrowser` one-way to `SetCurrentTray`, which
 * swaps the inherited container's content. `OnDataContextChanged` gives each child its own part of
 * the model, or null if the context is not the expected editor type. `FocusSearchBox` and
 * `SetCurrentTray` both pick the child matching a tray and focus its search box.
 */
#region Namespaces

using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using System;
using System.ComponentModel;
using RhinoCodeEditor.Aspects;
using Binding = Eto.Forms.Binding;
using IEditor = RhinoCodeEditor.Aspects.IEditor;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;
using IMiniEditor = RhinoCodeEditor.Aspects.IMiniEditor;

#endregion

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Compact browser panel: Project, Explorer, Search, Templates, Examples and Tests all map to the
  /// same search view, so only search and help ever appear as content.
  /// </summary>
  public class MiniBrowsers : EditorBrowsers<IMiniEditor>
  {
    #region Members

    /// <summary>
    /// The single content view for every non-help tray; it is created and disposed by this class.
    /// </summary>
    protected readonly MiniSearch m_search;

    #endregion

    #region Constructors

    public MiniBrowsers()
    {
      #region Search

      m_search = new();
      // Only the theme follows this panel; unlike the full panel's views, the compact search view
      // gets no card binding.
      m_search.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

      #region Search Tray

      // The compact panel creates just two tabs, search and help, so the other trays have no tab
      // here even though `SetCurrentTray` accepts them.
      TrayTab search = CreateTab();

      search.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleSearchTrayCommand);
      search.TitleBinding.BindDataContext<IEditor>(m => m.Search.Title);
      search.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      #endregion

      #endregion

      #region Help

      #region Help Tray

      TrayTab help = CreateTab();

      help.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleHelpTrayCommand);
      help.TitleBinding.BindDataContext<IEditor>(m => m.Help.Title);
      help.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      #endregion

      #endregion

      #region Binding

      // Current browser type & container

      IndirectBinding<BrowserTray> trayBinding = Binding.Delegate<MiniBrowsers, BrowserTray>(
        null,
        (eb, t) => { eb.SetCurrentTray(t); },
        null, null,
        BrowserTray.Project, BrowserTray.Project);
      // `trayBinding` has only a setter, so a model change calls `SetCurrentTray`, but nothing is
      // ever read back from the panel. `browserBinding` reads the tray from any `IEditor` model.
      IndirectBinding<BrowserTray> browserBinding = Binding.Property((IEditor m) => m.CurrentBrowser);
      // With no model, both sides fall back to Project, which in this panel still shows the search
      // view.
      this.BindDataContext(trayBinding, browserBinding, DualBindingMode.OneWay, BrowserTray.Project, BrowserTray.Project);

      #endregion

      #region Define

      // The tab strip's compact state follows the general options, one-way, whenever the context
      // is an `IMiniEditor`.
      Tabs.CompactBinding.BindDataContext<IMiniEditor>(r => r.Options.GeneralOptionsAspect.CompactBrowser, DualBindingMode.OneWay);
      // Starts on search; once a data context arrives, the binding above replaces this with the
      // model's current browser.
      SetCurrentTray(BrowserTray.Search);

      #endregion
    }

    #endregion

    /// <summary>
    /// Focus goes to whichever view `SetCurrentTray` would show for the model's tray. If there is
    /// no model, the switch value is null, no case matches, and nothing is focused.
    /// </summary>
    public override void FocusSearchBox()
    {
      switch (((IEditor)GetModel())?.CurrentBrowser)
      {
        case BrowserTray.Project:
        case BrowserTray.Explorer:
        case BrowserTray.Search:
        case BrowserTray.Templates:
        case BrowserTray.Examples:
        case BrowserTray.Tests:
          m_search.FocusSearchBox();
          break;

        case BrowserTray.Help:
          m_help.FocusSearchBox();
          break;
      }
    }

    /// <summary>
    /// The base handler runs first. The search view is then cleared whenever the context is not an
    /// `IMiniEditor`, so it never keeps showing an earlier model.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      if (DataContext is IMiniEditor model)
      {
        m_search.DataContext = model.Search;
      }
      else
      {
        m_search.DataContext = null;
      }
    }

    /// <summary>
    /// Content is swapped before focusing, so the focused search box belongs to the visible view.
    /// Tray values not listed here leave the current content unchanged.
    /// </summary>
    protected override void SetCurrentTray(BrowserTray browser)
    {
      switch (browser)
      {
        #region Search

        case BrowserTray.Project:
        case BrowserTray.Explorer:
        case BrowserTray.Search:
        case BrowserTray.Templates:
        case BrowserTray.Examples:
        case BrowserTray.Tests:
          m_container.Content = m_search;
          m_search.FocusSearchBox();
          break;
        #endregion

        #region Help

        case BrowserTray.Help:
          m_container.Content = m_help;
          m_help.FocusSearchBox();
          break;
          #endregion
      }
    }

    /// <summary>
    /// Disposes the view this class created when disposing explicitly, then lets the base dispose
    /// its own parts.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        #region Search

        m_search.Dispose();

        #endregion
      }

      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Full browser panel: each tray except help has its own view, and every view is kept alive for
  /// the panel's lifetime, with only the shown one placed in the container.
  /// </summary>
  public class MainBrowsers : EditorBrowsers<IMainEditor>
  {
    #region Members

    /// <summary>
    /// Each view is created once in the constructor, gets its model in `OnDataContextChanged`, and
    /// is disposed in `Dispose`.
    /// </summary>
    protected readonly MainProjects m_project;
    protected readonly MainExplorer m_explorer;
    protected readonly MainSearch m_search;
    protected readonly MainTemplates m_templates;
    protected readonly MainExamples m_examples;
    protected readonly MainTests m_tests;

    #endregion

    #region Constructors

    public MainBrowsers()
    {
      #region Projects

      m_project = new();
      // Theme and card both flow one-way from this panel, so changing either on the panel restyles
      // all six views.
      m_project.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_project.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      #endregion

      #region Explorer

      m_explorer = new();
      m_explorer.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_explorer.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      #endregion

      #region Search

      m_search = new();
      m_search.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_search.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      #endregion

      #region Templates

      m_templates = new();
      m_templates.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_templates.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      #endregion

      #region Examples

      m_examples = new();
      m_examples.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_examples.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      #endregion

      #region Tests

      m_tests = new();
      m_tests.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_tests.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      #endregion

      #region Trays

      #region Projects Tray

      // Tabs for Projects, Explorer, Search, Templates, Examples, Tests and Help are created in
      // this order, each bound to its own toggle command and title.
      TrayTab projects = CreateTab();

      projects.CommandBinding.BindDataContext<IMainEditor>(m => m.Commands.ToggleProjectTrayCommand, DualBindingMode.OneWay);
      projects.TitleBinding.BindDataContext<IMainEditor>(m => m.Projects.Title, DualBindingMode.OneWay);
      projects.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      // The projects tab is hidden whenever the projects model reports no library.
      projects.VisibleBinding.BindDataContext<IMainEditor>(m => m.Projects.HasLibrary, DualBindingMode.OneWay);

      #endregion

      #region Explorer Tray

      TrayTab explorer = CreateTab();

      explorer.CommandBinding.BindDataContext<IMainEditor>(m => m.Commands.ToggleExplorerTrayCommand, DualBindingMode.OneWay);
      explorer.TitleBinding.BindDataContext<IMainEditor>(m => m.Explorer.Title, DualBindingMode.OneWay);
      explorer.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      // While the explorer is browsing in the background, its tab shows a busy indicator, and the
      // kind of busy state is fixed to Refreshing.
      explorer.ShowBusyBinding.BindDataContext<IMainEditor>(m => m.IsBrowsingExplorerInBackground, DualBindingMode.OneWay);
      explorer.BusyKind = ProgressMessageKind.Refreshing;

      #endregion

      #region Search Tray

      TrayTab search = CreateTab();

      search.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleSearchTrayCommand, DualBindingMode.OneWay);
      search.TitleBinding.BindDataContext<IEditor>(m => m.Search.Title, DualBindingMode.OneWay);
      search.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      #endregion

      #region Templates Tray

      TrayTab templates = CreateTab();

      templates.CommandBinding.BindDataContext<IMainEditor>(m => m.Commands.ToggleTemplatesTrayCommand, DualBindingMode.OneWay);
      templates.TitleBinding.BindDataContext<IMainEditor>(m => m.Templates.Title, DualBindingMode.OneWay);
      templates.TabStyleBinding.BindDataContext<IMainEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      // Templates and examples follow the same pattern, each with its own background-browsing
      // flag.
      templates.ShowBusyBinding.BindDataContext<IMainEditor>(m => m.IsBrowsingTemplatesInBackground, DualBindingMode.OneWay);
      templates.BusyKind = ProgressMessageKind.Refreshing;

      #endregion

      #region Examples Tray

      TrayTab examples = CreateTab();

      examples.CommandBinding.BindDataContext<IMainEditor>(m => m.Commands.ToggleExamplesTrayCommand, DualBindingMode.OneWay);
      examples.TitleBinding.BindDataContext<IMainEditor>(m => m.Examples.Title, DualBindingMode.OneWay);
      examples.TabStyleBinding.BindDataContext<IMainEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      examples.ShowBusyBinding.BindDataContext<IMainEditor>(m => m.IsBrowsingExamplesInBackground, DualBindingMode.OneWay);
      examples.BusyKind = ProgressMessageKind.Refreshing;

      #endregion

      #region Tests Tray

      TrayTab tests = CreateTab();

      tests.CommandBinding.BindDataContext<IMainEditor>(m => m.Commands.ToggleTestsTrayCommand, DualBindingMode.OneWay);
      tests.TitleBinding.BindDataContext<IMainEditor>(m => m.Tests.Title, DualBindingMode.OneWay);
      tests.TabStyleBinding.BindDataContext<IMainEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      // The tests tab is marked as errored while any test results have failed.
      tests.ErroredBinding.BindDataContext<IMainEditor>(m => m.Tests.HasFailedResults, DualBindingMode.OneWay);
      // The busy kind follows the test status one-way. The cast maps `TestingState` to
      // `ProgressMessageKind` by underlying number, so the two enums' values must stay aligned.
      tests.BusyKindBinding.Convert<Rhino.Runtime.Code.Editor.Aspects.TestingState>(null, s => (ProgressMessageKind)s).BindDataContext<IMainEditor>(m => m.Tests.Status, DualBindingMode.OneWay);

      // Unlike the other trays, the tests tab's busy kind changes with the status instead of being
      // fixed.
      tests.ShowBusyBinding.BindDataContext<IMainEditor>(m => m.IsTestingInBackground, DualBindingMode.OneWay);

      #endregion

      #region Help Tray

      TrayTab help = CreateTab();

      help.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleHelpTrayCommand, DualBindingMode.OneWay);
      help.TitleBinding.BindDataContext<IEditor>(m => m.Help.Title, DualBindingMode.OneWay);
      help.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleBrowser, DualBindingMode.OneWay);

      #endregion

      #endregion

      #region Binding

      // Current browser type & container

      IndirectBinding<BrowserTray> trayBinding = Binding.Delegate<MainBrowsers, BrowserTray>(
        null,
        (eb, t) => { eb.SetCurrentTray(t); },
        null, null,
        BrowserTray.Project, BrowserTray.Project);
      IndirectBinding<BrowserTray> browserBinding = Binding.Property((IEditor m) => m.CurrentBrowser);
      this.BindDataContext(trayBinding, browserBinding, DualBindingMode.OneWay, BrowserTray.Project, BrowserTray.Project);

      #endregion

      #region Define

      // Starts on the explorer; the model's current browser replaces this once a data context is
      // set.
      SetCurrentTray(BrowserTray.Explorer);

      #endregion
    }

    #endregion

    /// <summary>
    /// Focus goes to the view matching the model's current tray. A null model, or a tray not listed
    /// here, focuses nothing.
    /// </summary>
    public override void FocusSearchBox()
    {
      switch (((IEditor)GetModel())?.CurrentBrowser)
      {
        #region Trays

        case BrowserTray.Project:
          m_project.FocusSearchBox();
          break;

        case BrowserTray.Explorer:
          m_explorer.FocusSearchBox();
          break;

        case BrowserTray.Search:
          m_search.FocusSearchBox();
          break;

        case BrowserTray.Templates:
          m_templates.FocusSearchBox();
          break;

        case BrowserTray.Examples:
          m_examples.FocusSearchBox();
          break;

        case BrowserTray.Tests:
          m_tests.FocusSearchBox();
          break;

        case BrowserTray.Help:
          m_help.FocusSearchBox();
          break;

        #endregion
      }
    }

    /// <summary>
    /// Every child receives its matching part of the model, and all six are cleared together when
    /// the context is not an `IMainEditor`.
    /// </summary>
    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      if (DataContext is IMainEditor model)
      {
        m_project.DataContext = model.Projects;
        m_explorer.DataContext = model.Explorer;
        m_search.DataContext = model.Search;
        m_templates.DataContext = model.Templates;
        m_examples.DataContext = model.Examples;
        m_tests.DataContext = model.Tests;
      }
      else
      {
        m_project.DataContext = null;
        m_explorer.DataContext = null;
        m_search.DataContext = null;
        m_templates.DataContext = null;
        m_examples.DataContext = null;
        m_tests.DataContext = null;
      }
    }

    /// <summary>
    /// Content is set before focus so that keyboard focus lands in the view being shown.
    /// </summary>
    protected override void SetCurrentTray(BrowserTray browser)
    {
      switch (browser)
      {
        #region Trays

        case BrowserTray.Project:
          m_container.Content = m_project;
          m_project.FocusSearchBox();
          break;

        case BrowserTray.Explorer:
          m_container.Content = m_explorer;
          m_explorer.FocusSearchBox();
          break;

        case BrowserTray.Search:
          m_container.Content = m_search;
          m_search.FocusSearchBox();
          break;

        case BrowserTray.Templates:
          m_container.Content = m_templates;
          m_templates.FocusSearchBox();
          break;

        case BrowserTray.Examples:
          m_container.Content = m_examples;
          m_examples.FocusSearchBox();
          break;

        case BrowserTray.Tests:
          m_container.Content = m_tests;
          m_tests.FocusSearchBox();
          break;

        case BrowserTray.Help:
          m_container.Content = m_help;
          m_help.FocusSearchBox();
          break;

        #endregion
      }
    }

    /// <summary>
    /// Disposes the six views this class created, then calls the base, which handles whatever it
    /// owns.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        #region Trays

        m_project.Dispose();
        m_explorer.Dispose();
        m_search.Dispose();
        m_templates.Dispose();
        m_examples.Dispose();
        m_tests.Dispose();

        #endregion
      }

      base.Dispose(disposing);
    }
  }
}
