// Stand-in for the Ed (Monaco) text-editor control for Eto (Ed.Eto): a web view whose page is replaced
// by an in-memory model (EdPage). Calls made on it change the text, the caret and selection, markers
// and folds at once; options and providers are kept as data; nothing is drawn. Its page "loads" on
// the UI thread right after the control is made, which raises EditorInitialized, and text and
// breakpoint changes raise ContentChanged and BreakpointsChanged on the caller's thread, as the page's
// messages would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ed.Core;
using Ed.Core.Models;
using Eto;
using Eto.Forms;

namespace Ed.Eto
{
  /// <summary>
  /// Keeps the editor's text, caret, selection, breakpoints, matches and folds in an EdPage under a
  /// lock on that page, and settings and providers in a dictionary or fields under a lock on the
  /// dictionary, so each Async call has finished its work by the time it returns a completed task.
  /// Text edits raise ContentChanged through OnContentChanged, which SuspendContentChanged
  /// silences; every breakpoint call raises BreakpointsChanged, even when the breakpoints end up as
  /// they were.
  /// </summary>
  [Handler(typeof(IHandler))]
  public class Ed : WebView, IEd
  {
    public new interface IHandler : WebView.IHandler
    {
      void ShowDevTools();
    }

    new IHandler Handler => (IHandler)base.Handler;

    readonly EdPage m_page = new EdPage();
    readonly Dictionary<string, object> m_settings = new Dictionary<string, object>();
    /// <summary>
    /// Diagnostics are only stored, with their severity as its enum name; nothing marks the text in
    /// this stub, unlike Monaco's markers, which underline the given ranges.
    /// </summary>
    readonly List<(string message, string severity, int startLine, int startColumn, int endLine, int endColumn)> m_diagnostics = new List<(string, string, int, int, int, int)>();
    bool m_suspended;
    int m_zoom;
    (int line, bool active)? m_break;
    (int line, string message, bool active)? m_error;
    /// <summary>
    /// Registered providers are only kept: this stub never calls them, while the Monaco page asks
    /// them for completions, signatures and hovers as the user types.
    /// </summary>
    CompletionsProvider m_completions;
    Func<int, bool, Task<CompletionItem[]>> m_explicitCompletions;
    Func<int, CompletionItem, Task<CompletionItem>> m_resolver;
    SignatureProvider m_signature;
    HoverInfoProvider m_hover;
    CompletionsLegacyProvider m_legacyCompletions;
    SignatureLegacyProvider m_legacySignature;
    char[] m_triggers = new char[0];

    public event EventHandler EditorInitialized;
    public event EventHandler<ContentChangedArgs> ContentChanged;
    public event EventHandler<BreakpointsChangedArgs> BreakpointsChanged;
    /// <summary>
    /// Nothing in this stub raises these three events, since no page posts the context-menu request
    /// or the error-message clicks that would.
    /// </summary>
    public event EventHandler<ContextMenuArgs> ContextMenuRequested;
    public event EventHandler ErrorMessageClicked;
    public event EventHandler ErrorMessageCleared;

    public Ed(EdOptions options)
    {
      options = options ?? new EdOptions(string.Empty, string.Empty);
      m_page.SetText(options.Code);
      m_page.ReadOnly = options.ReadOnly;
      m_page.InsertSpaces = options.InsertSpaces;
      m_page.TabSize = options.TabSize;
      m_settings["language"] = options.Language;
      m_settings["dark"] = options.Dark;
      m_settings["breakpoints"] = options.BreakpointSupport;
      m_settings["indentSize"] = options.IndentSize ?? options.TabSize;
      m_settings["fontFamily"] = options.FontFamily;
      m_settings["fontSize"] = options.FontSize;
      m_settings["fontWeight"] = options.FontWeight;
      // The page loads after the caller has subscribed: on the UI thread's next turn, where there is one.
      var application = Application.Instance;
      Task.Run(() =>
      {
        if (application != null)
          application.AsyncInvoke(PageLoaded);
        else
          PageLoaded();
      });
    }

