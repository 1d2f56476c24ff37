/*
 * Editor options kept per workspace, whose changes are observed by OptionsScope. They cover layout
 * switches for the browser, console, dashboard and compact modes, and flags for execution and
 * output capture. They also hold a recent-file limit and browser filters. Getters build
 * EditorOptions, optionally for one LanguageSpec, along with EditorTheme and EmbeddedOptions.
 */
using RhinoCodeEditor.Models;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Editor;

internal interface IOptions : IWorkspaceProperty<OptionsScope, IOptionsChange>
{
    bool ShowBrowser { get; set; }
    bool ShowConsole { get; set; }
    bool ShowDashboard { get; set; }
    bool CompactDashboard { get; set; }
    bool CompactTabs { get; set; }
    bool CompactBrowser { get; set; }
    bool CompactConsole { get; set; }
    bool AutoOpenExternEditors { get; set; }
    bool MinimizeOnExecute { get; set; }
    bool RecordUndoOnExecute { get; set; }
    bool CaptureOutputLineByLine { get; set; }
    int MaxRecentFiles { get; set; }
    IEnumerable<BrowserFilter> BrowserFilters { get; set; }

    EditorOptions GetEditorOptions();
    EditorOptions GetEditorOptions(LanguageSpec langSpec);
    EditorTheme GetEditorTheme();
    EmbeddedOptions GetEmbeddedOptions();
    /// <summary>
    /// Each Toggle method receives the desired state as its argument instead of taking no value.
    /// </summary>
    void ToggleLineNumbers(bool state);
    void ToggleWhiteSpaces(bool state);
    void ToggleMiniMap(bool state);
    void ToggleDiagnostics(bool state);
    void ToggleFormatting(bool state);
    void ToggleHover(bool state);
    void ToggleCompletion(bool state);
    void ToggleWordBasedComplete(bool state);
    void ToggleNestedComplete(bool state);
    void ToggleSnippetsComplete(bool state);
}
