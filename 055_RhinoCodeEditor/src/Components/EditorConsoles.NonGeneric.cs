/*
 * Hosts six console views above a strip of tabs, and shows one view at a time inside
 * `m_container`. Each view follows this control's theme, and all but the help panel follow its tip
 * card. The model's `CurrentConsole` drives `SetCurrentTray`, which swaps the container's content.
 * Tab title, command, style, highlight and visibility come from the `IEditor` data context. A data
 * context change hands each view its matching sub-model, or null when the context is not an
 * `IEditor`.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Binding = Eto.Forms.Binding;
using IEditor = RhinoCodeEditor.Aspects.IEditor;
using IMiniEditor = RhinoCodeEditor.Aspects.IMiniEditor;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents the console area in the editor.
/// It is basically a tab control that switches between different console outputs.
/// For example terminal, problems, and collected variables are shown in this console.
/// It also has a <see cref="Card"/> that can be bound to show a tip card.
/// </summary>
public class EditorConsoles: TrayContainer, ISplitterTray
{
  protected readonly Panel m_container = new();
  protected readonly Padding m_padding;

  protected readonly EditorTerminal m_term;
  protected readonly EditorProblems m_problems;
  protected readonly EditorBreakpoints m_breakpoints;
  protected readonly EditorVariables m_variables;
  protected readonly EditorCallStack m_callStack;
  protected readonly EditorHelpPanel m_helpPanel;

  /// <summary>
  /// Backing field for `Card`. It is shared by reference with every console view through their
  /// `CardBinding`.
  /// </summary>
  protected IEditorTipCard m_tipCardVM;

  /// <summary>
  /// A new binding object is built on each access. It reads and writes the `Card` property by name.
  /// </summary>
  public BindableBinding<EditorConsoles, IEditorTipCard> CardBinding =>
    new(this, Binding.Property<IEditorTipCard>(nameof(Card)));
  public IEditorTipCard Card
  {
    get => m_tipCardVM;
    set
    {
      // Same-reference writes return early, so a two-way round trip of the same card raises no
      // further change notice.
      if (ReferenceEquals(m_tipCardVM, value)) return;
      m_tipCardVM = value;
      OnPropertyChanged(nameof(Card));
    }
  }

  public EditorConsoles()
    : base(new TrayTabs(Orientation.Horizontal))
  {
    // prepare the contained consoles

    m_term = new();
    m_term.ThemeBinding.Bind(this, c => c.Theme);
    m_term.CardBinding.Bind(this, c => c.Card);

    m_problems = new();
    m_problems.ThemeBinding.Bind(this, c => c.Theme);
    m_problems.CardBinding.Bind(this, c => c.Card);

    m_breakpoints = new();
    m_breakpoints.ThemeBinding.Bind(this, c => c.Theme);
    m_breakpoints.CardBinding.Bind(this, c => c.Card);

    m_variables = new();
    m_variables.ThemeBinding.Bind(this, c => c.Theme);
    m_variables.CardBinding.Bind(this, c => c.Card);

    m_callStack = new();
    m_callStack.ThemeBinding.Bind(this, c => c.Theme);
    m_callStack.CardBinding.Bind(this, c => c.Card);

    m_helpPanel = new();
    // The help panel binds only the theme; it takes no card.
    m_helpPanel.ThemeBinding.Bind(this, c => c.Theme);

    // prepare the tabs for switchting consoles

    var tabTerm = PrepareTab(Tabs.New("editor.consoles.terminal"));
    tabTerm.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleTerminalTrayCommand, DualBindingMode.OneWay);
    tabTerm.TitleBinding.BindDataContext<IEditor>(m => m.Terminal.Title, DualBindingMode.OneWay);
    tabTerm.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleConsole, DualBindingMode.TwoWay);
    tabTerm.HighlightBinding.BindDataContext<IEditor>(m => m.Terminal.HasText, DualBindingMode.OneWay);

    var tabProb = PrepareTab(Tabs.New("editor.consoles.problems"));
    tabProb.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleProblemsTrayCommand, DualBindingMode.OneWay);
    tabProb.TitleBinding.BindDataContext<IEditor>(m => m.Problems.Title, DualBindingMode.OneWay);
    tabProb.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleConsole, DualBindingMode.TwoWay);
    tabProb.HighlightBinding.BindDataContext<IEditor>(m => m.Problems.HasErrors, DualBindingMode.OneWay);

    // From here on, tabs are made through `CreateTab`, which calls `Tabs.New()` with no argument.
    // The terminal and problems tabs above passed a string to `Tabs.New`.
    var tabBreakpoints = CreateTab();
    tabBreakpoints.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleDebuggerBreakpointsTrayCommand, DualBindingMode.OneWay);
    tabBreakpoints.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleConsole, DualBindingMode.TwoWay);
    tabBreakpoints.TitleBinding.BindDataContext<IEditor>(m => m.Breakpoints.Title, DualBindingMode.OneWay);

    var tabVars = CreateTab();
    tabVars.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleDebuggerVariablesTrayCommand, DualBindingMode.OneWay);
    tabVars.TitleBinding.BindDataContext<IEditor>(m => m.Variables.Title, DualBindingMode.OneWay);
    tabVars.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleConsole, DualBindingMode.TwoWay);
    // The variables and call stack tabs are shown only while `Codes.CanDebug` is true. The help
    // card tab is shown only while `HelpCard.HasCard` is true.
    tabVars.VisibleBinding.BindDataContext<IEditor>(m => m.Codes.CanDebug, DualBindingMode.OneWay);

    var tabCallStack = CreateTab();
    tabCallStack.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleDebuggerCallStackTrayCommand, DualBindingMode.OneWay);
    tabCallStack.TitleBinding.BindDataContext<IEditor>(m => m.CallStack.Title, DualBindingMode.OneWay);
    tabCallStack.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleConsole, DualBindingMode.TwoWay);
    tabCallStack.VisibleBinding.BindDataContext<IEditor>(m => m.Codes.CanDebug, DualBindingMode.OneWay);

    var tabHelpCard = CreateTab();
    tabHelpCard.CommandBinding.BindDataContext<IEditor>(m => m.Commands.ToggleHelpCardTrayCommand, DualBindingMode.OneWay);
    tabHelpCard.TitleBinding.BindDataContext<IEditor>(m => m.HelpCard.Title, DualBindingMode.OneWay);
    tabHelpCard.TabStyleBinding.BindDataContext<IEditor>(m => m.Options.GeneralOptionsAspect.TabStyleConsole, DualBindingMode.TwoWay);
    tabHelpCard.VisibleBinding.BindDataContext<IEditor>(m => m.HelpCard.HasCard, DualBindingMode.OneWay);

    // prepare the tab control

    Tabs.CompactBinding.BindDataContext<IMiniEditor>(m => m.Options.GeneralOptionsAspect.CompactConsole, DualBindingMode.TwoWay);
    // The tab strip's separator is drawn only while the console is shown.
    Tabs.DrawSeparatorBinding.BindDataContext<IEditor>(m => m.ShowConsole, DualBindingMode.TwoWay);

    Tabs.ThemeBinding.Bind(this, c => c.Theme);
    Tabs.Height = Theme.TrayHeight;

    // switch the panel view on tray change
    var trayBinding = Binding.Delegate<EditorConsoles, ConsoleTray>(
      null, (ec, t) => { ec.SetCurrentTray(t); },
      defaultGetValue: ConsoleTray.Terminal, defaultSetValue: ConsoleTray.Terminal);
    // The getter is null, so the model's `CurrentConsole` flows in and runs `SetCurrentTray`.
    // `Terminal` is the fallback value for both directions.
    this.BindDataContext(
      trayBinding,
      Binding.Property((IEditor m) => m.CurrentConsole),
      DualBindingMode.TwoWay,
      ConsoleTray.Terminal, ConsoleTray.Terminal);

    CardBinding.BindDataContext<IEditor>(m => m.Card, DualBindingMode.TwoWay);

    // Puts the terminal into the container before any data context arrives, so the area is never
    // empty at start.
    SetCurrentTray(ConsoleTray.Terminal);

    // build the layout

    var tableLayout = new TableLayout();
    // The console view row takes all extra height. The tab strip sits below at `Theme.TrayHeight`.
    tableLayout.Rows.Add(new TableRow(m_container) { ScaleHeight = true });
    tableLayout.Rows.Add(Tabs);

    Content = tableLayout;
  }

  protected TrayTab CreateTab()
  {
    var tab = Tabs.New();
    return PrepareTab(tab);
  }

  protected TrayTab PrepareTab(TrayTab tab)
  {
    tab.ShowEndEdge = true;
    tab.ShowMarkerOnHighlight = false;
    // `Theme` may still be null during construction, so the fill may start null. `OnThemeChanged`
    // sets it again later.
    tab.FillColor = Theme?.ActiveTabColor;
    tab.TabStyle = TabStyle.IconAndText;
    tab.Padding = m_padding;
    // Returns the same tab, so callers can chain further bindings onto it.
    tab.ThemeBinding.Bind(this, c => c.Theme);
    return tab;
  }

  protected IEditor GetModel() => DataContext as IEditor;

  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();
    BackgroundColor = Theme.TrayFieldColor;
    var first = true;
    // Only the first tab in enumeration order gets `TerminalBackgroundColor`; every later tab gets
    // `ActiveTabColor`.
    foreach (var tab in Tabs)
    {
      tab.FillColor = first ? Theme.TerminalBackgroundColor : Theme.ActiveTabColor;
      first = false;
    }
  }

  protected override void OnDataContextChanged(EventArgs e)
  {
    base.OnDataContextChanged(e);
    // Each view gets its own slice of the editor model, not the whole `IEditor`.
    if (DataContext is IEditor model)
    {
      m_term.DataContext = model.Terminal;
      m_problems.DataContext = model.Problems;
      m_breakpoints.DataContext = model.Breakpoints;
      m_variables.DataContext = model.Variables;
      m_callStack.DataContext = model.CallStack;
      m_helpPanel.DataContext = model.HelpCard;
    }
    else
    {
      // Clearing every view stops it from holding the previous model once the context is no longer
      // an `IEditor`.
      m_term.DataContext = null;
      m_problems.DataContext = null;
      m_breakpoints.DataContext = null;
      m_variables.DataContext = null;
      m_callStack.DataContext = null;
      m_helpPanel.DataContext = null;
    }
  }

  protected void SetCurrentTray(ConsoleTray console)
  {
    switch (console)
    {
      case ConsoleTray.Terminal:
        m_container.Content = m_term;
        break;
      case ConsoleTray.Diagnostics:
        m_container.Content = m_problems;
        break;
      case ConsoleTray.Breakpoints:
        m_container.Content = m_breakpoints;
        break;
      // `Variables` and `Watch` share one view.
      case ConsoleTray.Variables:
      case ConsoleTray.Watch:
        m_container.Content = m_variables;
        break;
      // Any `ConsoleTray` value not listed here leaves the current content unchanged.
      case ConsoleTray.CallStack:
        m_container.Content = m_callStack;
        break;
      case ConsoleTray.HelpCard:
        m_container.Content = m_helpPanel;
        break;
    }
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // The console views and the tab control are disposed explicitly before the base class
      // disposes the rest.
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
}
