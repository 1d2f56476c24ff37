/*
 * Flags that split state changes into editor-level bits in the low 32 bits and code-level bits in
 * bits 32 to 47. Composite masks test whole groups with a single AND.
 */
namespace RhinoCodeEditor.Editor;

[Flags]
enum StateScope : ulong
{
    None = 0x0000_0000_0000_0000,
    /// <summary>
    /// Covers both halves, bits 0 through 47; no member sets the top 16 bits.
    /// </summary>
    Any = 0x0000_FFFF_FFFF_FFFF,
    /// <summary>
    /// AnyCode OR ActiveCodeChange, that is 0x0000_FFFF_0000_0000 | 0x4, so switching the active
    /// code also counts as a code change.
    /// </summary>
    AnyCodeChange = 0x0000_FFFF_0000_0004,
    /// <summary>
    /// The low 32 bits; every editor-level member, up to RhinoCodeSettingsChanged at bit 31, falls
    /// inside it.
    /// </summary>
    AnyEditor = 0x0000_0000_FFFF_FFFF,
    CurrentStateChange = 0x0000_0000_0000_0001,
    ActiveCodeChange = 0x0000_0000_0000_0004,
    WorkspaceChanged = 0x0000_0000_0000_0010,
    ActiveProjectChange = 0x0000_0000_0000_0040,
    BrowserSelectionChanged = 0x0000_0000_0000_0100,
    ExplorerDirectoryChanged = 0x0000_0000_0000_0200,
    TemplatesDirectoryChanged = 0x0000_0000_0000_0400,
    SearchCriteriaChanged = 0x0000_0000_0000_1000,
    ExplorerSearchCriteriaChanged = 0x0000_0000_0000_2000,
    HelpSearchCriteriaChanged = 0x0000_0000_0000_4000,
    DebuggerViewChanged = 0x0000_0000_0004_0000,
    PreviewChanged = 0x0000_0000_0008_0000,
    LanguageSpecChanged = 0x0000_0000_0010_0000,
    LanguagesReadyChanged = 0x0000_0000_0020_0000,
    PauseOnExceptionPolicyChanged = 0x0000_0000_0040_0000,
    RhinoCodeSettingsChanged = 0x0000_0000_8000_0000,
    /// <summary>
    /// Bits 32 to 47; each Code member below is a single bit in this range, for example
    /// CodeTextChange = 0x4 &lt;&lt; 32 = 1 &lt;&lt; 34.
    /// </summary>
    AnyCode = 0x0000_FFFF_0000_0000,
    CodeReadonlyChange = 0x0000_0001_0000_0000,
    CodeLockChange = 0x0000_0002_0000_0000,
    CodeTextChange = 0x0000_0004_0000_0000,
    CodeStorageChange = 0x0000_0040_0000_0000,
    CodeEnvironChange = 0x0000_0100_0000_0000,
    CodeDebuggerChange = 0x0000_0200_0000_0000,
    CodeDebuggerBreakpointsChange = 0x0000_0400_0000_0000,
    CodeDebuggerExpressionsChange = 0x0000_0800_0000_0000,
    CodeDebuggerLockedContextsChange = 0x0000_1000_0000_0000,
    CodeDependentsChange = 0x0000_2000_0000_0000
}
