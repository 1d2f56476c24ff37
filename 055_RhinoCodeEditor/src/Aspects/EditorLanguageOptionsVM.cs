/*
 * Per-language options view model that fills in the editor-specific pieces the
 * LanguageOptionsAspect base requests through its Create factory overrides. It supplies three-way
 * toggles for display, diagnostics and completion settings, two-way nullable integer toggles for
 * the ruler column and tab size, and a module search path aspect with an information tip. Both
 * constructors build the same six search path commands bound to this instance. SetTitle names the
 * page from the languages registry, falling back to the spec's own text.
 */
using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Aspects
{
    public class EditorLanguageOptionsVM : LanguageOptionsAspect, IEditorLanguageOptions
    {
        #region Constants

        /// <summary>
        /// These localized strings are instance field initializers, which C# runs before the base
        /// constructor, so they are already set even if the base calls the factory overrides while
        /// it is being constructed.
        /// </summary>
        protected string m_lineNumbersText = Localization.LocalizeString("Show Line Numbers", 93);
        protected string m_lineNumbersTip = Localization.LocalizeString("When checked, editor shows line numbers for scripts of this language", 94);

        protected string m_whiteSpacesText = Localization.LocalizeString("Show White Spaces", 96);
        protected string m_whiteSpacesTip = Localization.LocalizeString("When checked, editor shows white space characters like space or tabs with special markers. This makes it easy to see where tabs or spaces are in script", 98);

        protected string m_tabIndentText = Localization.LocalizeString("Use Tab Indents", 99);
        protected string m_tabIndentTip = Localization.LocalizeString("When checked, new files use tab indentation instead of spaces", 100);

        protected string m_indentGuidesText = Localization.LocalizeString("Show Indentation Guides", 104);
        protected string m_indentGuidesTip = Localization.LocalizeString("When checked, editor shows vertical guides separating indentation levels", 105);

        protected string m_minimapText = Localization.LocalizeString("Show Minimap", 107);
        protected string m_minimapTip = Localization.LocalizeString("When checked, editor shows minimap on the right side of editor. Minimap is a larger scrollbar with script preview", 108);

        protected string m_diagsText = Localization.LocalizeString("Diagnostics (Linting)", 109);
        protected string m_diagsTip = Localization.LocalizeString("When enabled, editor highlights info, warning, and errors in your script as you type. Problems panel also lists these messages", 110);

        protected string m_diagsHintsText = Localization.LocalizeString("Show Hints", 111);
        protected string m_diagsHintsTip = Localization.LocalizeString("When enabled, editor highlights hints in your script as you type. Problems panel also lists these messages", 112);

        protected string m_completionText = Localization.LocalizeString("Autocomplete", 113);
        protected string m_completionTip = Localization.LocalizeString("When enabled, editor shows auto-completion pop-up as you type", 114);

        protected string m_wordbasedText = Localization.LocalizeString("Word-based Autocomplete", 115);
        protected string m_wordbasedTip = Localization.LocalizeString("When enabled, editor lists words used in the script in auto-completion pop-up", 116);

        protected string m_nestedText = Localization.LocalizeString("Autocomplete in Function Help", 117);
        protected string m_nestedTip = Localization.LocalizeString("When enabled, editor pops open auto-completion window as you are typing arguments in a function call", 118);

        protected string m_snippetText = Localization.LocalizeString("Snippets in Autocomplete", 119);
        protected string m_snippetTip = Localization.LocalizeString("When enabled, editor includes snippets in auto-completion. Snippets help creating commonly used constructs like loops easier", 123);

        protected string m_rulerGuidesText = Localization.LocalizeString("Vertical Ruler", 89);
        protected string m_rulerGuidesTip = Localization.LocalizeString("Vertical ruler line to show at given column number. Off by default. It is normally set to 80 or 120.", 90);

        protected string m_tabSizeText = Localization.LocalizeString("Tab Size", 274);
        protected string m_tabSizeTip = Localization.LocalizeString("Tab size when using tabs as indentation. Setting to 2 means each tab is as wide as 2 spaces.", 276);

        protected string m_searchPathsTipHeader = Localization.LocalizeString("Module Search Paths", 125);
        protected string m_searchPathsTip = Localization.LocalizeString("These paths are searched for imported modules in order from top to bottom. Restart Rhino for changes to take effect.", 197);

        #endregion

        #region Properties

        public string SourceOptionsHeader { get; protected set; } = Localization.LocalizeString("Source Editor", 144);

        public string SupportOptionsHeader { get; protected set; } = Localization.LocalizeString("Language Support", 145);

        public string SearchPathsLabelText { get; protected set; } = Localization.LocalizeString("Module Search Paths", 135);

        #endregion

        #region Construction

        /// <summary>
        /// Parameterless constructor marked with DataConstructor for the serialization library; it
        /// builds the same commands as the spec constructor, so an instance created either way has
        /// its search path commands.
        /// </summary>
        [DataConstructor]
        protected EditorLanguageOptionsVM()
        {
            CreateCommands();
        }

        public EditorLanguageOptionsVM(LanguageSpec spec) : base(spec)
        {
            CreateCommands();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the name the languages registry gives for m_spec. When languages is null or
        /// returns no name, m_spec.ToString() is used instead, so a missing registry still produces
        /// a title.
        /// </summary>
        public void SetTitle(IEditorLanguages languages)
        {
            var title = languages?.GetLanguageName(m_spec);
            if (title == null)
            {
                title = m_spec.ToString();
            }

            Title = title;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// The tip built here uses the search path header and body strings above as an information
        /// message shown with the search path list.
        /// </summary>
        protected override ModuleSearchPaths CreateSearchPathsAspect()
        {
            return new ModuleSearchPaths(new TipAspect(MessageKind.Information, m_searchPathsTipHeader, m_searchPathsTip));
        }

        protected override IToggle3WayAspect CreateLineNumbersAspect()
        {
            return new EditorToggle3VM(m_lineNumbersText, m_lineNumbersTip);
        }

        protected override IToggle3WayAspect CreateWhiteSpacesAspect()
        {
            return new EditorToggle3VM(m_whiteSpacesText, m_whiteSpacesTip);
        }

        protected override IToggle3WayAspect CreateWhiteSpaceIndentAspect()
        {
            // Uses the inverted toggle, whose IsInverted returns true, because this label
            // describes tab indents while the base requests the white-space indent setting.
            return new EditorToggle3InvertedVM(m_tabIndentText, m_tabIndentTip);
        }

        protected override IToggle3WayAspect CreateIndentationGuidesAspect()
        {
            return new EditorToggle3VM(m_indentGuidesText, m_indentGuidesTip);
        }

        protected override IToggle3WayAspect CreateMiniMapAspect()
        {
            return new EditorToggle3VM(m_minimapText, m_minimapTip);
        }

        protected override IToggle3WayAspect CreateDiagnosticsAspect()
        {
            return new EditorToggle3VM(m_diagsText, m_diagsTip);
        }

        protected override IToggle3WayAspect CreateDiagnosticsHintsAspect()
        {
            return new EditorToggle3VM(m_diagsHintsText, m_diagsHintsTip);
        }

        protected override IToggle3WayAspect CreateCompletionsAspect()
        {
            return new EditorToggle3VM(m_completionText, m_completionTip);
        }

        protected override IToggle3WayAspect CreateCompletionsWordBasedAspect()
        {
            return new EditorToggle3VM(m_wordbasedText, m_wordbasedTip);
        }

        protected override IToggle3WayAspect CreateCompletionsNestedAspect()
        {
            return new EditorToggle3VM(m_nestedText, m_nestedTip);
        }

        protected override IToggle3WayAspect CreateCompletionsSnippetsAspect()
        {
            return new EditorToggle3VM(m_snippetText, m_snippetTip);
        }

        /// <summary>
        /// The ruler and tab size are two-way toggles over int?; EditorToggle2VM shows a value
        /// through ToString, so 80 appears as "80" and null as empty text.
        /// </summary>
        protected override IToggle2WayAspect<int?> CreateRulerGuidesAspect()
        {
            return new EditorToggle2VM<int?>(m_rulerGuidesText, m_rulerGuidesTip);
        }

        protected override IToggle2WayAspect<int?> CreateTabSizeAspect()
        {
            return new EditorToggle2VM<int?>(m_tabSizeText, m_tabSizeTip);
        }

        /// <summary>
        /// Formatting, hover and the errors, warnings and infos diagnostic toggles are created with
        /// empty title and tip text, so they carry no label or tip of their own.
        /// </summary>
        protected override IToggle3WayAspect CreateFormattingAspect()
        {
            return new EditorToggle3VM(string.Empty, string.Empty);
        }

        protected override IToggle3WayAspect CreateHoverAspect()
        {
            return new EditorToggle3VM(string.Empty, string.Empty);
        }

        protected override IToggle3WayAspect CreateDiagnosticsErrorsAspect()
        {
            return new EditorToggle3VM(string.Empty, string.Empty);
        }

        protected override IToggle3WayAspect CreateDiagnosticsWarningsAspect()
        {
            return new EditorToggle3VM(string.Empty, string.Empty);
        }

        protected override IToggle3WayAspect CreateDiagnosticsInfosAspect()
        {
            return new EditorToggle3VM(string.Empty, string.Empty);
        }

        /// <summary>
        /// Creates the add, remove, move up, move down, reveal and copy search path commands, each
        /// given this instance as its IEditorLanguageOptions; both constructors call it.
        /// </summary>
        protected void CreateCommands()
        {
            m_addSearchPathCmd = new OptionsAddSearchPathCommand<IEditor, IEditorLanguageOptions>(this);
            m_removeSearchPathCmd = new OptionsRemoveSearchPathCommand<IEditor, IEditorLanguageOptions>(this);
            m_moveSearchPathUpCmd = new OptionsMoveSearchPathUpCommand<IEditor, IEditorLanguageOptions>(this);
            m_moveSearchPathDownCmd = new OptionsMoveSearchPathDownCommand<IEditor, IEditorLanguageOptions>(this);
            m_revealSearchPathCmd = new OptionsRevealSearchPathCommand<IEditor, IEditorLanguageOptions>(this);
            m_copySearchPathCmd = new OptionsCopySearchPathCommand<IEditor, IEditorLanguageOptions>(this);
        }

        #endregion
    }
}