    void PageLoaded() => EditorInitialized?.Invoke(this, EventArgs.Empty);

    public void SetFocus() => Focus();

    public void ShowDevTools() => Handler.ShowDevTools();

    #region Text

    public Task SetTextAsync(string text)
    {
      lock (m_page)
        m_page.SetText(text);
      OnContentChanged();
      return Task.CompletedTask;
    }

    public Task<string> GetTextAsync()
    {
      lock (m_page)
        return Task.FromResult(m_page.Text);
    }

    public Task SuspendContentChanged()
    {
      m_suspended = true;
      return Task.CompletedTask;
    }

    public Task ResumeContentChanged()
    {
      m_suspended = false;
      return Task.CompletedTask;
    }

    public Task<(int line, int column)> GetCurrentPositionAsync()
    {
      lock (m_page)
        return Task.FromResult(m_page.Caret);
    }

    public Task SetAndRevealCursorPositionAsync(int line, int column)
    {
      lock (m_page)
        m_page.MoveCaret(line, column);
      return Task.CompletedTask;
    }

    public Task<string> GetSelectedTextAsync()
    {
      lock (m_page)
        return Task.FromResult(m_page.Selected);
    }

    public Task ReplaceSelectedTextAsync(string text) => Edit(page => page.ReplaceSelected(text, false));

    public Task SelectAllTextAsync()
    {
      lock (m_page)
        m_page.SelectAll();
      return Task.CompletedTask;
    }

    public Task TransformSelectedToUpperCase() => Transform(s => s.ToUpper(CultureInfo.CurrentCulture));

    public Task TransformSelectedToLowerCase() => Transform(s => s.ToLower(CultureInfo.CurrentCulture));

    public Task TransformSelectedToTitleCase() =>
      Transform(s => Regex.Replace(s.ToLower(CultureInfo.CurrentCulture), @"(?<![\p{L}\p{N}'])\p{L}", m => m.Value.ToUpper(CultureInfo.CurrentCulture)));

    public Task TransformSelectedToSnakeCase() => Transform(s => SplitWords(s, "_"));

    public Task TransformSelectedToKebabCase() => Transform(s => SplitWords(s.Replace('_', '-'), "-"));

    public Task TransformSelectedToCamelCase() =>
      Transform(s =>
      {
        var camel = Regex.Replace(s, @"[_\- \t]+(\p{L}|\p{N})", m => m.Groups[1].Value.ToUpper(CultureInfo.CurrentCulture));
        return camel.Length == 0 ? camel : camel.Substring(0, 1).ToLower(CultureInfo.CurrentCulture) + camel.Substring(1);
      });

    /// <summary>"fooBar" and "HTMLParser" become "foo_bar" and "html_parser" (with "_" as separator).</summary>
    static string SplitWords(string text, string separator)
    {
      text = Regex.Replace(text, @"(\p{Ll}|\p{N})(\p{Lu})", "$1" + separator + "$2");
      text = Regex.Replace(text, @"(\p{Lu})(\p{Lu}\p{Ll})", "$1" + separator + "$2");
      return text.ToLower(CultureInfo.CurrentCulture);
    }

    Task Transform(Func<string, string> transform) => Edit(page => page.Selected.Length > 0 && page.ReplaceSelected(transform(page.Selected), true));

    public Task NormalizeIndentationAsync() => Edit(page => page.NormalizeIndentation());

    public Task SetReadOnlySectionsAsync(IEnumerable<(bool ReadOnly, string[] Lines)> sections)
    {
      lock (m_page)
        m_page.SetSections(sections);
      OnContentChanged();
      return Task.CompletedTask;
    }

    public Task<IEnumerable<(bool ReadOnly, string[] Lines)>> GetReadOnlySectionsAsync()
    {
      lock (m_page)
        return Task.FromResult(m_page.GetSections());
    }

    Task Edit(Func<EdPage, bool> edit)
    {
      bool changed;
      lock (m_page)
        changed = edit(m_page);
      if (changed)
        OnContentChanged();
      return Task.CompletedTask;
    }

