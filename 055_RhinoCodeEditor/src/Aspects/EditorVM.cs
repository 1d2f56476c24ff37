/*
 * Builds an abstract view model that wires the code editor's aspects together and owns the shared
 * tray, window and theme state. The constructor ties each aspect to the others through Bind calls
 * and event handlers. Each Bind call pairs a source object and property name with a lambda that
 * pushes the value into another aspect. Several handlers also switch which console tray is shown
 * as codes, errors, debugging and help cards change. KeysPressed sends keystrokes to bound
 * commands, and the theme flows from a ThemeService registry into Theme and then to the options,
 * codes and prompts aspects.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Eto.Forms;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Display;

using Panel = Eto.Forms.Panel;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Aspects
{
  // ---------------------- View Model

  public abstract
  class EditorVM<TCommands, TLanguages, TActions, TOptions, TCodes,
    TMenuBar, TPrompts, TSearch, TTemplates, TExamples,
    THelp, TTerminal, TProblems, TBreakpoints, TVariables,
    TWatches, TCallStack, THelpCard> :
    CodeEditor<TCommands, TLanguages, TActions, TOptions, TCodes,
    TMenuBar, TPrompts, TSearch, TTemplates, TExamples,
    THelp, TTerminal, TProblems, TBreakpoints, TVariables,
    TWatches, TCallStack, THelpCard>, IEditor
      where TCommands : IEditorCommands
      where TLanguages : IEditorLanguages
      where TActions : IEditorActions
      where TOptions : IEditorOptions
      where TCodes : IEditorCodes
      where TMenuBar : IEditorMenuBar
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
    protected string  m_unknownDropMessage;
    protected string  m_openProjectDropMessage;
    protected string  m_openDropMessage;
    protected string  m_traceErrorMsg;
    /// <summary>
    /// Backing fields for the tray visibility flags. Outside code changes them through the setters
    /// below, so the matching change hook runs. FocusSearchBox is the one place that writes
    /// m_browser directly.
    /// </summary>
    protected bool    m_showBrowser;
    protected bool    m_showConsole;
    protected bool    m_showAltRun;
    protected BrowserTray m_browser;
    protected ConsoleTray m_console;
    protected Window  m_hostWindow;
    protected Window  m_window;
    /// <summary>
    /// While a registry is assigned, this view model is subscribed to its PropertyChanged event.
    /// The ThemeRegistry setter moves that subscription when the registry is replaced.
    /// </summary>
    protected ThemeService<RhinoCodeEditor.UI.Theme> m_themeRegistry;
    protected RhinoCodeEditor.UI.Theme    m_theme;

    #region Properties

    /// <summary>
    /// The explicit IEditor members expose the generic base properties as their interface types.
    /// The generic constraints on the class make each cast valid.
    /// </summary>
    IEditorLanguages IEditor.Languages =>
      (IEditorLanguages)Languages;

    IEditorCommands IEditor.Commands =>
      (IEditorCommands)Commands;

    IEditorActions IEditor.Actions =>
      (IEditorActions)Actions;

    IEditorOptions IEditor.Options =>
      (IEditorOptions)Options;

    IEditorCodes IEditor.Codes =>
      (IEditorCodes)Codes;

    IEditorMenuBar IEditor.MenuBar =>
      (IEditorMenuBar)MenuBar;

    IEditorPrompts IEditor.Prompts =>
      (IEditorPrompts)Prompts;

    IEditorSearch IEditor.Search =>
      (IEditorSearch)Search;

    IEditorTemplates IEditor.Templates =>
      (IEditorTemplates)Templates;

    IEditorExamples IEditor.Examples =>
      (IEditorExamples)Examples;

    IEditorHelp IEditor.Help =>
      (IEditorHelp)Help;

    IEditorTerminal IEditor.Terminal =>
      (IEditorTerminal)Terminal;

    IEditorProblems IEditor.Problems =>
      (IEditorProblems)Problems;

    IEditorBreakpoints IEditor.Breakpoints =>
      (IEditorBreakpoints)Breakpoints;

    IEditorVariables IEditor.Variables =>
      (IEditorVariables)Variables;

    IEditorWatch IEditor.Watch =>
      (IEditorWatch)Watch;

    IEditorCallStack IEditor.CallStack =>
      (IEditorCallStack)CallStack;

    IEditorHelpCard IEditor.HelpCard =>
      (IEditorHelpCard)HelpCard;

    /// <summary>
    /// Defaults to a fresh TipCardVM. Derived classes may replace it through the protected setter.
    /// </summary>
    public IEditorTipCard TipCard { get; protected set; } =
      new TipCardVM();

    /// <summary>
    /// ShowBrowser, ShowConsole, CurrentBrowser and CurrentConsole only notify when the value
    /// really changes. They do so through virtual On…Changed hooks, so derived views can react
    /// before or after the notification.
    /// </summary>
    public bool ShowBrowser
    {
      get => m_showBrowser;
      set {
        if (m_showBrowser != value) {
          m_showBrowser = value;
          OnShowBrowserChanged();
        }
      }
    }

    public bool ShowConsole
    {
      get => m_showConsole;
      set {
        if (m_showConsole != value) {
          m_showConsole = value;
          OnShowConsoleChanged();
        }
      }
    }

    /// <summary>
    /// Unlike the other flags, this raises PropertyChanged directly and has no overridable hook.
    /// </summary>
    public bool ShowAlternateRun
    {
      get => m_showAltRun;
      set {
        if (m_showAltRun != value) {
          m_showAltRun = value;
          OnPropertyChanged(nameof(ShowAlternateRun));
        }
      }
    }

    public virtual BrowserTray CurrentBrowser
    {
      get => m_browser;
      set {
        if (m_browser != value) {
          m_browser = value;
          OnCurrentBrowserChanged();
        }
      }
    }

    public virtual ConsoleTray CurrentConsole
    {
      get => m_console;
      set {
        if (m_console != value) {
          m_console = value;
          OnCurrentConsoleChanged();
        }
      }
    }

    public Window HostWindow
    {
      get => m_hostWindow;
      set {
        // Reference equality short-circuits, so assigning the same window again raises no
        // notification.
        if (m_hostWindow == value)
          return;
        m_hostWindow = value;
        OnPropertyChanged(nameof(HostWindow));
      }
    }

    public Window Window
    {
      get => m_window;
      set {
        if (m_window == value)
          return;
        m_window = value;
        OnPropertyChanged(nameof(Window));
      }
    }

    public ThemeService<RhinoCodeEditor.UI.Theme> ThemeRegistry
    {
      get => m_themeRegistry;
      set {
        // The order matters: it detaches from the old registry before attaching to the new one, so
        // one registry never holds two handlers. It then pulls the current theme at once.
        // Assigning null unsubscribes and sets Theme to null.
        if (m_themeRegistry == value)
          return;
        if (m_themeRegistry != null)
          m_themeRegistry.PropertyChanged -= OnThemeRegistryChanged;
        m_themeRegistry = value;
        if (m_themeRegistry != null)
          m_themeRegistry.PropertyChanged += OnThemeRegistryChanged;
        OnThemeRegistryChanged();
      }
    }

    /// <summary>
    /// There is no equality check, so every assignment raises PropertyChanged, which reaches every
    /// Bind on nameof(Theme). OnThemeChanged runs only for a non-null theme.
    /// </summary>
    public RhinoCodeEditor.UI.Theme Theme
    {
      get => m_theme;
      set {
        m_theme = value;
        OnPropertyChanged(nameof(Theme));
        if (m_theme != null)
          OnThemeChanged();
      }
    }

    #endregion

    // ------------------- Constructor

    protected EditorVM(
      LaunchConfigs         configs,
      TLanguages            languages,
      TActions              actions,
      TOptions              options,
      TCodes                codes,
      TMenuBar              menus,
      TPrompts              prompts,
      TSearch               search,
      TTemplates            templates,
      TExamples             examples,
      THelp                 help,
      TTerminal             terminal,
      TProblems             problems,
      TBreakpoints          breakpoints,
      TVariables            variables,
      TWatches              watches,
      TCallStack            callstack,
      THelpCard             helpCard
    ) :
      base(configs, languages, actions, options, codes,
      menus, prompts, search, templates, examples, help,
      terminal, problems, breakpoints, variables,
      watches, callstack, helpCard)
    {
      #region Languages Bindings

      // Languages is forwarded both to options here and to codes and help further down, so all
      // three aspects share the same languages aspect.
      Bind<IEditorLanguages>(a => 
        m_options.Languages = a, this, nameof(Languages)
      );

      #endregion

      #region Options Bindings

      Bind<bool>(v =>
        m_options.ShowTipDots = v,
        m_options.GeneralOptionsAspect, nameof(IEditorGeneralOptions.ShowTipDots)
      );

      Bind<RhinoCodeEditor.UI.Theme>(t => m_options.Theme = t,
        this, nameof(Theme)
      );

      // Zen mode lives on the Theme object. If no theme is assigned yet, the toggle is ignored and
      // has no effect until a later change arrives.
      Bind<bool>(z => {
        if (Theme != null)
          Theme.ZenMode = z;
      },  m_options.GeneralOptionsAspect, nameof(IEditorGeneralOptions.ZenMode));

      #endregion

      #region Codes Bindings

      // The actions aspect works on the same codes list that the codes aspect exposes, so actions
      // follow any replacement of that list.
      Bind<ICodesList>(b => m_actions.Codes = b,
        m_codes,  nameof(ICodesAspect.CodesList)
      );

      Bind<IEditorLanguages>(a => 
        m_codes.Languages = (ILanguagesAspect)a, this, nameof(Languages)
      );

      Bind<IEditorPrompts>(a => 
        m_codes.Prompts = (IPromptsAspect)a, this, nameof(Prompts)
      );

      Bind<IEditorTerminal>(a => 
        m_codes.Terminal = (ITerminalAspect)a, this, nameof(Terminal)
      );

      Bind<IEditorOptions>(a => 
        m_codes.Options = (IOptionsAspect)a, this, nameof(Options)
      );

      Bind<RhinoCodeEditor.UI.Theme>(t => m_codes.Theme = t,
        this, nameof(Theme)
      );

      Bind<SearchCriteria>(c =>
        m_codes.SearchCriteria = c,
        m_search, nameof(IEditorSearch.Criteria)
      );

      Bind<bool>(v =>
        m_codes.IsActiveCodeOnly = v,
        m_search, nameof(IEditorSearch.IsActiveCodeOnly)
      );

      // When the current code can no longer be debugged, the console leaves any debugger tray.
      // This relies on the ConsoleTray order placing those trays from Watch to CallStack and falls
      // back to Terminal. Other trays are left alone.
      Bind<bool>(v => {
        if (!v && CurrentConsole >= ConsoleTray.Watch &&
            CurrentConsole <= ConsoleTray.CallStack) {
          CurrentConsole = ConsoleTray.Terminal;
        }
      },  m_codes, nameof(ICodesAspect.CanDebug));

      // The first block shows the Python menus when any open code's language matches Python. It
      // also shows them when nothing is open, and hides them only when codes exist and none is
      // Python. The second block keeps a debugger tray open only while the current code can debug
      // and has run at least once.
      m_codes.CollectionChanged += (s, e) => {
        if (m_codes.HasCodes) {
          m_menus.ShowPythonMenus = m_codes.GetItems().Any(
            c => LanguageSpec.Python.Matches(c.Code.Language.Id)
          );
        } else
          m_menus.ShowPythonMenus = true;
        if (m_codes.HasCodes) {
          // HelpCard sorts at or after Watch in ConsoleTray, so it is excluded explicitly; a help
          // card stays open even without a debuggable code.
          if (CurrentConsole >= ConsoleTray.Watch && 
              CurrentConsole != ConsoleTray.HelpCard &&
              m_codes.TryGetCurrent(out Code c)) {
            if (!c.CanDebug ||
                (m_codes.DebugControls?.Results.GetRunCount() ?? 0) == 0) {
              CurrentConsole = ConsoleTray.Terminal;
            }
          }
        } else {
          // With no codes left, the console is reset to the terminal and hidden, so the next code
          // starts from a plain layout.
          CurrentConsole = ConsoleTray.Terminal;
          ShowConsole = false;
        }
      };

      // Clicking an error reveals it: the terminal shows the trace, and the console is forced
      // visible even if the user had hidden it.
      m_codes.ErrorClicked += _ => {
        CurrentConsole = ConsoleTray.Terminal;
        ShowConsole = true;
      };

      m_codes.ErrorCleared += _ => {
        m_messages.PopErrors();
      };

      // The Variables tray opens on attach only when the general option asks for it. Otherwise the
      // current tray stays as it is.
      m_codes.DebuggerAttached += _ => {
        if (m_options.GeneralOptionsAspect.ShowVariablesOnDebug) {
          CurrentConsole = ConsoleTray.Variables;
          ShowConsole = true;
        }
      };

      #endregion

      #region Prompts Bindings

      Bind<ICommandsAspect>(c => 
        m_prompts.Commands = c,
        this, nameof(Commands)
      );

      Bind<Window>(t => m_prompts.Window = t,
        this, nameof(Window)
      );

      Bind<RhinoCodeEditor.UI.Theme>(t => m_prompts.Theme = t,
        this, nameof(Theme)
      );

      #endregion

      #region Search Bindings

      Bind<ICodesList>(
        codes => m_search.Codes = codes,
        m_codes, nameof(ICodesAspect.CodesList)
      );

      Bind<ICode>(c => 
        m_search.Preview = c,
        m_codes, nameof(ICodesAspect.Preview)
      );

      Bind<bool>(v =>
        m_search.Previewing = v,
        m_preview, nameof(IPreviewAspect.IsViewing)
      );

      // These command bindings look commands up on m_commands by a string property name rather
      // than nameof. Each string must match the command's property name exactly, or the target
      // property never receives it.
      Bind<IToggleCommand>(c => m_search.ToggleMatchCaseCommand = c,
        m_commands, "SearchToggleMatchCaseCommand");
      Bind<IToggleCommand>(c => m_search.ToggleWholeWordCommand = c,
        m_commands, "SearchToggleWholeWordCommand");
      Bind<IToggleCommand>(c => m_search.ToggleRegexCommand = c,
        m_commands, "SearchToggleRegexCommand");
      Bind<ICommand>(c => m_search.ClearSearchCommand = c,
        m_commands, "SearchClearCommand");
      Bind<ICommand<ISearchMatchItem>>(c => m_search.ReplaceNextCommand = c,
        m_commands, "SearchReplaceNextCommand");
      Bind<ICommand<ISearchCodesItem>>(c => m_search.ReplaceAllCommand = c,
        m_commands, "SearchReplaceAllCommand");
      Bind<ICommand>(c => m_search.FindPrevMatchCommand = c,
        m_commands, "SearchFindPrevMatchCommand");
      Bind<ICommand>(c => m_search.FindNextMatchCommand = c,
        m_commands, "SearchFindNextMatchCommand");
      Bind<ICommand>(c => m_search.PrevTermCommand = c,
        m_commands, "SearchPrevTermCommand");
      Bind<ICommand>(c => m_search.NextTermCommand = c,
        m_commands, "SearchNextTermCommand");

      // Selection changes in the search panel are routed to virtual handlers, so derived views can
      // change the navigation.
      Bind<ISearchCodesItem>(ci =>
        OnSelectedSearchCodeChanged(ci),
        m_search, nameof(IEditorSearch.SelectedCode)
      );

      Bind<ISearchMatchItem>(mi =>
        OnSelectedSearchMatchChanged(mi),
        m_search, nameof(IEditorSearch.SelectedMatch)
      );

      #endregion

      #region Templates Bindings

      Bind<bool>(v =>
        m_templates.ShowPanelTipDots = v,
        m_options.GeneralOptionsAspect, nameof(IEditorGeneralOptions.ShowTipDots)
      );

      Bind<ICommand>(c => m_templates.ClearSearchCommand = c,
        m_commands, "TemplatesClearSearchCommand");
      Bind<IToggleCommand>(c => m_templates.FilterCommand = c,
        m_commands, "TemplatesFilterCommand");
      Bind<ICommand>(c => m_templates.ClearFilterCommand = c,
        m_commands, "TemplatesClearFilterCommand");

      #endregion

      #region Examples Bindings

      Bind<bool>(v =>
        m_examples.ShowPanelTipDots = v,
        m_options.GeneralOptionsAspect, nameof(IEditorGeneralOptions.ShowTipDots)
      );

      Bind<ICommand>(c => m_examples.ClearSearchCommand = c,
        m_commands, "ExamplesClearSearchCommand");
      Bind<IToggleCommand>(c => m_examples.FilterCommand = c,
        m_commands, "ExamplesFilterCommand");
      Bind<ICommand>(c => m_examples.ClearFilterCommand = c,
        m_commands, "ExamplesClearFilterCommand");

      #endregion

      #region Help Bindings

      Bind<IEditorLanguages>(a =>
        m_help.Languages = (ILanguagesAspect)a, this, nameof(Languages)
      );

      Bind<IEditorCommands>(c => m_help.Commands = c,
        this, nameof(Commands)
      );

      Bind<IToggleCommand>(c => m_help.ToggleTipDotsCommand = c,
        m_commands, "HelpToggleTipDotsCommand");
      Bind<IToggleCommand>(c => m_help.ToggleLegacyLibrariesCommand = c,
        m_commands, "HelpToggleLegacyLibrariesCommand");
      Bind<IToggleCommand>(c => m_help.ToggleMatchCaseCommand = c,
        m_commands, "HelpToggleMatchCaseCommand");
      Bind<IToggleCommand>(c => m_help.ToggleWholeWordCommand = c,
        m_commands, "HelpToggleWholeWordCommand");
      Bind<IToggleCommand>(c => m_help.ToggleRegexCommand = c,
        m_commands, "HelpToggleRegexCommand");
      Bind<ICommand>(c => m_help.PrevTermCommand = c,
        m_commands, "HelpPrevTermCommand");
      Bind<ICommand>(c => m_help.NextTermCommand = c,
        m_commands, "HelpNextTermCommand");
      Bind<ICommand>(c => m_help.ClearSearchCommand = c,
        m_commands, "HelpClearCommand");

      #endregion

      #region Terminal Bindings

      // The terminal font follows the general options, so changing it in options restyles the
      // terminal directly.
      Bind<Font>(f => m_terminal.Font = f,
        m_options.GeneralOptionsAspect, nameof(IGeneralOptionsAspect.TerminalFont)
      );

      Bind<IToggleCommand>(c => m_terminal.ToggleCaptureLineByLineCommand = c,
        m_commands, "TerminalToggleCaptureLineByLineCommand");
      Bind<IToggleCommand>(c => m_terminal.ToggleAutoClearCommand = c,
        m_commands, "TerminalToggleAutoClearCommand");
      Bind<ICommand<ExecuteTraceLine>>(c => m_terminal.OpenSourceCommand = c,
        m_commands, "TerminalOpenSourceCommand");
      Bind<ICommand>(c => m_terminal.ResetZoomCommand = c,
        m_commands, "TerminalResetZoomCommand");
      Bind<ICommand>(c => m_terminal.CopyContentsCommand = c,
        m_commands, "TerminalCopyContentsCommand");
      Bind<ICommand>(c => m_terminal.ClearCommand = c,
        m_commands, "TerminalClearCommand");

      Bind<ICodesList>(codes =>
        m_terminal.Codes = codes,
        m_codes, nameof(ICodesAspect.CodesList)
      );

      #endregion

      #region Problems Bindings

      Bind<ICodesList>(codes =>
        m_problems.Codes = codes,
        m_codes, nameof(ICodesAspect.CodesList)
      );
      
      Bind<IToggleCommand>(c => m_problems.ToggleWarningsCommand = c,
        m_commands, "ProblemsToggleWarningsCommand");
      Bind<IToggleCommand>(c => m_problems.ToggleInfosCommand = c,
        m_commands, "ProblemsToggleInfosCommand");

      // Selecting a problem navigates only when its diagnostic points at a source reference that
      // matches an open code. The editor moves to the position first, then that code becomes
      // current. A null selection (cleared list) does nothing.
      Bind<IProblemItem>(i => {
        if (i == null)
          return;
        if (i.Diagnostic.HasReference) {
          if (m_codes.TryFind(
              i.Diagnostic.Reference, out var e)) {
            e.Editor.Goto(i.Diagnostic.Reference.Position);
            m_codes.Current = e;
          }
        }
      }, m_problems, nameof(IProblemsAspect.Selected));

      #endregion

      #region Breakpoints Bindings

      Bind<ICommand>(c => m_breakpoints.SwitchPauseOnExceptionPolicyCommand = c,
        m_commands, "BreakpointsSwitchPauseOnExceptionPolicyCommand");
      Bind<IToggleCommand>(c => m_breakpoints.ToggleBreakpointsCommand = c,
        m_commands, "BreakpointsToggleCommand");
      Bind<IToggleCommand>(c => m_breakpoints.ToggleShowContextCommand = c,
        m_commands, "BreakpointsToggleShowLinesCommand");
      Bind<ICommand>(c => m_breakpoints.ClearCommand = c,
        m_commands, "BreakpointsClearCommand");

      Bind<IDebugControls>(c => m_breakpoints.DebugControls = c,
        m_codes, nameof(ICodesAspect.DebugControls));

      Bind<ICodesList>(codes =>
        m_breakpoints.Codes = codes,
        m_codes, nameof(ICodesAspect.CodesList)
      );

      // Only breakpoints that resolve to a CodeReferenceBreakpoint can be navigated. Other kinds,
      // or references to codes that are not open, leave the editor as it is.
      Bind<IBreakpointItem>(i => {
        if (i == null)
          return;
        if (i.TryGetBreakpoint(
            out CodeReferenceBreakpoint b)) {
          if (m_codes.TryFind(
              b.Reference, out var e)) {
            e.Editor.Goto(b.Reference.Position);
            m_codes.Current = e;
          }
        }
      }, m_breakpoints, nameof(IBreakpointsAspect.Selected));

      #endregion

      #region Variables Bindings

      // Variables receives the CallStack aspect itself, on top of the run context and debug
      // controls, so its frame navigation follows the call stack.
      Bind<ICallStackAspect>(c => m_variables.CallStack = c,
        this, nameof(CallStack));

      Bind<IRunContextAspect>(c => m_variables.RunContext = c,
        m_codes, nameof(ICodesAspect.RunContext));

      Bind<IDebugControls>(c => m_variables.DebugControls = c,
        m_codes, nameof(ICodesAspect.DebugControls));

      Bind<IToggleCommand>(c => m_variables.ToggleIncludePrivateScopeCommand = c,
        m_commands, "VariablesToggleIncludePrivateScopeCommand");
      Bind<IToggleCommand>(c => m_variables.ToggleIncludePinnedCommand = c,
        m_commands, "VariablesToggleIncludePinnedCommand");
      Bind<IToggleCommand>(c => m_variables.ToggleShowTypesCommand = c,
        m_commands, "VariablesToggleShowTypesCommand");
      Bind<IToggleCommand>(c => m_variables.ToggleShowFullTypesCommand = c,
        m_commands, "VariablesToggleShowFullTypesCommand");
      Bind<IToggleCommand>(c => m_variables.ToggleShowValueTypesCommand = c,
        m_commands, "VariablesToggleShowValueTypesCommand");
      Bind<IToggleCommand>(c => m_variables.ToggleShowSequenceItemsCommand = c,
        m_commands, "VariablesToggleShowSequenceItemsCommand");
      Bind<ICommand>(c => m_variables.ClearSearchCommand = c,
        m_commands, "VariablesClearSearchCommand");
      Bind<ICommand>(c => m_variables.ClearPinnedCommand = c,
        m_commands, "VariablesClearPinnedCommand");
      Bind<ICommand>(c => m_variables.PrevFrameCommand = c,
        m_commands, "CallStackPrevFrameCommand");
      Bind<ICommand>(c => m_variables.NextFrameCommand = c,
        m_commands, "CallStackNextFrameCommand");
      Bind<ICommand>(c => m_variables.CollapseCommand = c,
        m_commands, "VariablesCollapseCommand");
      Bind<ICommand>(c => m_variables.ClearSearchCommand = c,
        m_commands, "VariablesClearSearchCommand");

      #endregion

      #region Watches Bindings

      Bind<IRunContextAspect>(c => m_watches.RunContext = c,
        m_codes, nameof(ICodesAspect.RunContext));

      Bind<IDebugControls>(c => m_watches.DebugControls = c,
        m_codes, nameof(ICodesAspect.DebugControls));

      #endregion

      #region CallStack Bindings

      Bind<IRunContextAspect>(c => m_callstack.RunContext = c,
        m_codes, nameof(ICodesAspect.RunContext));

      Bind<IDebugControls>(c => m_callstack.DebugControls = c,
        m_codes, nameof(ICodesAspect.DebugControls));

      Bind<IToggleCommand>(c => m_callstack.ToggleLockingContextsCommand = c,
        m_commands, "CallStackToggleLockingContextsCommand");
      Bind<ICommand>(c => m_callstack.PrevFrameCommand = c,
        m_commands, "CallStackPrevFrameCommand");
      Bind<ICommand>(c => m_callstack.NextFrameCommand = c,
        m_commands, "CallStackNextFrameCommand");
      Bind<ICommand>(c => m_callstack.CollapseCommand = c,
        m_commands, "CallStackCollapseCommand");

      #endregion

      #region CallStack Bindings

      // Locked contexts follow whichever code is current. With no current code, the call stack
      // receives null.
      Bind<ICodeItem>(i => {
        m_callstack.LockedContexts =
          i?.LockedContexts;
      }, m_codes,
        nameof(ICodesAspect.Current)
      );

      // A null frame clears the frame display in the current editor by showing ExecFrame.Empty. A
      // real frame is shown in the code its reference points to, and that code is made current so
      // the user sees it.
      Bind<ExecFrame>(f => {
        if (f == null) {
          if (m_codes.TryGetCurrent(
              out ICodeEditItem c)) {
            c.ShowFrame(ExecFrame.Empty);
          }
        } else {
          if (m_codes.TryFind(
              f.Reference, out var c)) {
            c.ShowFrame(f);
            m_codes.Current = c;
          }
        }
      }, m_callstack, nameof(ICallStackAspect.CurrentFrame)
      );

      #endregion

      #region HelpCard Editor Bindings

      // Any help card produced by the preview aspect is handed to the help card aspect. Its
      // HasCard change then drives the console tray through OnHasHelpCardChanged.
      Bind<EditorLibraryCard>(c => 
        m_helpCard.Card = c,
        m_preview, nameof(IPreviewAspect.HelpCard)
      );

      Bind<bool>(v => 
        OnHasHelpCardChanged(v),
        m_helpCard, nameof(IEditorHelpCard.HasCard)
      );

      #endregion

      #region Bindings

      // Templates and examples both write the single preview slot on codes, so whichever changed
      // last decides what is previewed.
      Bind<ICode>(c => m_codes.Preview = c,
        m_templates, nameof(ITemplatesAspect.Preview));
      Bind<ICode>(c => m_codes.Preview = c,
        m_examples, nameof(IExamplesAspect.Preview));
      Bind<MessageStack>(ms => m_prompts.Messages = ms,
        this, nameof(Messages));
      Bind<MessageStack>(ms => m_languages.Messages = ms,
        this, nameof(Messages));
      Bind<MessageStack>(ms => m_codes.Messages = ms,
        this, nameof(Messages));
      Bind<MessageStack>(ms => m_actions.Messages = ms,
        this, nameof(Messages));
      Bind<ICodesAspect>(a => m_preview.Codes = a,
        this, nameof(Codes));
      Bind<IHelpAspect>(a => m_preview.Help = a,
        this, nameof(Help));
      // The new value is ignored; any change of the current code just ends previewing.
      Bind<ICodeItem>(i => m_preview.IsViewing = false,
        m_codes, nameof(ICodesAspect.Current));

      #endregion
    }

    // ---------------------- Methods

    public void FocusSearchBox()
    {
      // The field is written and the hook called directly, skipping the setter's equality check.
      // So the change notification fires even when Search was already the selected browser, which
      // lets the view refocus the search box.
      m_browser = BrowserTray.Search;
      OnCurrentBrowserChanged();
      ShowBrowser = true;
    }

    /// <summary>
    /// handled is set only when at least one bound command runs. Every matching binding in the loop
    /// executes, since the loop does not stop at the first match.
    /// </summary>
    public virtual void KeysPressed(Keys keys, out bool handled)
    {
      handled = false;

      if (keys == Keys.None)
        return;

      // F5 first resets the current code's result. If the newest message is an error, it pops
      // errors and returns with handled still false. So one press dismisses a visible error rather
      // than reporting the key as consumed.
      if (keys == Keys.F5) {
        if (m_codes.TryGetCurrent(out ICodeItem cei))
          cei.ResetResult();
        if (m_messages.TryPeek(out var msg) && msg.IsError) {
          m_messages.PopErrors();
          return;
        }
      }
      else {
        // Find bound keys within command bindings
        foreach (var b in m_options
          .KeyOptionsAspect.Keys.GetBoundBindings()) {

          // Skip commands that are not exposed or cannot execute
          if (!m_commands.IsExposed(b.Command) ||
            !b.Command.CanExecute)
            continue;

          // Check if the keystrokes match that of the bindings.
          if ((b.Keys as ShortKeys)?.Keys == keys) {
            // The command runs against m_window, the editor window, rather than HostWindow.
            CommandHelpers.ExecuteCommand(
              b.Command, m_window, CancellationToken.None
            );
            handled = true;
          }
        }
      }
    }

    protected virtual void OnSelectedSearchCodeChanged(
      ISearchCodesItem ci)
    {
      // A null item, which the search panel sends when the selection is cleared, leaves the
      // current code unchanged.
      if (ci != null)
        m_codes.TrySetCurrent(ci.Code);
    }

    protected virtual void OnSelectedSearchMatchChanged(
      ISearchMatchItem mi)
    {
      // The match's Parent is the code item the match belongs to. Without a parent there is
      // nowhere to navigate.
      var csi = mi?.Parent;
      if (csi != null) {
        // If that code is being previewed, the preview editor highlights the match with GotoFind.
        // Otherwise the match is shown in the open editor for that code. If neither exists,
        // nothing happens.
        if (m_preview.IsViewingCode &&
            m_codes.Preview.Id == csi.Code.Id &&
            m_codes.TryFindPreviewEditor(out var pei)) {
          pei.GotoFind(mi.Match.Range.Start);
        }
        else if (m_codes.TryFind(csi.Code, out var cei)) {
          cei.Editor.Goto(mi.Match.Range.Start);
        }
      }
    }

    /// <summary>
    /// A new card takes over the console and forces it visible. Losing the card moves back to the
    /// terminal only if the help card tray was showing, and never hides the console.
    /// </summary>
    protected virtual void OnHasHelpCardChanged(bool hasCard)
    {
      if (hasCard) {
        CurrentConsole = ConsoleTray.HelpCard;
        ShowConsole = true;
        return;
      }

      if (ConsoleTray.HelpCard == CurrentConsole)
        CurrentConsole = ConsoleTray.Terminal;
    }

    protected virtual void OnShowBrowserChanged()
    {
      OnPropertyChanged(nameof(ShowBrowser));
    }

    protected virtual void OnShowConsoleChanged()
    {
      OnPropertyChanged(nameof(ShowConsole));
    }

    protected virtual void OnCurrentBrowserChanged()
    {
      OnPropertyChanged(nameof(CurrentBrowser));
    }

    protected virtual void OnCurrentConsoleChanged()
    {
      OnPropertyChanged(nameof(CurrentConsole));
    }

    /// <summary>
    /// Raises the registry change first, then copies its current theme. A null registry yields a
    /// null Theme.
    /// </summary>
    protected virtual void OnThemeRegistryChanged()
    {
      OnPropertyChanged(nameof(ThemeRegistry));
      Theme = m_themeRegistry?.CurrentTheme;
    }

    /// <summary>
    /// An empty hook for derived views to restyle when a non-null theme is assigned.
    /// </summary>
    protected virtual void OnThemeChanged() { }

    /// <summary>
    /// Stores the base state before the options. LoadPrefs uses the reverse order, loading options
    /// before the base state.
    /// </summary>
    public override void StorePrefs(
      IAspectPrefs prefs)
    {
      base.StorePrefs(prefs);
      m_options.StorePrefs(prefs);
    }

    public override void LoadPrefs(
      IAspectPrefs prefs)
    {
      m_options.LoadPrefs(prefs);
      base.LoadPrefs(prefs);
    }

    /// <summary>
    /// Only CurrentTheme changes on the registry are passed through. Other registry property
    /// changes do not touch Theme.
    /// </summary>
    protected void OnThemeRegistryChanged(object sender,
      PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(
        ThemeRegistry.CurrentTheme)) {
        Theme = m_themeRegistry?.CurrentTheme;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        // Going through the setter unsubscribes from the registry's PropertyChanged and sets Theme
        // to null. After that, the registry no longer calls into this view model.
        ThemeRegistry = null;
        m_hostWindow = null;
      }
      base.Dispose(disposing);
    }
  }
}
