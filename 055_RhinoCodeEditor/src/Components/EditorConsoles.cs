/*
 * Builds the editor's console tray: six child panels (terminal, problems, breakpoints, variables,
 * call stack, help) share one content container, and a strip of tabs below it switches between
 * them. The constructor binds each child panel's developer mode and theme, and all but the help
 * panel's card, one-way from this control. It then binds each tab's command, title, style and
 * visibility to the editor model held in DataContext. The model's CurrentConsole drives
 * SetCurrentTray, which swaps the container's content, and OnDataContextChanged hands each child
 * panel its matching sub-model.
 */
using System;
using Eto.Drawing;
using Eto.Forms;

using Markdig;

using Rhino;

namespace RhinoCodeEditor.Components
{
  using Rhino.Runtime.Code.Editor;
  using Rhino.Runtime.Code.Editor.Aspects;

  using RhinoCodeEditor.Aspects;
  using RhinoCodeEditor.UI;
  using IEditor = RhinoCodeEditor.Aspects.IEditor;
  using IMiniEditor = RhinoCodeEditor.Aspects.IMiniEditor;
  using Binding = Eto.Forms.Binding;

  /// <summary>
  /// Collection of <see cref="ConsoleTray"/> panels into a single consoles panel,
  /// which is able to show multiple tray panels in the editor console.
  /// </summary>
  public abstract class EditorConsoles<TModel> : TrayContainer, ISplitterTray
    where TModel : class, IEditor
  {
    #region fields
    /// <summary>
    /// Single host for whichever child panel is current; SetCurrentTray replaces its Content, and
    /// it fills the height-scaled top row of the layout.
    /// </summary>
    protected readonly Panel m_container = new();
    /// <summary>
    /// Padding that PrepareTab copies onto every tab it configures.
    /// </summary>
    protected readonly Padding m_padding;
    /// <summary>
    /// The child panels are created once in the constructor, receive their sub-models in
    /// OnDataContextChanged and are disposed in Dispose.
    /// </summary>
    protected readonly EditorTerminal m_term;
    protected readonly EditorProblems m_problems;
    protected readonly EditorBreakpoints m_breakpoints;
    protected readonly EditorVariables m_variables;
    protected readonly EditorCallStack m_callStack;
    protected readonly EditorHelpPanel m_helpPanel;
    /// <summary>
    /// Backing field for Card; the constructor binds it into the terminal, problems, breakpoints,
    /// variables and call stack panels, but not into the help panel.
    /// </summary>
    protected IEditorTipCard m_tipCardVM;

    #region console data/state
    /// <summary>
    /// Backing field for DeveloperMode, which is pushed one-way to all six child panels.
    /// </summary>
    protected bool m_devMode;
    #endregion
    #endregion

    #region properties
    #region console data/state

    /// <summary>
    /// Each access builds a new binding that targets DeveloperMode by name, so
    /// OnPropertyChanged(nameof(DeveloperMode)) is what lets bound targets see changes.
    /// </summary>
    public BindableBinding<EditorConsoles<TModel>, bool> DeveloperModeBinding =>
      new BindableBinding<EditorConsoles<TModel>, bool>(
        this,
        Binding.Property<bool>(nameof(DeveloperMode))
      );

    /// <summary>
    /// Gets or sets the Developer Mode flag.
    /// </summary>
    public bool DeveloperMode
    {
      get => m_devMode;
      set
      {
        // Notification is raised only on a real change, so setting the same value again does not
        // refresh the six bound panels.
        if (m_devMode != value)
        {
          m_devMode = value;
          OnPropertyChanged(nameof(DeveloperMode));
        }
      }
    }

    /// <summary>
    /// Gets the binding of the current help card view-model.
    /// </summary>
    public BindableBinding<EditorConsoles<TModel>, IEditorTipCard> CardBinding =>
      new BindableBinding<EditorConsoles<TModel>, IEditorTipCard>(
        this,
        Binding.Property<IEditorTipCard>(nameof(Card))
      );

    /// <summary>
    /// Gets or sets the current help card view-model.
    /// </summary>
    public IEditorTipCard Card
    {
      get => m_tipCardVM;
      set
      {
        // Uses reference equality, so assigning the same card instance again raises no change
        // notification.
        if (m_tipCardVM == value) return;

        m_tipCardVM = value;
        OnPropertyChanged(nameof(Card));
      }
    }
    #endregion
    #endregion

    #region .ctors
    /// <summary>
    /// The base receives a horizontal TrayTabs strip, which this class then reaches through Tabs.
    /// </summary>
    public EditorConsoles()
      : base(new TrayTabs(Orientation.Horizontal))
    {
      // terminal panel
      m_term = new EditorTerminal();
      // One-way: the panel follows this control's DeveloperMode, Theme and Card, and never writes
      // back to them.
      m_term.DeveloperModeBinding.Bind(this, c => c.DeveloperMode, DualBindingMode.OneWay);
      m_term.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_term.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      // problems panel
      m_problems = new EditorProblems();
      m_problems.DeveloperModeBinding.Bind(this, c => c.DeveloperMode, DualBindingMode.OneWay);
      m_problems.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_problems.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      // breakpoints panel
      m_breakpoints = new EditorBreakpoints();
      m_breakpoints.DeveloperModeBinding.Bind(this, c => c.DeveloperMode, DualBindingMode.OneWay);
      m_breakpoints.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_breakpoints.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      // variables & watch panel
      m_variables = new EditorVariables();
      m_variables.DeveloperModeBinding.Bind(this, c => c.DeveloperMode, DualBindingMode.OneWay);
      m_variables.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_variables.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      // call stack panel
      m_callStack = new EditorCallStack();
      m_callStack.DeveloperModeBinding.Bind(this, c => c.DeveloperMode, DualBindingMode.OneWay);
      m_callStack.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      m_callStack.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);

      // help card panel
      m_helpPanel = new EditorHelpPanel();
      m_helpPanel.DeveloperModeBinding.Bind(this, c => c.DeveloperMode, DualBindingMode.OneWay);
      m_helpPanel.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

      // prepare terminal tab:
      var term = CreateTab();
      // Tab bindings resolve against the TModel in DataContext. Tabs are created in the order
      // terminal, problems, breakpoints, variables, call stack, help, and OnThemeChanged relies on
      // the terminal tab being first.
      term.CommandBinding.BindDataContext<TModel>(
        m => m.Commands.ToggleTerminalTrayCommand,
        DualBindingMode.TwoWay
      );
      term.TitleBinding.BindDataContext<TModel>(
        m => m.Terminal.Title,
        DualBindingMode.TwoWay
      );
      term.TabStyleBinding.BindDataContext<TModel>(
        m => m.Options.GeneralOptionsAspect.TabStyleConsole,
        DualBindingMode.OneWay
      );
      // The terminal tab's toggled state follows whether the terminal has text.
      term.ToggledBinding.BindDataContext<TModel>(
        m => m.Terminal.HasText,
        DualBindingMode.TwoWay
      );

      // prepare problems tab:
      var problems = CreateTab();
      problems.CommandBinding.BindDataContext<TModel>(
        m => m.Commands.ToggleProblemsTrayCommand,
        DualBindingMode.TwoWay
      );
      problems.TitleBinding.BindDataContext<TModel>(
        m => m.Problems.Title,
        DualBindingMode.TwoWay
      );
      problems.TabStyleBinding.BindDataContext<TModel>(
        m => m.Options.GeneralOptionsAspect.TabStyleConsole,
        DualBindingMode.OneWay
      );
      // The problems tab shows its errored state whenever the problems model reports errors.
      problems.ErroredBinding.BindDataContext<TModel>(
        m => m.Problems.HasErrors,
        DualBindingMode.TwoWay
      );

      // prepare breakpoints tab:
      var brks = CreateTab();
      brks.CommandBinding.BindDataContext<TModel>(
        m => m.Commands.ToggleDebuggerBreakpointsTrayCommand,
        DualBindingMode.TwoWay
      );
      brks.TabStyleBinding.BindDataContext<TModel>(
        m => m.Options.GeneralOptionsAspect.TabStyleConsole,
        DualBindingMode.OneWay
      );
      brks.TitleBinding.BindDataContext<TModel>(
        m => m.Breakpoints.Title,
        DualBindingMode.TwoWay
      );

      // prepare variables & watch tab:
      var vars = CreateTab();
      vars.CommandBinding.BindDataContext<TModel>(
        m => m.Commands.ToggleDebuggerVariablesTrayCommand,
        DualBindingMode.TwoWay
      );
      vars.TitleBinding.BindDataContext<TModel>(
        m => m.Variables.Title,
        DualBindingMode.TwoWay
      );
      vars.TabStyleBinding.BindDataContext<TModel>(
        m => m.Options.GeneralOptionsAspect.TabStyleConsole,
        DualBindingMode.OneWay
      );
      // The variables tab, and the call stack tab below it, are visible only while Codes.CanDebug
      // is true.
      vars.VisibleBinding.BindDataContext<TModel>(
        m => m.Codes.CanDebug,
        DualBindingMode.TwoWay
      );

      // prepare call stack tab:
      var cstk = CreateTab();
      cstk.CommandBinding.BindDataContext<TModel>(
        m => m.Commands.ToggleDebuggerCallStackTrayCommand,
        DualBindingMode.TwoWay
      );
      cstk.TitleBinding.BindDataContext<TModel>(
        m => m.CallStack.Title,
        DualBindingMode.TwoWay
      );
      cstk.TabStyleBinding.BindDataContext<TModel>(
        m => m.Options.GeneralOptionsAspect.TabStyleConsole,
        DualBindingMode.OneWay
      );
      cstk.VisibleBinding.BindDataContext<TModel>(
        m => m.Codes.CanDebug,
        DualBindingMode.TwoWay
      );

      // prepare help card tab:
      var help = CreateTab();
      help.CommandBinding.BindDataContext<TModel>(
        m => m.Commands.ToggleHelpCardTrayCommand,
        DualBindingMode.TwoWay
      );
      help.TitleBinding.BindDataContext<TModel>(
        m => m.HelpCard.Title,
        DualBindingMode.TwoWay
      );
      help.TabStyleBinding.BindDataContext<TModel>(
        m => m.Options.GeneralOptionsAspect.TabStyleConsole,
        DualBindingMode.OneWay
      );
      // The help tab shows only while the help card model has a card.
      help.VisibleBinding.BindDataContext<TModel>(
        m => m.HelpCard.HasCard,
        DualBindingMode.TwoWay
      );

      // bind console tabs
      Tabs.CompactBinding.BindDataContext<IMiniEditor>(
        m => m.Options.GeneralOptionsAspect.CompactConsole,
        DualBindingMode.OneWay
      );
      // The separator above the tab strip is drawn only while the console is shown.
      Tabs.DrawSeparatorBinding.BindDataContext<TModel>(
        m => m.ShowConsole,
        DualBindingMode.OneWay
      );
      Tabs.ThemeBinding.Bind(
        this,
        c => c.Theme,
        DualBindingMode.OneWay
      );

      // Bind current ConsoleTray to the current tray.
      var trayBinding = Binding.Delegate<EditorConsoles<TModel>, ConsoleTray>(
        null,
        (ec, t) => ec.SetCurrentTray(t),
        null,
        null,
        ConsoleTray.Terminal,
        ConsoleTray.Terminal
      );
      // The delegate binding has only a setter, so each change of the model's CurrentConsole calls
      // SetCurrentTray. When no value is available, ConsoleTray.Terminal is used.
      this.BindDataContext(
        trayBinding,
        Binding.Property<TModel, ConsoleTray>(m => m.CurrentConsole),
        DualBindingMode.OneWay,
        ConsoleTray.Terminal,
        ConsoleTray.Terminal
      );

      // bind the show/hide flag of the splitter
      ExpandedBinding.BindDataContext<TModel>(
        m => m.ShowConsole,
        DualBindingMode.OneWay
      );


      // bind the card
      CardBinding.BindDataContext<TModel>(
        m => m.TipCard,
        DualBindingMode.OneWay
      );

      // Set the current tray.
      SetCurrentTray(ConsoleTray.Terminal);

      // Two rows: the container row scales to take the spare height, and the tab strip row below
      // it keeps its natural height.
      TableLayout layout = new TableLayout();
      layout.Rows.Add(
        new TableRow(m_container)
        {
          ScaleHeight = true
        }
      );
      layout.Rows.Add(Tabs);

      Content = layout;
    }
    #endregion

