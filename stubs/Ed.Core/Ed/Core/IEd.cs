// Stand-in for the Ed (Monaco) editor control's interface (Ed.Core): what a code editor calls on the
// control. Every call is asynchronous, as on the real control, whose page answers later.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ed.Core.Models;

namespace Ed.Core
{
  public interface IEd : IDisposable
  {
    bool IsDisposed { get; }

    /// <summary>Raised once, when the editor's page has loaded; calls made before it are kept.</summary>
    event EventHandler EditorInitialized;
    /// <summary>Raised on every change of the text (set or edited), unless suspended.</summary>
    event EventHandler<ContentChangedArgs> ContentChanged;
    /// <summary>Raised once for every breakpoint call (set, disable, clear, toggle).</summary>
    event EventHandler<BreakpointsChangedArgs> BreakpointsChanged;
    event EventHandler<ContextMenuArgs> ContextMenuRequested;
    event EventHandler ErrorMessageClicked;
    event EventHandler ErrorMessageCleared;

    void SetFocus();
    void ShowDevTools();

    // Text, positions (1-based line and column) and selection.
    Task SetTextAsync(string text);
    Task<string> GetTextAsync();
    Task SuspendContentChanged();
    Task ResumeContentChanged();
    Task<(int line, int column)> GetCurrentPositionAsync();
    Task SetAndRevealCursorPositionAsync(int line, int column);
    Task<string> GetSelectedTextAsync();
    Task ReplaceSelectedTextAsync(string text);
    Task SelectAllTextAsync();
    Task TransformSelectedToUpperCase();
    Task TransformSelectedToLowerCase();
    Task TransformSelectedToTitleCase();
    Task TransformSelectedToSnakeCase();
    Task TransformSelectedToCamelCase();
    Task TransformSelectedToKebabCase();
    Task NormalizeIndentationAsync();
    Task SetReadOnlySectionsAsync(IEnumerable<(bool ReadOnly, string[] Lines)> sections);
    Task<IEnumerable<(bool ReadOnly, string[] Lines)>> GetReadOnlySectionsAsync();

    // Find matches.
    Task ShowMatchesAsync(string searchTerm, bool isRegex, bool isCaseSensitive);
    Task ClearFindMatchesAsync();

    // Gutter markers and diagnostics.
    Task SetBreakpointAsync(int line);
    Task SetDisabledBreakpointAsync(int line);
    Task ClearBreakpointAsync(int line);
    Task ToggleBreakpointAsync();
    Task<IEnumerable<(int lineNumber, bool enabled)>> GetBreakpointsAsync();
    Task SetBreakAsync(int line, bool active);
    Task ClearBreakAsync();
    Task SetErrorAsync(int line, string message, bool active);
    Task ClearErrorAsync();
    Task SetDiagnosticsAsync<TSeverity>(IEnumerable<(string message, TSeverity severity, int startLine, int startColumn, int endLine, int endColumn)> diagnostics) where TSeverity : struct, Enum;

    // Folding.
    Task FoldLevel1Async();
    Task UnfoldAllAsync();
    Task FoldAllMarkerRegionsAsync();
    Task UnfoldAllMarkerRegionsAsync();

    // Options.
    Task SetReadOnlyAsync(bool readOnly);
    Task SetLanguageAsync(string language);
    Task SetThemeAsync(bool dark);
    Task SetThemeBackgroundAsync(string color);
    Task ClearThemeBackgroundAsync();
    Task SetFontFamilyAsync(string family);
    Task SetFontSizeAsync(int size);
    Task SetFontWeigthAsync(string weight);
    Task FontZoomInAsync();
    Task FontZoomOutAsync();
    Task FontZoomResetAsync();
    Task SetLineNumbersAsync(bool on);
    Task SetWhitespacesAsync(bool on);
    Task SetInsertSpacesAsync(bool on);
    Task SetTabSizeAsync(int size);
    Task SetRulersAsync(int[] rulers);
    Task SetGuidesAsync(bool on);
    Task SetMinimapAsync(bool on);
    Task SetVerticalScrollbarAsync(bool on);
    Task SetHorizontalScrollbarAsync(bool on);
    Task SetVerticalScrollbarSizeAsync(int size);
    Task SetHorizontalScrollbarSizeAsync(int size);
    Task SetWordBasedAutoCompleteAsync(bool on);
    Task SetNestedAutoCompleteAsync(bool on);

    // Language support providers, asked by the page while the user types.
    Task RegisterCompletionsProviderAsync(CompletionsProvider provider, params char[] triggers);
    Task RegisterExplicitCompletionsProviderAsync(Func<int, bool, Task<CompletionItem[]>> provider, params char[] triggers);
    Task RegisterCompletionResolverAsync(Func<int, CompletionItem, Task<CompletionItem>> resolver);
    Task RegisterSignatureProviderAsync(SignatureProvider provider);
    Task RegisterHoverInfoProviderAsync(HoverInfoProvider provider);
    Task RemoveCompletionsProviderAsync();
    Task RemoveSignatureProviderAsync();
    Task RemoveHoverInfoProviderAsync();
    Task RegisterCompletionsLegacyProviderAsync(CompletionsLegacyProvider provider, params char[] triggers);
    Task RegisterSignatureLegacyProviderAsync(SignatureLegacyProvider provider);
  }
}
