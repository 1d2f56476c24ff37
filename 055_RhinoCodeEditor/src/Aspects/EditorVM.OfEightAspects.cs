/*
 * Acts as the view-model base for a code editor window. It links the code list, search, examples,
 * prompts, terminal, problems, call stack and help card aspects, so a change in one is pushed into
 * the others. The constructor sets up these links with Bind calls and event handlers. Panel
 * visibility is synced both ways with an options object attached through Bind(object), and
 * m_skipOptionsTrigger stops the echo. The theme flows from a theme registry into Theme and from
 * there into the code and prompt aspects. Restore, build, run and platform errors are logged and
 * sent either to the prompt message stack or to the failing code item's result.
 */
using System.Collections.Immutable;
using System.ComponentModel;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;

using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Aspects
{
    /// <summary>
    /// Defines the <see cref="EditorVM"/> class.
    /// </summary>
    public abstract class EditorVM<TCommands, TActions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples>
                            : CodeEditor<TCommands, TActions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, EditorHelpVM, EditorTerminalVM, EditorProblemsVM, EditorBreakpointsVM, EditorVariablesVM, EditorWatchVM, EditorCallStackVM, EditorHelpCardVM>
                            , IEditor
                            where TCommands : IEditorCommands
                            where TActions : IEditorActions
                            where TCodes : IEditorCodes
                            where TMenuBar : IEditorMenuBar
                            where TPrompts : IEditorPrompts
                            where TSearch : IEditorSearch
                            where TTemplates : IEditorTemplates
                            where TExamples : IEditorExamples
    {
        /// <summary>
        /// Open workspace, or null while none is open. HasWorkspace tests this, and Close sets it
        /// back to null.
        /// </summary>
        protected Workspace m_workspace;
        /// <summary>
        /// Backing fields for panel visibility. The setters write them, and so does
        /// OnLayoutOptionsChanged, which bypasses the setters so the value is not written back into
        /// the options object.
        /// </summary>
        protected bool m_showBrowser;
        protected bool m_showConsole;

        /// <summary>
        /// Selected console tray. Handlers in the constructor move it to Terminal when debug trays
        /// stop making sense.
        /// </summary>
        protected ConsoleTray m_console;

        protected bool m_ready;

        /// <summary>
        /// Current theme source. The ThemeRegistry setter subscribes to it so that Theme follows
        /// its CurrentTheme.
        /// </summary>
        protected Rhino.Runtime.Code.Editor.UI.ThemeService<Theme> m_themeRegistry;
        protected Theme m_theme;

        /// <summary>
        /// Attached options source, stored as object and cast to RCE on each use. It is null before
        /// Bind(object) and after UnBind.
        /// </summary>
        protected object _rce;
        /// <summary>
        /// Set just before ShowBrowser or ShowConsole is copied into the options object. The next
        /// call to OnLayoutOptionsChanged then clears it and returns, so the same values are not
        /// copied back.
        /// </summary>
        protected bool m_skipOptionsTrigger;

        /// <summary>
        /// These explicit IEditor members expose the generically typed aspects through the
        /// non-generic interface. Callers that hold only IEditor reach the same instances.
        /// </summary>
        IEditorCodes IEditor.Codes => Codes;
        IEditorCommands IEditor.Commands => Commands;
        IEditorActions IEditor.Actions => Actions;
        IEditorMenuBar IEditor.MenuBar => MenuBar;
        IEditorPrompts IEditor.Prompts => Prompts;
        IEditorSearch IEditor.Search => Search;
        IEditorTemplates IEditor.Templates => Templates;
        IEditorExamples IEditor.Examples => Examples;
        IEditorHelp IEditor.Help => Help;
        IEditorTerminal IEditor.Terminal => Terminal;
        IEditorProblems IEditor.Problems => Problems;
        IEditorBreakpoints IEditor.Breakpoints => Breakpoints;
        IEditorVariables IEditor.Variables => Variables;
        IEditorWatch IEditor.VariablesWatch => VariablesWatch;
        IEditorCallStack IEditor.CallStack => CallStack;

        IEditorHelpCard IEditor.HelpCard => HelpCard;

        public virtual string Title
        {
            get => m_title;
            set
            {
                // A null title is stored as an empty string. Assigning an equal value raises no
                // PropertyChanged.
                var newValue = value ?? string.Empty;
                if (m_title != newValue)
                {
                    m_title = newValue;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public virtual bool ShowBrowser
        {
            get => m_showBrowser;
            set
            {
                // Only a real change runs OnShowBrowserChanged, which notifies listeners and
                // copies the value into the attached options.
                if (m_showBrowser != value)
                {
                    m_showBrowser = value;
                    OnShowBrowserChanged();
                }
            }
        }

        public virtual bool ShowConsole
        {
            get => m_showConsole;
            set
            {
                // Same pattern as ShowBrowser: an unchanged value does nothing, and a change is
                // notified and copied into the options.
                if (m_showConsole != value)
                {
                    m_showConsole = value;
                    OnShowConsoleChanged();
                }
            }
        }

        public virtual BrowserTray CurrentBrowser
        {
            get => m_browser;
            set
            {
                if (m_browser != value)
                {
                    m_browser = value;
                    OnCurrentBrowserChanged();
                }
            }
        }

        public virtual ConsoleTray CurrentConsole
        {
            get => m_console;
            set
            {
                if (m_console != value)
                {
                    m_console = value;
                    OnCurrentConsoleChanged();
                }
            }
        }

        /// <summary>
        /// True while a workspace is open. It is derived from m_workspace, so the Workspace setter
        /// notifies it too.
        /// </summary>
        public bool HasWorkspace => !(m_workspace == null);
        public Workspace Workspace
        {
            get => m_workspace;
            protected set
            {
                // Uses reference comparison, so assigning the same instance again raises nothing.
                if (ReferenceEquals(m_workspace, value))
                    return;

                m_workspace = value;
                OnPropertyChanged(nameof(Workspace));
                OnPropertyChanged(nameof(HasWorkspace));
            }
        }

        public ICommand OpenLogsCommand => Commands.OpenLogsCommand;

        public Rhino.Runtime.Code.Editor.UI.ThemeService<Theme> ThemeRegistry
        {
            get => m_themeRegistry;
            set
            {
                // Detaches from the old registry before attaching to the new one, so a replaced
                // registry no longer drives Theme. The final OnThemeRegistryChanged call pulls
                // CurrentTheme at once, so assigning null also clears Theme; Dispose relies on
                // this.
                if (m_themeRegistry == value)
                    return;

                if (m_themeRegistry is not null)
                    m_themeRegistry.PropertyChanged -= OnThemeRegistryChanged;

                m_themeRegistry = value;

                if (m_themeRegistry is not null)
                    m_themeRegistry.PropertyChanged += OnThemeRegistryChanged;

                OnPropertyChanged(nameof(ThemeRegistry));
                OnThemeRegistryChanged();
            }
        }

        public Theme Theme
        {
            get => m_theme;
            set
            {
                // The field is always assigned and notified. OnThemeChanged runs only for a
                // non-null theme, so clearing the theme skips the theme-specific hook.
                m_theme = value;

                OnPropertyChanged(nameof(Theme));

                if (m_theme is not null)
                {
                    OnPropertyChanged(nameof(Theme));
                    OnThemeChanged();
                }
            }
        }

        protected EditorVM(LaunchOptions options)
            : base(options)
        {
            // One id per editor instance, attached to every CodeErrorMessage this class pushes.
            m_codeErrId = Guid.NewGuid();
            // Format string whose {0} placeholder is filled with the host process name in
            // SetCorruptEnvironError.
            m_corruptEnvMsg = Rhino.UI.Localization.LocalizeString("Corrupt Environment. Restart {0} or Open Logs for Details", 64);

            m_title = string.Empty;
            m_browser = BrowserTray.Search;

            // Console visibility saved while a preview hides the console; null means nothing is
            // saved. The HasPreview handler below captures this local.
            var prevShowConsole = default(bool?);

            // Sync codes
            Bind<Theme>(t => Codes.Theme = t, this, nameof(Theme));
            Bind<Workspace>(w => Codes.Workspace = w, this, nameof(Workspace));
            // Runs when the current code or its last result changes. Only a result that carries an
            // exception replaces the terminal text with that exception's full text; any other
            // result leaves the terminal unchanged.
            Bind<RunResult>(r =>
            {
                if (!r.TryGetException(out var e))
                    return;

                Terminal.Text = e.ToString();
            }, Codes, nameof(Codes.Current), nameof(Codes.LastResult));
            // When debugging becomes unavailable, the Breakpoints, Variables and Watch trays have
            // nothing to show, so the console falls back to Terminal. Other trays are kept.
            Bind<bool>(v =>
            {
                if (!v && (CurrentConsole == ConsoleTray.Breakpoints
                    || CurrentConsole == ConsoleTray.Variables
                    || CurrentConsole == ConsoleTray.Watch))
                    CurrentConsole = ConsoleTray.Terminal;
            }, Codes, nameof(Codes.CanDebug));

            // For example, with the console shown, a preview opens that the help card cannot
            // preview: the local saves true and the console is hidden. When the preview closes,
            // the console is shown again and the saved value is cleared. The HasValue check stops
            // a repeated true from overwriting the saved state with the already-hidden value.
            Bind<bool>(v =>
            {
                if (v)
                {
                    if (HelpCard.CanPreview(Codes.Preview) is false
                        && prevShowConsole.HasValue is false)
                    {
                        prevShowConsole = ShowConsole;
                        ShowConsole = false;
                    }
                }
                else
                {
                    if (prevShowConsole.HasValue)
                    {
                        ShowConsole = prevShowConsole.Value;
                        prevShowConsole = null;
                    }
                }
            }, Codes, nameof(Codes.HasPreview));

            // Python menus show when any open code is Python, and also when no code is open at
            // all.
            Codes.CollectionChanged += (s, e) =>
            {
                if (Codes.HasCodes)
                    MenuBar.ShowPythonMenus = Codes.Any(c => LanguageSpec.Python.Matches(c.Code.Language.Id));
                else
                    MenuBar.ShowPythonMenus = true;

                if (Codes.HasCodes)
                {
                    // Trays ordered at or after Breakpoints, except HelpCard, are dropped for
                    // Terminal when the current code cannot debug or has no recorded runs. A null
                    // DebugControls counts as zero runs.
                    if (CurrentConsole is >= ConsoleTray.Breakpoints
                        && CurrentConsole is not ConsoleTray.HelpCard
                        && Codes.TryGetCurrent(out Code code)
                        && (code.CanDebug is false || (Codes.DebugControls?.Results.GetRunCount() ?? 0) == 0))
                        CurrentConsole = ConsoleTray.Terminal;
                }
                else
                {
                    // With no codes left, the console is reset to Terminal and hidden.
                    CurrentConsole = ConsoleTray.Terminal;
                    ShowConsole = false;
                }
            };
            // Clicking an error brings the terminal forward and makes sure the console is visible.
            Codes.ErrorClicked += i =>
            {
                CurrentConsole = ConsoleTray.Terminal;
                ShowConsole = true;
            };

            // Sync prompts
            Bind<Theme>(t => Prompts.Theme = t, this, nameof(Theme));

            // Sync search
            Bind<SearchCriteria>(c => Codes.SearchCriteria = c, Search, nameof(Search.Criteria));
            // Search reads the same code list and preview as the code aspect, so its results cover
            // exactly the open codes.
            Bind<IChoiceListAspect<Code>>(codes => Search.Codes = codes, Codes, nameof(Codes.CodesList));
            Bind<ICode>(p => Search.Preview = p, Codes, nameof(Codes.Preview));
            // Selections in the search panel are forwarded to overridable handlers that move the
            // editor to the chosen code or match.
            Bind<ISearchCodesItem>(ci => OnSelectedSearchCodeChanged(ci), Search, nameof(Search.SelectedCode));
            Bind<ISearchMatchItem>(mi => OnSelectedSearchMatchChanged(mi), Search, nameof(Search.SelectedMatch));

            // Sync examples
            Bind<ICommand>(c => Examples.ClearSearchCommand = c, Commands, nameof(Commands.ExamplesClearSearchCommand));
            // The examples panel's commands come from the command aspect and are rebound whenever
            // that aspect replaces one.
            Bind<ICommand>(c => Examples.OpenItemCommand = c, Commands, nameof(Commands.ExamplesOpenItemCommand));
            Bind<ICommand>(c => Examples.FilterCommand = c, Commands, nameof(Commands.ExamplesFilterCommand));
            Bind<ICommand>(c => Examples.ClearFilterCommand = c, Commands, nameof(Commands.ExamplesClearFilterCommand));

            // Sync terminal
            Bind<IChoiceListAspect<Code>>(codes => Terminal.Codes = codes, Codes, nameof(Codes.CodesList));

            // Sync problems
            Bind<ICodeItem>(i => Problems.Diagnostics = i?.Code.Diagnostics, Codes, nameof(Codes.Current));

            // Sync callstack
            Bind<ICodeItem>(i => CallStack.LockedContexts = i?.LockedContexts, Codes, nameof(Codes.Current));

            // Sync debug
            Bind<IDebugControls>(c => CallStack.DebugControls = c, Codes, nameof(Codes.DebugControls));
            // Resolves the selected call-stack entry to a frame. A thread gives its current frame,
            // a frame item gives its own frame, and anything else gives ExecFrame.Empty. If a code
            // item matches the frame, its editor breaks there and that item becomes current; if
            // none matches, nothing changes.
            Bind<IDebugItem>(i =>
            {
                var bp = ExecFrame.Empty;
                switch (i)
                {
                    case ICallStackContextThreadItem threadItem:
                        bp = threadItem.Thread.CurrentFrame ?? ExecFrame.Empty;
                        break;
                    case ICallStackFrameItem frameItem:
                        bp = frameItem.Frame ?? ExecFrame.Empty;
                        break;
                }
                if (Codes.TryFind(bp, out ICodeItemEx ei))
                {
                    ei.Editor.Break(bp);
                    Codes.Current = ei;
                }
            }, CallStack, nameof(CallStack.Selected));

            // Sync help card
            Bind<ICode>(c => HelpCard.Preview = c, Codes, nameof(Codes.Preview));
            // Help card availability drives the console tray. Selecting an example sets
            // Codes.Preview, which then reaches HelpCard.Preview and Search.Preview through the
            // bindings above.
            Bind<bool>(v => OnHasHelpCardChanged(v), HelpCard, nameof(HelpCard.HasCard));

            // Sync examples preview
            Bind<ICode>(c => Codes.Preview = c, Examples, nameof(Examples.SelectedCode));

            // Sync codes messages
            Bind<MessageStack>(ms => Codes.Messages = ms, Prompts, nameof(Prompts.Messages));

            // Sync actions messages
            Bind<MessageStack>(ms => Actions.Messages = ms, Prompts, nameof(Prompts.Messages));

            // Sync actions
            Bind<IChoiceListAspect<Code>>(codes => Actions.Codes = codes, Codes, nameof(Codes.CodesList));
        }

        /// <summary>
        /// Close runs first, so the outgoing workspace records its active code index before it is
        /// replaced. ResetPanels is queued on the Eto application's event loop instead of running
        /// inline.
        /// </summary>
        public virtual void Open(Workspace workspace)
        {
            Close();

            Workspace = workspace;

            Eto.Forms.Application.Instance.AsyncInvoke(() =>
            {
                ResetPanels();
            });
        }

        /// <summary>
        /// Saves the current code index into the workspace state before releasing the workspace.
        /// Does nothing when no workspace is open.
        /// </summary>
        public virtual void Close()
        {
            if (HasWorkspace)
            {
                m_workspace.State.ActiveCodeIndex = Codes.CurrentIndex;
                Workspace = null;
            }
        }

        /// <summary>
        /// Re-raises the visibility notifications without changing any values, so bound views read
        /// ShowBrowser and ShowConsole again.
        /// </summary>
        public void ResetPanels()
        {
            OnPropertyChanged(nameof(ShowBrowser));
            OnPropertyChanged(nameof(ShowConsole));
        }

        /// <summary>
        /// Logs the failure and pushes a localized message that names the host process, instead of
        /// the exception's own message.
        /// </summary>
        public void SetCorruptEnvironError(Code code, ContextIdentity context, CorruptEnvironException exception)
        {
            RhinoCode.Logger.Error($"Restore error | {exception}");
            var msg = string.Format(m_corruptEnvMsg, Host.ProcessName);
            Prompts.Messages.Push(new CodeErrorMessage(m_codeErrId, msg, context, exception));
        }

        /// <summary>
        /// Corrupt-environment failures take the dedicated path and message. Any other exception is
        /// logged and pushed with its own message.
        /// </summary>
        public void SetRestoreError(Code code, ContextIdentity context, Exception exception)
        {
            if (exception is CorruptEnvironException corruptException)
            {
                SetCorruptEnvironError(code, context, corruptException);
                return;
            }

            RhinoCode.Logger.Error($"Restore error | {exception}");
            Prompts.Messages.Push(new CodeErrorMessage(m_codeErrId, exception.Message, context, exception));
        }

        /// <summary>
        /// A null exception, or one with no diagnostics, is ignored. Only the first diagnostic is
        /// reported, and only if it has a source reference. For example, if the first of three
        /// diagnostics has no reference, nothing is logged or pushed, even when later ones have
        /// one.
        /// </summary>
        public void SetBuildError(Code code, ContextIdentity context, CompileException exception)
        {
            if (exception is null)
                return;

            if (exception.Diagnosis.Length > 0)
            {
                var diagnostic = exception.Diagnosis.First();
                if (diagnostic.HasReference)
                {
                    RhinoCode.Logger.Error($"Compile error | {exception}");
                    Prompts.Messages.Push(new CodeErrorMessage(m_codeErrId, diagnostic.Message, context, diagnostic.Reference, exception, false));
                }
            }
        }

        /// <summary>
        /// Unwraps the inner exception first: a corrupt environment or a compile failure is
        /// reported through its own path. Otherwise the error is logged and the matching code
        /// item's result is reset to an errored result. Nothing happens if no item matches the
        /// code.
        /// </summary>
        public void SetRunError(Code code, ContextIdentity context, ExecuteException exception)
        {
            if (exception.InnerException is CorruptEnvironException corruptException)
            {
                SetCorruptEnvironError(code, context, corruptException);
                return;
            }

            if (exception.InnerException is CompileException compileException)
            {
                SetBuildError(code, context, compileException);
                return;
            }

            RhinoCode.Logger.Error($"Execute error | {exception}");

            if (Codes.TryFind(code, out ICodeItem codeItem))
                codeItem.ResetResult(RunResult.Errored(context, exception));
        }

        /// <summary>
        /// Same routing as SetRunError, but logged under a different label.
        /// </summary>
        public void SetPlatformError(Code code, ContextIdentity context, ExecuteException exception)
        {
            if (exception.InnerException is CorruptEnvironException corruptException)
            {
                SetCorruptEnvironError(code, context, corruptException);
                return;
            }

            if (exception.InnerException is CompileException compileException)
            {
                SetBuildError(code, context, compileException);
                return;
            }

            RhinoCode.Logger.Error($"Platform error | {exception}");

            if (Codes.TryFind(code, out ICodeItem codeItem))
                codeItem.ResetResult(RunResult.Errored(context, exception));
        }

        /// <summary>
        /// Builds a run context and lets the current code turn the raw exception through Throw. The
        /// error is forwarded only when Throw returns one and a current code exists.
        /// </summary>
        public void SetPlatformError(Exception exception)
        {
            var context = new RunContext(false, false);
            if (Codes.TryGetCurrent(out ICodeItem task) && task.Code.Throw(context, exception) is { } error)
                SetPlatformError(task.Code, ContextIdentity.Empty, error);
        }

        /// <summary>
        /// These overrides supply the concrete panel view-model types named in the base type's
        /// generic arguments. Each returns a new instance.
        /// </summary>
        protected override EditorHelpVM CreateHelp() => new();

        protected override EditorTerminalVM CreateTerminal() => new();

        protected override EditorProblemsVM CreateProblems() => new();

        protected override EditorBreakpointsVM CreateBreakpoints() => new();

        protected override EditorVariablesVM CreateVariables() => new();

        protected override EditorWatchVM CreateWatchs() => new();

        protected override EditorCallStackVM CreateCallStack() => new();

        protected override EditorHelpCardVM CreateHelpCard() => new();

        /// <summary>
        /// Unsubscribes from the attached options source and forgets it, so later option changes no
        /// longer reach the panels.
        /// </summary>
        public virtual void UnBind()
        {
            ((RCE)_rce).PropertyChanged -= rceChanged;
            _rce = null;
        }

        /// <summary>
        /// Attaches an options source; it must be an RCE, since the value is cast on subscription
        /// and on every later use.
        /// </summary>
        public virtual void Bind(object rce)
        {
            _rce = rce;
            ((RCE)_rce).PropertyChanged += rceChanged;
        }

        /// <summary>
        /// Reacts only when the layout part of ActiveOptions changed or the control-board part of
        /// ActiveStyle changed. Other property changes are ignored.
        /// </summary>
        private void rceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RCE.ActiveOptions)) {
                if (((RCE) _rce).ActiveOptions.CurrentChange.LayoutOptionsChanged) {
                    OnLayoutOptionsChanged();
                }
            }

            if (e.PropertyName == nameof(RCE.ActiveStyle)) {
                if (((RCE) _rce).ActiveStyle.CurrentChange.ControlBoardChanged) {
                    OnControlBoardChanged();
                }
            }
        }

        /// <summary>
        /// Copies visibility from the options straight into the backing fields and notifies
        /// listeners, skipping the setters so nothing is written back. If the skip flag was set by
        /// this class's own write, the call only clears the flag.
        /// </summary>
        protected virtual void OnLayoutOptionsChanged() {
            if (m_skipOptionsTrigger) {
                m_skipOptionsTrigger = false;
                return;
            }

            m_showBrowser = ((RCE)_rce).ActiveOptions.ShowBrowser;
            OnPropertyChanged(nameof(ShowBrowser));

            m_showConsole = ((RCE)_rce).ActiveOptions.ShowConsole;
            OnPropertyChanged(nameof(ShowConsole));
        }

        /// <summary>
        /// Empty hook for subclasses that react to control-board style changes.
        /// </summary>
        protected virtual void OnControlBoardChanged() {
        }

        /// <summary>
        /// A null selection is ignored; otherwise the chosen code becomes current.
        /// </summary>
        protected virtual void OnSelectedSearchCodeChanged(ISearchCodesItem ci)
        {
            if (ci is not null)
                Codes.TrySetCurrent(ci.Code);
        }

        /// <summary>
        /// If the match belongs to the code being previewed, the cursor moves in the preview
        /// editor; otherwise it moves in the open editor for that code. Codes are matched by Id,
        /// and when neither editor is found nothing moves.
        /// </summary>
        protected virtual void OnSelectedSearchMatchChanged(ISearchMatchItem mi)
        {
            if (mi?.Parent is ISearchCodesItem si)
            {
                if (Codes.HasPreview
                    && Codes.Preview.Id == si.Code.Id
                    && Codes.TryFindPreviewEditor(out IPreviewContext pe))
                {
                    pe.GotoFind(mi.Match.Range.Start);
                }
                else if (Codes.TryFind(si.Code, out ICodeItemEx ie))
                {
                    ie.Editor.GotoFind(mi.Match.Range.Start);
                }
            }
        }

        /// <summary>
        /// A new card switches the console to the help card and shows the console. When the card
        /// goes away, only the help card tray falls back to Terminal, and other trays are left
        /// alone.
        /// </summary>
        protected virtual void OnHasHelpCardChanged(bool hasCard)
        {
            if (hasCard)
            {
                CurrentConsole = ConsoleTray.HelpCard;
                ShowConsole = true;
            }
            else if (ConsoleTray.HelpCard == CurrentConsole)
            {
                CurrentConsole = ConsoleTray.Terminal;
            }
        }

        /// <summary>
        /// After notifying, copies the value into the attached options and sets the skip flag, so
        /// the options change that follows does not reapply it.
        /// </summary>
        protected virtual void OnShowBrowserChanged()
        {
            OnPropertyChanged(nameof(ShowBrowser));

            if ((_rce as RCE)?.ActiveOptions is RCEOptions rceOptions) {
                m_skipOptionsTrigger = true;
                rceOptions.ShowBrowser = m_showBrowser;
            }
        }

        /// <summary>
        /// Mirrors OnShowBrowserChanged for console visibility.
        /// </summary>
        protected virtual void OnShowConsoleChanged()
        {
            OnPropertyChanged(nameof(ShowConsole));

            if ((_rce as RCE)?.ActiveOptions is RCEOptions rceOptions) {
                m_skipOptionsTrigger = true;
                rceOptions.ShowConsole = m_showConsole;
            }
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
        /// Filters registry notifications to changes of CurrentTheme.
        /// </summary>
        protected void OnThemeRegistryChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Rhino.Runtime.Code.Editor.UI.ThemeService<Theme>.CurrentTheme))
                OnThemeRegistryChanged();
        }

        /// <summary>
        /// Pulls the registry's current theme; with no registry, Theme becomes null.
        /// </summary>
        protected virtual void OnThemeRegistryChanged()
        {
            Theme = ThemeRegistry?.CurrentTheme;
        }

        /// <summary>
        /// Empty hook that runs only when a non-null theme is assigned.
        /// </summary>
        protected virtual void OnThemeChanged()
        {
        }

        /// <summary>
        /// Clearing ThemeRegistry unsubscribes from the registry and, through its setter, sets
        /// Theme to null before the base disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ThemeRegistry = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Orders two specs of the same family by version, for example python 3.9 before python
        /// 3.11. Across families, a python x sorts after y and any other x sorts before y.
        /// </summary>
        protected class LanguageSpecComparer : IComparer<LanguageSpec>
        {
            public int Compare(LanguageSpec x, LanguageSpec y)
            {
                if (x.Taxon.Family == y.Taxon.Family)
                    return x.Version.CompareTo(y.Version);
                if (x.Taxon.Family == "python")
                    return 1;
                return -1;
            }
        }
    }
}
