/*
 * Defines an abstract editor that holds a fixed set of aspect objects, such as commands,
 * languages, search, terminal and the debugger panes, and exposes each one both as its concrete
 * type argument and through IEditor. The caller supplies every aspect except commands, which the
 * editor builds itself by calling CreateCommands during construction. Title, Bounds, Visible and
 * Messages raise property-change notifications only when the stored value actually changes.
 * Disposing the editor releases every supplied or created aspect through DisposeAspect, in
 * declaration order, before the base class disposes.
 */
using System;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor
{
    public abstract class CodeEditor<TCommands, TLanguages, TActions, TOptions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard> : AspectWithPrefs, IEditor
    where TCommands : ICommandsAspect
    where TLanguages : ILanguagesAspect
    where TActions : IActionsAspect
    where TOptions : IOptionsAspect
    where TCodes : ICodesEditAspect
    where TMenuBar : IMenuBarAspect
    where TPrompts : IPromptsAspect
    where TSearch : ISearchAspect
    where TTemplates : ITemplatesAspect
    where TExamples : IExamplesAspect
    where THelp : IHelpAspect
    where TTerminal : ITerminalAspect
    where TProblems : IProblemsAspect
    where TBreakpoints : IBreakpointsAspect
    where TVariables : IVariablesAspect
    where TWatches : IWatchAspect
    where TCallStack : ICallStackAspect
    where THelpCard : IHelpCardAspect
    {
        protected readonly Guid m_errId = Guid.NewGuid();
        protected TCommands m_commands;
        protected TLanguages m_languages;
        protected TActions m_actions;
        protected TOptions m_options;
        protected TCodes m_codes;
        protected TMenuBar m_menus;
        protected TPrompts m_prompts;
        protected TSearch m_search;
        protected TTemplates m_templates;
        protected TExamples m_examples;
        protected THelp m_help;
        protected TTerminal m_terminal;
        protected TProblems m_problems;
        protected TBreakpoints m_breakpoints;
        protected TVariables m_variables;
        protected TWatches m_watches;
        protected TCallStack m_callstack;
        protected THelpCard m_helpCard;
        protected MessageStack m_messages = new MessageStack();
        protected PreviewAspect m_preview = new PreviewAspect();
        protected bool m_visible;
        protected string m_title = String.Empty;
        protected Bounds m_bounds = new Bounds();
        protected abstract TCommands CreateCommands();
        /// <summary>
        /// Each aspect appears twice: an explicit IEditor member typed as the interface and a
        /// public property typed as the generic argument. Both read the same field, so callers
        /// holding the concrete editor get the derived aspect type without casting.
        /// </summary>
        ICommandsAspect IEditor.Commands => this.m_commands;
        public TCommands Commands => this.m_commands;
        ILanguagesAspect IEditor.Languages => this.m_languages;
        public TLanguages Languages => this.m_languages;
        IActionsAspect IEditor.Actions => this.m_actions;
        public TActions Actions => this.m_actions;
        IOptionsAspect IEditor.Options => this.m_options;
        public TOptions Options => this.m_options;
        ICodesEditAspect IEditor.Codes => this.m_codes;
        public TCodes Codes => this.m_codes;
        IMenuBarAspect IEditor.MenuBar => this.m_menus;
        public TMenuBar MenuBar => this.m_menus;
        IPromptsAspect IEditor.Prompts => this.m_prompts;
        public TPrompts Prompts => this.m_prompts;
        /// <summary>
        /// Preview is not a constructor argument; the editor creates its own PreviewAspect and
        /// exposes it only as IPreviewAspect.
        /// </summary>
        public IPreviewAspect Preview => this.m_preview;
        ISearchAspect IEditor.Search => this.m_search;
        public TSearch Search => this.m_search;
        ITemplatesAspect IEditor.Templates => this.m_templates;
        public TTemplates Templates => this.m_templates;
        IExamplesAspect IEditor.Examples => this.m_examples;
        public TExamples Examples => this.m_examples;
        IHelpAspect IEditor.Help => this.m_help;
        public THelp Help => this.m_help;
        ITerminalAspect IEditor.Terminal => this.m_terminal;
        public TTerminal Terminal => this.m_terminal;
        IProblemsAspect IEditor.Problems => this.m_problems;
        public TProblems Problems => this.m_problems;
        IBreakpointsAspect IEditor.Breakpoints => this.m_breakpoints;
        public TBreakpoints Breakpoints => this.m_breakpoints;
        IVariablesAspect IEditor.Variables => this.m_variables;
        public TVariables Variables => this.m_variables;
        IWatchAspect IEditor.Watch => this.m_watches;
        public TWatches Watch => this.m_watches;
        ICallStackAspect IEditor.CallStack => this.m_callstack;
        public TCallStack CallStack => this.m_callstack;
        IHelpCardAspect IEditor.HelpCard => this.m_helpCard;
        public THelpCard HelpCard => this.m_helpCard;
        /// <summary>
        /// Get-only, so the launch configurations passed to the constructor stay the same for the
        /// editor's lifetime.
        /// </summary>
        public LaunchConfigs Configs { get; }

        public string Title
        {
            get => m_title;
            set
            {
                // Null is stored as the empty string, so assigning null while the title is already
                // empty raises no notification.
                var v = value ?? String.Empty;
                if (m_title != v)
                {
                    m_title = v;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public Bounds Bounds
        {
            get => m_bounds;
            set
            {
                // Null is replaced by a new Bounds, and the change check uses the != operator of
                // Bounds.
                var v = value ?? new Bounds();
                if (m_bounds != v)
                {
                    m_bounds = v;
                    OnPropertyChanged(nameof(Bounds));
                }
            }
        }

        public bool Visible {
            get => m_visible;
            set 
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    // The notification goes through a virtual hook, so an override that skips the
                    // base call also drops the Visible property-change event.
                    OnVisibleChanged();
                }
            }
        }

        public MessageStack Messages {
            get => m_messages;
            protected set
            {
                // The equality check runs before the null substitution, so assigning null over an
                // existing stack still installs a new empty MessageStack and notifies.
                if (m_messages == value) return;
                m_messages = value ?? new MessageStack();
                OnPropertyChanged(nameof(Messages));
            }
        }

        public CodeEditor(
            LaunchConfigs configs,
            TLanguages languages,
            TActions actions,
            TOptions options,
            TCodes codes,
            TMenuBar menus,
            TPrompts prompts,
            TSearch search,
            TTemplates templates,
            TExamples examples,
            THelp help,
            TTerminal terminal,
            TProblems problems,
            TBreakpoints breakpoints,
            TVariables variables,
            TWatches watches,
            TCallStack callstack,
            THelpCard helpCard
        ) : base()
        {
            Configs = configs;
            // CreateCommands is a virtual call made from this base constructor, so it runs before
            // the derived constructor body and before the other aspect fields below are assigned;
            // an override must not read them.
            m_commands = this.CreateCommands();
            m_languages = languages;
            m_actions = actions;
            m_options = options;
            m_codes = codes;
            m_menus = menus;
            m_prompts = prompts;
            m_search = search;
            m_templates = templates;
            m_examples = examples;
            m_help = help;
            m_terminal = terminal;
            m_problems = problems;
            m_breakpoints = breakpoints;
            m_variables = variables;
            m_watches = watches;
            m_callstack = callstack;
            m_helpCard = helpCard;
        }

        protected virtual void OnVisibleChanged()
        {
            OnPropertyChanged(nameof(Visible));
        }

        /// <summary>
        /// The null-conditional call skips any aspect field left null; overriding this changes how
        /// every aspect in Dispose is released.
        /// </summary>
        protected virtual void DisposeAspect(IAspect aspect) {
            aspect?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // Aspects are released only on an explicit dispose, while base.Dispose runs in both
            // cases.
            if (disposing)
            {
                DisposeAspect(m_commands);
                DisposeAspect(m_languages);
                DisposeAspect(m_actions);
                DisposeAspect(m_options);
                DisposeAspect(m_codes);
                DisposeAspect(m_menus);
                DisposeAspect(m_prompts);
                DisposeAspect(m_search);
                DisposeAspect(m_templates);
                DisposeAspect(m_examples);
                DisposeAspect(m_help);
                DisposeAspect(m_terminal);
                DisposeAspect(m_problems);
                DisposeAspect(m_breakpoints);
                DisposeAspect(m_variables);
                DisposeAspect(m_watches);
                DisposeAspect(m_callstack);
                DisposeAspect(m_helpCard);
            }
            base.Dispose(disposing);
        }
    }
}
