using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Represents a grouping of code editing options.
    /// </summary>
    public interface IEditorOptionsAspect : IOptionsGroupAspect, IAspectWithPrefs
    {
        /// <summary>
        /// Each toggle below is three-way, so a setting can be on, off, or left to its inherited
        /// value, unlike the two-way value toggles further down.
        /// </summary>
        IToggle3WayAspect LineNumbersAspect { get; }

        /// <summary>
        /// Toggle for showing white space characters.
        /// </summary>
        IToggle3WayAspect WhiteSpacesAspect { get; }

        /// <summary>
        /// Toggle for showing white space used as indentation.
        /// </summary>
        IToggle3WayAspect WhiteSpaceIndentAspect { get; }

        /// <summary>
        /// Toggle for drawing indentation guides.
        /// </summary>
        IToggle3WayAspect IndentationGuidesAspect { get; }

        /// <summary>
        /// Gets the mini-map aspect.
        /// </summary>
        IToggle3WayAspect MiniMapAspect { get; }

        /// <summary>
        /// Gets the diagnostics aspect.
        /// </summary>
        IToggle3WayAspect DiagnosticsAspect { get; }

        /// <summary>
        /// Gets the errors aspect.
        /// </summary>
        IToggle3WayAspect DiagnosticsErrorsAspect { get; }

        /// <summary>
        /// Gets the warnings aspect.
        /// </summary>
        IToggle3WayAspect DiagnosticsWarningsAspect { get; }

        /// <summary>
        /// Gets the information aspect.
        /// </summary>
        IToggle3WayAspect DiagnosticsInfosAspect { get; }

        /// <summary>
        /// Gets the hints aspect.
        /// </summary>
        IToggle3WayAspect DiagnosticsHintsAspect { get; }

        /// <summary>
        /// Gets the formatting aspect.
        /// </summary>
        IToggle3WayAspect FormattingAspect { get; }

        /// <summary>
        /// Gets the hovers aspect.
        /// </summary>
        IToggle3WayAspect HoverAspect { get; }

        /// <summary>
        /// Gets the completions aspect.
        /// </summary>
        IToggle3WayAspect CompletionsAspect { get; }

        /// <summary>
        /// Gets the word-based completions aspect.
        /// </summary>
        IToggle3WayAspect CompletionsWordBasedAspect { get; }

        /// <summary>
        /// Gets the nested word-based completions aspect.
        /// </summary>
        IToggle3WayAspect CompletionsNestedAspect { get; }

        /// <summary>
        /// Gets the snippets aspect.
        /// </summary>
        IToggle3WayAspect CompletionsSnippetsAspect { get; }

        /// <summary>
        /// Gets the rulers aspect.
        /// </summary>
        IToggle2WayAspect<int?> RulerGuidesAspect { get; }

        /// <summary>
        /// Gets the tab size aspect.
        /// </summary>
        IToggle2WayAspect<int?> TabSizeAspect { get; }

        /// <summary>
        /// Gets the <see cref="EditorOptions"/> for the current group of settings.
        /// </summary>
        /// <returns>The editor options.</returns>
        EditorOptions GetEditorOptions();

        /// <summary>
        /// Gets the <see cref="EditorTheme"/> for the current group of settings.
        /// </summary>
        /// <returns>The editor options.</returns>
        EditorTheme GetEditorTheme();
    }
}