    void OnContentChanged()
    {
      if (!m_suspended)
        ContentChanged?.Invoke(this, new ContentChangedArgs());
    }

    #endregion

    #region Find

    public Task ShowMatchesAsync(string searchTerm, bool isRegex, bool isCaseSensitive)
    {
      lock (m_page)
        m_page.Find(searchTerm, isRegex, isCaseSensitive);
      return Task.CompletedTask;
    }

    public Task ClearFindMatchesAsync()
    {
      lock (m_page)
        m_page.Matches.Clear();
      return Task.CompletedTask;
    }

    #endregion

    #region Markers

    public Task SetBreakpointAsync(int line) => ChangeBreakpoints(page => page.Breakpoints[line] = true);

    public Task SetDisabledBreakpointAsync(int line) => ChangeBreakpoints(page => page.Breakpoints[line] = false);

    public Task ClearBreakpointAsync(int line) => ChangeBreakpoints(page => page.Breakpoints.Remove(line));

    public Task ToggleBreakpointAsync() =>
      ChangeBreakpoints(page =>
      {
        var line = page.Caret.line;
        if (!page.Breakpoints.Remove(line))
          page.Breakpoints[line] = true;
      });

    public Task<IEnumerable<(int lineNumber, bool enabled)>> GetBreakpointsAsync()
    {
      lock (m_page)
        return Task.FromResult<IEnumerable<(int, bool)>>(m_page.Breakpoints.Select(b => (b.Key, b.Value)).ToList());
    }

    Task ChangeBreakpoints(Action<EdPage> change)
    {
      lock (m_page)
        change(m_page);
      BreakpointsChanged?.Invoke(this, new BreakpointsChangedArgs());
      return Task.CompletedTask;
    }

    /// <summary>
    /// Break and error markers are only remembered; no line is highlighted and no message is shown
    /// in this stub.
    /// </summary>
    public Task SetBreakAsync(int line, bool active)
    {
      m_break = (line, active);
      return Task.CompletedTask;
    }

    public Task ClearBreakAsync()
    {
      m_break = null;
      return Task.CompletedTask;
    }

    public Task SetErrorAsync(int line, string message, bool active)
    {
      m_error = (line, message, active);
      return Task.CompletedTask;
    }

    public Task ClearErrorAsync()
    {
      m_error = null;
      return Task.CompletedTask;
    }

    public Task SetDiagnosticsAsync<TSeverity>(IEnumerable<(string message, TSeverity severity, int startLine, int startColumn, int endLine, int endColumn)> diagnostics) where TSeverity : struct, Enum
    {
      lock (m_diagnostics)
      {
        m_diagnostics.Clear();
        foreach (var (message, severity, startLine, startColumn, endLine, endColumn) in diagnostics ?? Enumerable.Empty<(string, TSeverity, int, int, int, int)>())
          m_diagnostics.Add((message, severity.ToString(), startLine, startColumn, endLine, endColumn));
      }
      return Task.CompletedTask;
    }

    #endregion

    #region Folding

    public Task FoldLevel1Async() => Fold(page => page.FoldLevel1());

    public Task UnfoldAllAsync() => Fold(page => page.Folds.Clear());

    public Task FoldAllMarkerRegionsAsync() => Fold(page => page.FoldRegions());

    public Task UnfoldAllMarkerRegionsAsync() => Fold(page => page.Folds.RemoveAll(f => f.region));

    Task Fold(Action<EdPage> fold)
    {
      lock (m_page)
        fold(m_page);
      return Task.CompletedTask;
    }

    #endregion

    #region Options

    public Task SetReadOnlyAsync(bool readOnly)
    {
      lock (m_page)
        m_page.ReadOnly = readOnly;
      return Task.CompletedTask;
    }

    public Task SetInsertSpacesAsync(bool on)
    {
      lock (m_page)
        m_page.InsertSpaces = on;
      return Task.CompletedTask;
    }