    #region private methods
    /// <summary>
    /// Create a new tab and apply our defaults.
    /// </summary>
    /// <returns>A configured <see cref="TrayTab"/>.</returns>
    protected TrayTab CreateTab()
    {
      // Tabs.New appends the tab to the strip, so the call order of CreateTab fixes the tab order.
      var tab = Tabs.New();

      return PrepareTab(tab);
    }

    protected TrayTab PrepareTab(TrayTab tab)
    {
      tab.ShowEndEdge = true;
      tab.ShowHighlightMarker = false;
      // Theme may still be null while the constructor runs, hence the null-conditional;
      // OnThemeChanged sets the highlight again once a theme arrives.
      tab.HighlightColor = Theme?.TabActiveColor;
      tab.TabStyle = TabStyle.IconAndText;
      tab.Padding = m_padding;
      // Every tab follows this control's theme one-way.
      tab.ThemeBinding.Bind(
        this,
        c => c.Theme,
        DualBindingMode.OneWay
      );
      return tab;
    }

    /// <summary>
    /// Returns null when DataContext is missing or is not a TModel.
    /// </summary>
    protected TModel GetModel() => DataContext as TModel;
    #endregion

    #region protected methods
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      bool terminal = true;
      // The first tab, which is the terminal tab created first in the constructor, gets the
      // terminal field color as its highlight; every later tab gets the active tab color. With six
      // tabs, tab one uses TrayConsoleTermFieldColor and the other five use
      // TrayConsoleActiveTabColor.
      foreach (TrayTab tab in Tabs)
      {
        tab.BackgroundColor = Theme.TrayConsoleTabColor;
        tab.HighlightColor = terminal ? Theme.TrayConsoleTermFieldColor : Theme.TrayConsoleActiveTabColor;
        terminal = false;
      }
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);

      // Each panel receives only its own sub-model, so its bindings resolve against that part of
      // the editor model rather than the whole model.
      if (DataContext is TModel model)
      {
        // reduce the data context to appropriate sub-models.
        m_term.DataContext = model.Terminal;
        m_problems.DataContext = model.Problems;
        m_breakpoints.DataContext = model.Breakpoints;
        m_variables.DataContext = model.Variables;
        m_callStack.DataContext = model.CallStack;
        m_helpPanel.DataContext = model.HelpCard;
        return;
      }

      // Any other DataContext, including null, clears all six panels so that none keeps a previous
      // model's sub-model.
      m_term.DataContext = null;
      m_problems.DataContext = null;
      m_breakpoints.DataContext = null;
      m_variables.DataContext = null;
      m_callStack.DataContext = null;
      m_helpPanel.DataContext = null;
    }

    /// <summary>
    /// Set the currect tray to appear in the editor console.
    /// </summary>
    /// <param name="console">A <see cref="ConsoleTray"/> to set as current.</param>
    protected void SetCurrentTray(ConsoleTray console)
      // update the appropriate console window
      // based on the current <see cref="ConsoleTray"/> enum.
      { switch (console) {
          // An unrecognized value returns without touching the container, so the current panel
          // stays visible.
          default: return;
          case ConsoleTray.Terminal:
            // update the editor's content region.
            m_container.Content = m_term;
            break;
          case ConsoleTray.Diagnostics:
            m_container.Content = m_problems;
            break;
          case ConsoleTray.Breakpoints:
            m_container.Content = m_breakpoints;
            break;
          case ConsoleTray.Variables:
          // Variables and Watch share one panel, so both values show m_variables.
          case ConsoleTray.Watch:
            m_container.Content = m_variables;
            break;
          case ConsoleTray.CallStack:
            m_container.Content = m_callStack;
            break;
          case ConsoleTray.HelpCard:
            m_container.Content = m_helpPanel;
            break;
        }
      }
    #endregion

    #region IDisposable
    /// <summary>
    /// Managed children are released only on the disposing path: first the six panels, then the tab
    /// strip, then the base.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_term.Dispose();
        m_problems.Dispose();
        m_breakpoints.Dispose();
        m_variables.Dispose();
        m_callStack.Dispose();
        m_helpPanel.Dispose();
        Tabs.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion
  }
}
