/*
 * Resolves the editor's options for one editor instance by layering several sources. Most getters
 * first use a per-launch override copied from LaunchOptions, then the options combined from
 * defaults, shared and workspace settings, then a fixed fallback. Setters clear that launch
 * override, write to the workspace options (or to the shared options for layout in embedded mode),
 * set the matching flag on the OptionsChange, and call Trigger. Editing-feature toggles keep their
 * own EditorOptions overlay, which is combined last when editor options are read. Static RCE
 * change events are subscribed in the constructor and removed in Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

internal class RCEOptions : WorkspaceProperty<OptionsScope, IOptionsChange>, IOptions
{
  /// <summary>
  /// Starts empty and is replaced by the launch filters in the constructor, with null launch
  /// filters treated as empty.
  /// </summary>
  private readonly IEnumerable<BrowserFilter> _filters = Enumerable.Empty<BrowserFilter>();

  private readonly bool _embedded;
  /// <summary>
  /// Null means no launch override, so the getter falls back to the option sources.
  /// </summary>
  private bool? _showBrowserOverride;
  private bool? _showConsoleOverride;
  private bool? _showDashboardOverride;
  private bool? _compactDashboardOverride;
  private bool? _compactTabsOverride;
  private bool? _compactBrowserOverride;
  private bool? _compactConsoleOverride;
  private bool? _autoOpenExtEditorsOverride;
  /// <summary>
  /// These three values live only in this instance and are never written to workspace or shared
  /// options; _recordUndoOnExec is never set from the launch options.
  /// </summary>
  private bool? _minimizeOnExec;
  private bool? _recordUndoOnExec;
  private bool? _captureStdoutByLine;
  /// <summary>
  /// Overlay built by the Toggle methods and combined after every other option source.
  /// </summary>
  private EditorOptions _editorOptsOverrides = EditorOptions.Empty;

  private readonly OptionsChange _change = new();

  public RCEOptions(RCE rce, Workspace workspace) : base(workspace)
  {
    _embedded = rce.LaunchOptions.Embedded;
    _showBrowserOverride = rce.LaunchOptions.ShowBrowser;
    _showConsoleOverride = rce.LaunchOptions.ShowConsole;
    _autoOpenExtEditorsOverride = rce.LaunchOptions.AutoOpenExternEditors;
    _showDashboardOverride = rce.LaunchOptions.ShowDashboard;
    _compactDashboardOverride = rce.LaunchOptions.CompactDashboard;
    _compactTabsOverride = rce.LaunchOptions.CompactTabs;
    _compactBrowserOverride = rce.LaunchOptions.CompactBrowser;
    _compactConsoleOverride = rce.LaunchOptions.CompactTerminal;
    _minimizeOnExec = rce.LaunchOptions.MinimizeOnExecute;
    _captureStdoutByLine = rce.LaunchOptions.CaptureOutputLineByLine;
    _filters = rce.LaunchOptions.BrowserFilters ?? Enumerable.Empty<BrowserFilter>();
    // Marks the layout as changed from the start, so the first consumer of the change applies the
    // initial layout.
    _change.LayoutOptionsChanged = true;

    // Static events hold a reference to this instance until Dispose unsubscribes.
    RCE.EditorOptionsChanged += OnSharedOptionsChanged;
    RCE.EditorConfigsChanged += OnSharedConfigsChanged;
  }

  public override IOptionsChange CurrentChange => _change;

  public bool ShowBrowser
  {
    // Example: a launch value of true wins over a workspace value of false; after any set, the
    // workspace value is used, and false applies when both are null.
    get => _showBrowserOverride ?? m_workspace.Options.ShowBrowser ?? false;
    set
    {
      // The override is cleared even when the workspace is closed, so the getter then reports the
      // workspace value.
      _showBrowserOverride = null;
      if (m_workspaceClosed) return;
      // Comparing against a nullable workspace value: a null stored value never equals the new
      // bool, so the first set is always written and triggered.
      if (value != m_workspace.Options.ShowBrowser)
      {
        m_workspace.Options.ShowBrowser = value;
        _change.LayoutOptionsChanged = true;
        Trigger();
      }
    }
  }

  public bool ShowConsole
  {
    get => _showConsoleOverride ?? m_workspace.Options.ShowConsole ?? false;
    set
    {
      _showConsoleOverride = null;
      if (m_workspaceClosed) return;
      if (value != m_workspace.Options.ShowConsole)
      {
        m_workspace.Options.ShowConsole = value;
        _change.LayoutOptionsChanged = true;
        Trigger();
      }
    }
  }

  public bool ShowDashboard
  {
    // Unlike the other layout flags, the dashboard is shown by default.
    get => _showDashboardOverride ?? GetLayoutOptions().ShowDashboard ?? true;
    set
    {
      _showDashboardOverride = null;
      // Only ShowDashboard is assigned on the new LayoutOptions before it is passed to
      // OverrideLayout.
      OverrideLayout(new LayoutOptions { ShowDashboard = value });
    }
  }

  public bool CompactDashboard
  {
    get => _compactDashboardOverride ?? GetLayoutOptions().CompactDashboard ?? false;
    set
    {
      _compactDashboardOverride = null;
      OverrideLayout(new LayoutOptions { CompactDashboard = value });
    }
  }

  public bool CompactTabs
  {
    get => _compactTabsOverride ?? GetLayoutOptions().CompactTabs ?? false;
    set
    {
      _compactTabsOverride = null;
      OverrideLayout(new LayoutOptions { CompactTabs = value });
    }
  }

  public bool CompactBrowser
  {
    get => _compactBrowserOverride ?? GetLayoutOptions().CompactBrowser ?? false;
    set
    {
      _compactBrowserOverride = null;
      OverrideLayout(new LayoutOptions { CompactBrowser = value });
    }
  }

  public bool CompactConsole
  {
    get => _compactConsoleOverride ?? GetLayoutOptions().CompactConsole ?? false;
    set
    {
      _compactConsoleOverride = null;
      OverrideLayout(new LayoutOptions { CompactConsole = value });
    }
  }

  public bool AutoOpenExternEditors
  {
    get => _autoOpenExtEditorsOverride ?? m_workspace.Options.AutoOpenExternEditors ?? false;
    set
    {
      _autoOpenExtEditorsOverride = null;
      if (m_workspaceClosed) return;
      if (value != m_workspace.Options.AutoOpenExternEditors)
      {
        m_workspace.Options.AutoOpenExternEditors = value;
        _change.EditorOptionsChanged = true;
        Trigger();
      }
    }
  }

  public bool MinimizeOnExecute
  {
    // Defaults to true when neither the launch options nor a setter supplied a value.
    get => _minimizeOnExec ?? true;
    set
    {
      _minimizeOnExec = value;
      _change.EditorOptionsChanged = true;
      Trigger();
    }
  }

  public bool RecordUndoOnExecute
  {
    get => _recordUndoOnExec ?? true;
    set
    {
      _recordUndoOnExec = value;
      _change.EditorOptionsChanged = true;
      Trigger();
    }
  }

  public bool CaptureOutputLineByLine
  {
    get => _captureStdoutByLine ?? false;
    set
    {
      _captureStdoutByLine = value;
      _change.EditorOptionsChanged = true;
      Trigger();
    }
  }

  public int MaxRecentFiles
  {
    // Falls back to 20 when no option source sets a limit.
    get => GetOptions().MaxRecentFiles ?? 20;
    set
    {
      if (m_workspaceClosed) return;
      // Stored in the shared options rather than the workspace; the local handler then flags
      // OptionsChanged and triggers.
      RCE.SharedOptions.MaxRecentFiles = value;
      OnSharedOptionsChanged();
    }
  }

  public IEnumerable<BrowserFilter> BrowserFilters
  {
    get
    {
      // Launch filters come first, then workspace filters; the setter replaces only the workspace
      // filters, so launch filters always remain in the result.
      foreach (BrowserFilter filter in _filters)
        yield return filter;
      foreach (BrowserFilter filter in m_workspace.Options.BrowserFilters ?? Enumerable.Empty<BrowserFilter>())
        yield return filter;
    }
    set
    {
      if (m_workspaceClosed) return;
      m_workspace.Options.BrowserFilters = value;
      _change.EditorOptionsChanged = true;
      Trigger();
    }
  }

  public EditorOptions GetEditorOptions() => GetOptions().EditorOptions ^ _editorOptsOverrides;

  public EditorOptions GetEditorOptions(LanguageSpec langSpec)
  {
    var options = GetOptions();
    // Combined in this order: general editor options, then the language's editor options, then the
    // toggle overlay.
    return options.EditorOptions ^ options.GetLanguageOptions(langSpec).EditorOptions ^ _editorOptsOverrides;
  }

  public EditorTheme GetEditorTheme()
  {
    // Appearance and error colours are overwritten on the theme from the combined options using
    // the active UI theme, each time this is called.
    var theme = GetOptions().EditorTheme;
    var currTheme = ThemeRegistry.ActiveTheme;
    theme.Appearance = currTheme.Appearance;
    theme.ErrorMarker = currTheme.EditorErrorMarker.ToDisplayColor();
    theme.ErrorLine = currTheme.EditorErrorLine.ToDisplayColor();
    return theme;
  }

  public EmbeddedOptions GetEmbeddedOptions()
  {
    var options = GetOptions();
    return options.EmbeddedOptions;
  }

  public void ToggleLineNumbers(bool state)
  {
    // Returns early when the overlay already holds this state, so repeated calls neither change
    // the overlay nor trigger.
    if (_editorOptsOverrides.LineNumbers == state) return;
    // Only LineNumbers is assigned on the EditorOptions combined into the overlay.
    _editorOptsOverrides ^= new EditorOptions { LineNumbers = state };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleWhiteSpaces(bool state)
  {
    if (_editorOptsOverrides.WhiteSpaces == state) return;
    _editorOptsOverrides ^= new EditorOptions { WhiteSpaces = state };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleMiniMap(bool state)
  {
    if (_editorOptsOverrides.MiniMap == state) return;
    _editorOptsOverrides ^= new EditorOptions { MiniMap = state };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleDiagnostics(bool state)
  {
    if (_editorOptsOverrides.Diagnostics == state) return;
    _editorOptsOverrides ^= new EditorOptions { Diagnostics = state };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleFormatting(bool state)
  {
    if (_editorOptsOverrides.Formatting == state) return;
    _editorOptsOverrides ^= new EditorOptions { Formatting = state };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleHover(bool state)
  {
    if (_editorOptsOverrides.Hover == state) return;
    _editorOptsOverrides ^= new EditorOptions { Hover = state };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleCompletion(bool state)
  {
    if (_editorOptsOverrides.Completion == state) return;
    _editorOptsOverrides ^= new EditorOptions { Completion = state };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleWordBasedComplete(bool state)
  {
    if (_editorOptsOverrides.CompleteOptions.WordBased == state) return;
    // Completion settings are nested, so a CompleteOptions is constructed from the current
    // overlay's, the one field is combined in, and the result is combined back into the overlay.
    var opts = new CompleteOptions(_editorOptsOverrides.CompleteOptions);
    opts ^= new CompleteOptions { WordBased = state };
    _editorOptsOverrides ^= new EditorOptions { CompleteOptions = opts };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleNestedComplete(bool state)
  {
    if (_editorOptsOverrides.CompleteOptions.Nested == state) return;
    var opts = new CompleteOptions(_editorOptsOverrides.CompleteOptions);
    opts ^= new CompleteOptions { Nested = state };
    _editorOptsOverrides ^= new EditorOptions { CompleteOptions = opts };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  public void ToggleSnippetsComplete(bool state)
  {
    if (_editorOptsOverrides.CompleteOptions.Snippets == state) return;
    var opts = new CompleteOptions(_editorOptsOverrides.CompleteOptions);
    opts ^= new CompleteOptions { Snippets = state };
    _editorOptsOverrides ^= new EditorOptions { CompleteOptions = opts };
    _change.EditingOptionsChanged = true;
    Trigger();
  }

  /// <summary>
  /// Combined in the order defaults, shared, then workspace options.
  /// </summary>
  private Options GetOptions() => RCE.DefaultOptions ^ RCE.SharedOptions ^ m_workspace.Options;

  private LayoutOptions GetLayoutOptions()
  {
    var options = GetOptions();
    // Embedded editors read layout from the embedded section; standalone editors read the main
    // layout.
    return _embedded ? options.EmbeddedOptions.EditorLayout : options.EditorLayout;
  }

  private void OverrideLayout(LayoutOptions options)
  {
    if (_embedded)
    {
      // Embedded layout goes to the shared options, so the closed-workspace check is not needed,
      // and RCE.OnSharedOptionsChanged is raised in addition to the local flag.
      RCE.SharedOptions.EmbeddedOptions.EditorLayout ^= options;
      _change.LayoutOptionsChanged = true;
      RCE.OnSharedOptionsChanged();
      return;
    }

    if (m_workspaceClosed) return;
    m_workspace.Options.EditorLayout ^= options;
    _change.LayoutOptionsChanged = true;
    Trigger();
  }

  private void OnSharedOptionsChanged()
  {
    _change.OptionsChanged = true;
    Trigger();
  }

  private void OnSharedConfigsChanged()
  {
    _change.OptionsChanged = true;
    Trigger();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      RCE.EditorConfigsChanged -= OnSharedConfigsChanged;
      RCE.EditorOptionsChanged -= OnSharedOptionsChanged;
    }

    base.Dispose(disposing);
  }

  /// <summary>
  /// Every flag setter ORs its bit into Scope whatever value is assigned, so assigning false still
  /// marks that part as changed; getters test the bits, and the constructor starts at Any.
  /// </summary>
  private sealed class OptionsChange : PropertyChange<OptionsScope>, IOptionsChange
  {
    public override OptionsScope Scope { get; protected set; }
    public bool OptionsChanged
    {
      get => Scope.HasFlag(OptionsScope.Any);
      set => Scope |= OptionsScope.Any;
    }
    public bool EditingOptionsChanged
    {
      get => Scope.HasFlag(OptionsScope.EditingOptions);
      set => Scope |= OptionsScope.EditingOptions;
    }
    public bool EditorOptionsChanged
    {
      get => Scope.HasFlag(OptionsScope.EditorOptions);
      set => Scope |= OptionsScope.EditorOptions;
    }
    public bool LayoutOptionsChanged
    {
      get => Scope.HasFlag(OptionsScope.LayoutOptions);
      set => Scope |= OptionsScope.LayoutOptions;
    }

    public OptionsChange()
    {
      Scope = OptionsScope.Any;
    }

    public override void SetScope(OptionsScope scope) => Scope |= scope;
  }
}