    public Task SetTabSizeAsync(int size)
    {
      lock (m_page)
        m_page.TabSize = Math.Max(1, size);
      return Task.CompletedTask;
    }

    public Task FontZoomInAsync() => Zoom(m_zoom + 1);

    public Task FontZoomOutAsync() => Zoom(m_zoom - 1);

    public Task FontZoomResetAsync() => Zoom(0);

    /// <summary>
    /// Zoom only counts steps here; no font size changes, unlike Monaco's font zoom.
    /// </summary>
    Task Zoom(int zoom)
    {
      m_zoom = zoom;
      return Task.CompletedTask;
    }

    public Task SetLanguageAsync(string language) => Setting("language", language);
    public Task SetThemeAsync(bool dark) => Setting("dark", dark);
    public Task SetThemeBackgroundAsync(string color) => Setting("background", color);
    public Task ClearThemeBackgroundAsync() => Setting("background", null);
    public Task SetFontFamilyAsync(string family) => Setting("fontFamily", family);
    public Task SetFontSizeAsync(int size) => Setting("fontSize", size);
    public Task SetFontWeigthAsync(string weight) => Setting("fontWeight", weight);
    public Task SetLineNumbersAsync(bool on) => Setting("lineNumbers", on);
    public Task SetWhitespacesAsync(bool on) => Setting("whitespaces", on);
    public Task SetRulersAsync(int[] rulers) => Setting("rulers", rulers);
    public Task SetGuidesAsync(bool on) => Setting("guides", on);
    public Task SetMinimapAsync(bool on) => Setting("minimap", on);
    public Task SetVerticalScrollbarAsync(bool on) => Setting("verticalScrollbar", on);
    public Task SetHorizontalScrollbarAsync(bool on) => Setting("horizontalScrollbar", on);
    public Task SetVerticalScrollbarSizeAsync(int size) => Setting("verticalScrollbarSize", size);
    public Task SetHorizontalScrollbarSizeAsync(int size) => Setting("horizontalScrollbarSize", size);
    public Task SetWordBasedAutoCompleteAsync(bool on) => Setting("wordBasedSuggestions", on);
    public Task SetNestedAutoCompleteAsync(bool on) => Setting("nestedSuggestions", on);

    Task Setting(string name, object value)
    {
      lock (m_settings)
        m_settings[name] = value;
      return Task.CompletedTask;
    }

    #endregion

    #region Providers

    public Task RegisterCompletionsProviderAsync(CompletionsProvider provider, params char[] triggers) => Provide(() => { m_completions = provider; m_triggers = triggers; });

    public Task RegisterExplicitCompletionsProviderAsync(Func<int, bool, Task<CompletionItem[]>> provider, params char[] triggers) => Provide(() => { m_explicitCompletions = provider; m_triggers = triggers; });

    public Task RegisterCompletionResolverAsync(Func<int, CompletionItem, Task<CompletionItem>> resolver) => Provide(() => m_resolver = resolver);

    public Task RegisterSignatureProviderAsync(SignatureProvider provider) => Provide(() => m_signature = provider);

    public Task RegisterHoverInfoProviderAsync(HoverInfoProvider provider) => Provide(() => m_hover = provider);

    public Task RemoveCompletionsProviderAsync() => Provide(() => { m_completions = null; m_explicitCompletions = null; m_resolver = null; m_legacyCompletions = null; });

    public Task RemoveSignatureProviderAsync() => Provide(() => { m_signature = null; m_legacySignature = null; });

    public Task RemoveHoverInfoProviderAsync() => Provide(() => m_hover = null);

    public Task RegisterCompletionsLegacyProviderAsync(CompletionsLegacyProvider provider, params char[] triggers) => Provide(() => { m_legacyCompletions = provider; m_triggers = triggers; });

    public Task RegisterSignatureLegacyProviderAsync(SignatureLegacyProvider provider) => Provide(() => m_legacySignature = provider);

    Task Provide(Action register)
    {
      lock (m_settings)
        register();
      return Task.CompletedTask;
    }

    #endregion
  }
}
