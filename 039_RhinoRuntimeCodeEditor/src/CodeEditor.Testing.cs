/*
 * Builds an editor out of sixteen pluggable aspects, each typed by a generic parameter, and
 * exposes each aspect twice: once through IEditor (or IMainEditor) as its interface type, and once
 * publicly as its concrete type. The constructor fills every aspect by calling an abstract factory
 * method, so a concrete editor chooses each aspect only by overriding those factories. MainEditor
 * adds projects, explorer and testing aspects once the shared ones exist, while MiniEditor adds
 * nothing beyond the base. Disposal walks the same aspects and then defers to the Aspect base.
 */
using System;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor
{
    /// <summary>
    /// Partial base class for all code editors
    /// </summary>
    public abstract class CodeEditor<TCommands, TActions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard>
        : Aspect, IEditor
        where TCommands : ICommandsAspect
        where TActions : IActionsAspect
        where TCodes : ICodesAspectEx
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
        where TWatches : IVariablesWatchAspect
        where TCallStack : ICallStackAspect
        where THelpCard : IHelpCardAspect
    {
        /// <summary>
        /// Launch settings passed to the constructor. Host reads EditorHost from this object on
        /// every access, so a later change to the options' EditorHost shows through Host.
        /// </summary>
        protected readonly LaunchOptions m_options;
        /// <summary>
        /// Each aspect field is assigned once, in the constructor, and is held until Dispose. The
        /// typed and interface properties below both return these same references.
        /// </summary>
        protected readonly TCodes m_codes;
        protected readonly TCommands m_commands;
        protected readonly TActions m_actions;
        protected readonly TMenuBar m_menus;
        protected readonly TPrompts m_prompts;
        protected readonly TSearch m_search;
        protected readonly TTemplates m_templates;
        protected readonly TExamples m_examples;
        protected readonly THelp m_help;
        protected readonly TTerminal m_terminal;
        protected readonly TProblems m_problems;
        protected readonly TBreakpoints m_breakpoints;
        protected readonly TVariables m_variables;
        protected readonly TWatches m_watches;
        protected readonly TCallStack m_callstack;
        protected readonly THelpCard m_helpCard;

        /// <summary>
        /// Gets the current editor host/origin
        /// </summary>
        public Host Host => m_options.EditorHost;

        #region CTORs

        /// <summary>
        /// Runs every factory in a fixed order, from CreateCodes to CreateHelpCard. These factories
        /// are called from this base constructor, so an override runs before the derived class's
        /// constructor body has run and can't rely on state set there.
        /// </summary>
        public CodeEditor(LaunchOptions options)
        {
            // Options are stored first so that factory overrides can already read them through
            // m_options.
            m_options = options;
            // A factory that reads another aspect field sees only the aspects created on the lines
            // above it. The rest still hold their default value, which is null for reference
            // types.
            m_codes = CreateCodes();
            m_commands = CreateCommands();
            m_actions = CreateActions();
            m_menus = CreateMenuBar();
            m_prompts = CreatePrompts();
            m_search = CreateSearch();
            m_templates = CreateTemplates();
            m_examples = CreateExamples();
            m_help = CreateHelp();
            m_terminal = CreateTerminal();
            m_problems = CreateProblems();
            m_breakpoints = CreateBreakpoints();
            m_variables = CreateVariables();
            m_watches = CreateWatchs();
            m_callstack = CreateCallStack();
            m_helpCard = CreateHelpCard();
        }

        #endregion

        #region IEditor Members

        /// <summary>
        /// Explicit interface implementation. Code holding the editor as IEditor gets the aspect as
        /// its interface type, while code holding the concrete editor gets the typed property
        /// below. Both return the same field.
        /// </summary>
        ICodesAspectEx IEditor.Codes => m_codes;
        /// <summary>
        /// Gets the editors codes/tab aspect
        /// </summary>
        public TCodes Codes => m_codes;

        ICommandsAspect IEditor.Commands => m_commands;
        /// <summary>
        /// Gets the editors commands aspect
        /// </summary>
        public TCommands Commands => m_commands;

        IActionsAspect IEditor.Actions => m_actions;
        /// <summary>
        /// Gets the editors actions aspect
        /// </summary>
        public TActions Actions => m_actions;

        IMenuBarAspect IEditor.MenuBar => m_menus;
        /// <summary>
        /// Gets the editors menu bar aspect
        /// </summary>
        public TMenuBar MenuBar => m_menus;

        IPromptsAspect IEditor.Prompts => m_prompts;
        /// <summary>
        /// Gets the editors prompts aspect
        /// </summary>
        public TPrompts Prompts => m_prompts;

        ISearchAspect IEditor.Search => m_search;
        /// <summary>
        /// Gets the editors search aspect
        /// </summary>
        public TSearch Search => m_search;

        ITemplatesAspect IEditor.Templates => m_templates;
        /// <summary>
        /// Gets the editors templates aspect
        /// </summary>
        public TTemplates Templates => m_templates;

        IExamplesAspect IEditor.Examples => m_examples;
        /// <summary>
        /// Gets the editors examples aspect
        /// </summary>
        public TExamples Examples => m_examples;

        IHelpAspect IEditor.Help => m_help;
        /// <summary>
        /// Gets the editors help aspect
        /// </summary>
        public THelp Help => m_help;

        ITerminalAspect IEditor.Terminal => m_terminal;
        /// <summary>
        /// Gets the editors terminal aspect
        /// </summary>
        public TTerminal Terminal => m_terminal;

        IProblemsAspect IEditor.Problems => m_problems;
        /// <summary>
        /// Gets the editors problems aspect
        /// </summary>
        public TProblems Problems => m_problems;

        IBreakpointsAspect IEditor.Breakpoints => m_breakpoints;
        /// <summary>
        /// Gets the editors breakpoints aspect
        /// </summary>
        public TBreakpoints Breakpoints => m_breakpoints;

        IVariablesAspect IEditor.Variables => m_variables;
        /// <summary>
        /// Gets the editors variables aspect
        /// </summary>
        public TVariables Variables => m_variables;

        IVariablesWatchAspect IEditor.VariablesWatch => m_watches;
        /// <summary>
        /// Gets the editors watches aspect
        /// </summary>
        public TWatches VariablesWatch => m_watches;

        ICallStackAspect IEditor.CallStack => m_callstack;
        /// <summary>
        /// Gets the editors call stack aspect
        /// </summary>
        public TCallStack CallStack => m_callstack;

        IHelpCardAspect IEditor.HelpCard => m_helpCard;
        /// <summary>
        /// Gets the editors help card aspect
        /// </summary>
        public THelpCard HelpCard => m_helpCard;

        #endregion

        #region Virtuals

        /// <summary>
        /// Factory hooks, each called once by the constructor. The editor stores and later disposes
        /// whatever they return, so it owns the returned aspect. A factory must not return null,
        /// since Dispose calls Dispose on each stored value without a check.
        /// </summary>
        protected abstract TCodes CreateCodes();
        protected abstract TCommands CreateCommands();
        protected abstract TActions CreateActions();
        protected abstract TMenuBar CreateMenuBar();
        protected abstract TPrompts CreatePrompts();
        protected abstract TSearch CreateSearch();
        protected abstract TTemplates CreateTemplates();
        protected abstract TExamples CreateExamples();
        protected abstract THelp CreateHelp();
        protected abstract TTerminal CreateTerminal();
        protected abstract TProblems CreateProblems();
        protected abstract TBreakpoints CreateBreakpoints();
        protected abstract TVariables CreateVariables();
        protected abstract TWatches CreateWatchs();
        protected abstract TCallStack CreateCallStack();
        protected abstract THelpCard CreateHelpCard();

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose of the object for destruction
        /// </summary>
        /// <param name="disposing">
        /// Value that is true when called from Dispose, and false when called from the finalizer
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Owned aspects are disposed only on the explicit Dispose path. When called from the
            // finalizer, only the base disposal runs.
            if (disposing)
            {
                // Aspects are disposed in the same order in which the constructor created them.
                m_codes.Dispose();
                m_commands.Dispose();
                m_actions.Dispose();
                m_menus.Dispose();
                m_prompts.Dispose();
                m_search.Dispose();
                m_templates.Dispose();
                m_examples.Dispose();
                m_help.Dispose();
                m_terminal.Dispose();
                m_problems.Dispose();
                m_breakpoints.Dispose();
                m_variables.Dispose();
                m_watches.Dispose();
                m_callstack.Dispose();
                m_helpCard.Dispose();
            }

            // Base Aspect disposal runs last, after every owned aspect has been released.
            base.Dispose(disposing);
        }

        #endregion
    }

    /// <summary>
    /// Partial base class for MINI code editors
    /// </summary>
    public abstract class MiniEditor<TCommands, TActions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard>
        : CodeEditor<TCommands, TActions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard>, IMiniEditor
        where TCommands : ICommandsAspect
        where TActions : IActionsAspect
        where TCodes : ICodesAspectEx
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
        where TWatches : IVariablesWatchAspect
        where TCallStack : ICallStackAspect
        where THelpCard : IHelpCardAspect
    {
        #region CTORs

        /// <summary>
        /// Passes the options straight to CodeEditor, so a mini editor has exactly the sixteen
        /// shared aspects and no more.
        /// </summary>
        public MiniEditor(LaunchOptions options)
            : base(options)
        { }

        #endregion
    }


    /// <summary>
    /// Partial base class for MAIN code editors
    /// </summary>
    public abstract class MainEditor<TCommands, TActions, TCodes, TMenuBar, TPrompts, TProjects, TExplorer, TSearch, TTemplates, TExamples, TTesting, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard>
        : CodeEditor<TCommands, TActions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard>, IMainEditor
        where TCommands : ICommandsAspect
        where TActions : IActionsAspect
        where TCodes : ICodesAspectEx
        where TMenuBar : IMenuBarAspect
        where TPrompts : IPromptsAspect
        where TProjects : IProjectsAspect
        where TExplorer : IExplorerAspect
        where TSearch : ISearchAspect
        where TTemplates : ITemplatesAspect
        where TExamples : IExamplesAspect
        where TTesting : ITestingAspect
        where THelp : IHelpAspect
        where TTerminal : ITerminalAspect
        where TProblems : IProblemsAspect
        where TBreakpoints : IBreakpointsAspect
        where TVariables : IVariablesAspect
        where TWatches : IVariablesWatchAspect
        where TCallStack : ICallStackAspect
        where THelpCard : IHelpCardAspect
    {
        /// <summary>
        /// Only main editors own these three extra aspects. They are assigned in the MainEditor
        /// constructor and disposed in its Dispose override.
        /// </summary>
        protected readonly TProjects m_projects;
        protected readonly TExplorer m_explorer;
        protected readonly TTesting m_testing;

        #region CTORs
        /// <summary>
        /// base(options) runs first and creates all sixteen shared aspects, so CreateProjects,
        /// CreateExplorer and CreateTesting can already read m_codes and the other shared fields.
        /// </summary>
        public MainEditor(LaunchOptions options) : base(options)
        {
            // Extras are created in the order projects, explorer, testing, and each factory sees
            // only the extras created above it.
            m_projects = CreateProjects();
            m_explorer = CreateExplorer();
            m_testing = CreateTesting();
        }

        #endregion

        #region IMainEditor Members

        /// <summary>
        /// Uses the same dual exposure as the shared aspects: IMainEditor callers get the interface
        /// type, and concrete callers get the typed property.
        /// </summary>
        IProjectsAspect IMainEditor.Projects => m_projects;
        /// <summary>
        /// Gets the editors projects aspect
        /// </summary>
        public TProjects Projects => m_projects;

        IExplorerAspect IMainEditor.Explorer => m_explorer;
        /// <summary>
        /// Gets the editors explorer aspect
        /// </summary>
        public TExplorer Explorer => m_explorer;

        ITestingAspect IMainEditor.Testing => m_testing;
        /// <summary>
        /// Gets the editors testing aspect
        /// </summary>
        public TTesting Testing => m_testing;


        #endregion

        #region Virtuals

        /// <summary>
        /// Factories for the main-only aspects. MainEditor owns and disposes the returned objects,
        /// and for the same reason as the shared factories they must not return null.
        /// </summary>
        protected abstract TProjects CreateProjects();
        protected abstract TExplorer CreateExplorer();
        protected abstract TTesting CreateTesting();


        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose of the object for destruction
        /// </summary>
        /// <param name="disposing">
        /// Value that is true when called from Dispose, and false when called from the finalizer
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The main-only aspects are released before base.Dispose runs, so they go ahead of
                // the sixteen shared aspects.
                m_projects.Dispose();
                m_explorer.Dispose();
                m_testing.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }

}
