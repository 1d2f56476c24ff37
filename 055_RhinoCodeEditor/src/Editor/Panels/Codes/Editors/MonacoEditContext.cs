/*
 * Hosts a Monaco-based editor control for one Code object and exposes editing, navigation,
 * folding, debugging and display settings through the base edit context. The constructor builds
 * the control from the code's language, its storage and the options, then waits for the control's
 * initialization event. Each operation here first awaits Yield and does nothing when the editor
 * never became ready or was disposed. The skip counters, token sources and readiness flags
 * declared here are shared with the other partial parts, which use them to gate the two-way sync
 * between editor and code.
 */
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Editor.Panels.Codes.Editors;

internal sealed partial class MonacoEditContext : CodeEditContext<Ed.Eto.Ed>, IWebViewEditor
{
  #region Fields

  /// <summary>
  /// The single editor control: GetWidget returns it and Dispose releases it.
  /// </summary>
  private readonly Ed.Eto.Ed _monaco;

  /// <summary>
  /// Set by SetReadOnly before readiness is awaited, so UpdateCodeText stops pushing editor text
  /// into Code even before initialization ends.
  /// </summary>
  private bool _isReadonly;

  /// <summary>
  /// True while the empty completion providers are in place, either because completion was off at
  /// initialization or because SetCompletion ended it.
  /// </summary>
  private bool _completionsEnded;

  /// <summary>
  /// Echo-suppression counts. Each is raised by the side about to cause a change and consumed by
  /// the handler on the other side. The pull counters are raised when the editor writes into Code,
  /// and the push counters when Code's state is written into the editor. They are changed through
  /// Interlocked so that concurrent increments are not lost.
  /// </summary>
  private int _skipPullTextFromCode;
  private int _skipPullBreakpointsFromCode;
  private int _skipPushTextToCode;
  private int _skipPushBreakpointsToCode;

  /// <summary>
  /// One token source per direction and kind, so text and breakpoint updates in each direction draw
  /// their tokens independently. All four are disposed in DisposeAsync.
  /// </summary>
  private readonly AutoTokenSource _pullTextTask;
  private readonly AutoTokenSource _pullBreakpointTask;
  private readonly AutoTokenSource _pushTextTask;
  private readonly AutoTokenSource _pushBreakpointTask;

  /// <summary>
  /// Completed at the end of OnEditorInitialized with the readiness value; Yield awaits it while
  /// _isReady is still null.
  /// </summary>
  private readonly TaskCompletionSource<bool> _isInitd;
  /// <summary>
  /// Null until initialization finishes. True once setup is done, and false when the editor was
  /// missing, disposed during setup, or torn down by Dispose.
  /// </summary>
  private bool? _isReady;

  #endregion Fields

  #region Constructor

  /// <summary>
  /// Only the control and its initialization handler are created here. Text, breakpoints, events,
  /// completions and the options-driven minimap are applied later in OnEditorInitialized, so the
  /// minimap starts off.
  /// </summary>
  public MonacoEditContext(EditorIdentity id, Rhino.Runtime.Code.Code code, EditorOptions options, EditorTheme theme)
    : base(id, code, options, theme)
  {
    _pullTextTask = new AutoTokenSource();
    _pullBreakpointTask = new AutoTokenSource();
    _pushTextTask = new AutoTokenSource();
    _pushBreakpointTask = new AutoTokenSource();

    _isInitd = new TaskCompletionSource<bool>();

    var opts = new Ed.Eto.EdOptions
    {
      // Editor language that will guide syntax highlighting
      languageId = code.Language.Id.Taxon.Family,
      // Enables receiving breakpoints when the language can trace
      enableBreakpointSupport = code.Language.Capabilities.CanTrace,
      // Sets monaco theme to either dark or light
      darkMode = theme.Appearance == Appearance.Dark,
      // Makes editor readonly
      readOnly = code.HasStorage && code.Storage.IsReadOnly,
      // Shows autocomplete suggestions from words in the editor
      wordBasedAutoCompleteIsEnabled = options.CompleteOptions.WordBased ?? true,
      // Shows nested autocomplete suggestions if we use structured completion
      autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen = options.CompleteOptions.Nested ?? true,
      // Controls editor vertical scrollbar visibility and width.
      verticalScrollbarWidth = 8,
      verticalScrollbarEnabled = true,
      // Controls editor horizontal scrollbar visibility and width.
      horizontalScrollbarWidth = 8,
      horizontalScrollbarEnabled = true,
      // Converts tab characters to spaces for consistent width
      replaceTabsWithSpaces = options.WhiteSpaceIndent ?? true,
      minimapEnabled = false
    };

    _monaco = new Ed.Eto.Ed(opts);
    _monaco.EditorInitialized += OnEditorInitialized;
  }

  #endregion Constructor

  #region Edits

  public override Ed.Eto.Ed GetWidget() => _monaco;

  public override async Task Goto(TextPosition position)
  {
    if (await Yield())
      await _monaco.SetAndRevealCursorPositionAsync(position.LineNumber, position.ColumnNumber);
  }

  public override async Task<TextPosition> GetPosition()
  {
    // Stays TextPosition.None when the editor is not ready.
    var pos = TextPosition.None;
    if (await Yield())
    {
      var (line, col) = await _monaco.GetCurrentPositionAsync();
      pos = new TextPosition(line, col);
    }
    return pos;
  }

  public override async Task<string> GetSelected()
  {
    var selected = string.Empty;
    if (await Yield())
      selected = await _monaco.GetSelectedTextAsync();
    return selected;
  }

  public override async Task TransformSelectedToCase(TextCasing casing)
  {
    if (await Yield())
    {
      // Use the built-in Monaco actions
      var command = casing switch
      {
        TextCasing.Upper => "editor.action.transformToUppercase",
        TextCasing.Lower => "editor.action.transformToLowercase",
        TextCasing.Title => "editor.action.transformToTitlecase",
        TextCasing.Snake => "editor.action.transformToSnakecase",
        TextCasing.Camel => "editor.action.transformToCamelcase",
        TextCasing.Kebab => "editor.action.transformToKebabcase",
        _ => default
      };

      // A casing with no mapped action leaves the command null, so nothing is triggered.
      if (!string.IsNullOrEmpty(command))
        await _monaco.TriggerActionAsync(command);
    }
  }

  public override async Task Find(TextSearchCriteria criteria)
  {
    if (await Yield())
    {
      // Escape the backslash characters for regex searches
      var search = criteria.SearchTerm;
      // For example, the regex term a\d is sent as a\\d.
      if (criteria.IsRegex)
        search = search.Replace(@"\", @"\\");

      await _monaco.FindMatchesAsync(search, criteria.IsRegex, criteria.IsCaseSensitive, false);
    }
  }

  public override async Task GotoFind(TextPosition position)
  {
    if (await Yield())
      await _monaco.SetAndRevealCursorPositionAsync(position.LineNumber, position.ColumnNumber);
  }

  public override async Task ClearFind()
  {
    if (await Yield())
      await _monaco.ClearFindMatchesAsync();
  }

  public override async Task SetReadOnly(bool readOnly)
  {
    // Stored before the wait so that the sync path sees the mode at once; the control itself
    // changes only after it is ready.
    _isReadonly = readOnly;
    if (await Yield())
      _monaco.ReadOnly = readOnly;
  }

  public override async Task Break(TextPosition position)
  {
    if (await Yield())
    {
      // The current break marker is cancelled first, then the given line is marked.
      await _monaco.CancelBreakOnLineAsync();
      await _monaco.BreakOnLineAsync(position.LineNumber);
    }
  }

  public override async Task BreakWithException(TextPosition position, string message, string description)
  {
    if (await Yield())
    {
      // Like Break, cancels the current break first, then marks the line as an error with the
      // message.
      await _monaco.CancelBreakOnLineAsync();
      await _monaco.ErrorOnLineAsync(position.LineNumber, message, 64, true);
    }
  }

  public override async Task ClearBreak(TextPosition position)
  {
    if (await Yield())
      await _monaco.CancelBreakOnLineAsync(position.LineNumber);
  }

  public override async Task ClearBreak()
  {
    if (await Yield())
      await _monaco.CancelBreakOnLineAsync();
  }

  public override async Task FoldAll()
  {
    // Folding everything uses level-1 folding.
    if (await Yield())
      await _monaco.FoldLevel1Async();
  }

  public override async Task UnfoldAll()
  {
    if (await Yield())
      await _monaco.UnfoldAllAsync();
  }

  public override async Task FoldLevel(int level)
  {
    // Only level 1 is acted on; any other level leaves folding unchanged.
    if (await Yield() && level == 1)
      await _monaco.FoldLevel1Async();
  }

  public override async Task UnfoldLevel(int level)
  {
    // Every level, whatever its value, unfolds everything.
    if (await Yield())
      await _monaco.UnfoldAllAsync();
  }

  public override async Task FoldRegions()
  {
    if (await Yield())
      await _monaco.TriggerActionAsync("editor.foldAllMarkerRegions");
  }

  public override async Task UnfoldRegions()
  {
    if (await Yield())
      await _monaco.TriggerActionAsync("editor.unfoldAllMarkerRegions");
  }

  #endregion Edits

  #region Operations

  protected override async Task FormatAsync(FormatOptions options, CancellationToken token)
  {
    if (await Yield())
    {
      var indentWithSpaces = new FormatOptions { IndentWithSpaces = true };
      var indentWithTabs = new FormatOptions { IndentWithSpaces = false };

      // Monaco has no way to indent from a format, so we need to do that manually
      if ((options & indentWithSpaces) == indentWithSpaces ||
        (options & indentWithTabs) == indentWithTabs)
      {
        _monaco.InsertSpaces = options.IndentWithSpaces!.Value;
        await _monaco.NormalizeIndentationAsync();
      }
      else
      {
        await base.FormatAsync(options, token);
      }
    }
  }

  protected override async Task DiagnoseAsync(DiagnoseOptions options, CancellationToken token)
  {
    if (await Yield())
      await base.DiagnoseAsync(options, token);
  }

  protected override async Task SetAppearance(Appearance appearance)
  {
    if (await Yield())
    {
      var theme = appearance == Appearance.Dark ? Ed.Eto.BuiltInTheme.Dark : Ed.Eto.BuiltInTheme.Light;

      // Line error markers are cleared only when the theme actually changes.
      if (_monaco.Theme != theme)
      {
        _monaco.Theme = theme;
        await _monaco.CancelErrorOnAllLinesAsync();
      }
    }
  }

  protected override async Task SetFont(Font font)
  {
    if (await Yield())
      SetMonacoFont(font);
  }

  /// <summary>
  /// Returns at once without changing the editor.
  /// </summary>
  protected override Task SetErrorColors() => Task.CompletedTask;

  protected override async Task SetLineNumbers(bool linenumbers)
  {
    if (await Yield())
      _monaco.LineNumbersEnabled = linenumbers;
  }

  protected override async Task SetWhiteSpaces(bool whitespaces)
  {
    if (await Yield())
      _monaco.WhitespaceVisible = whitespaces;
  }

  protected override async Task SetWhiteSpaceIndents(bool whitespaceIndents)
  {
    if (await Yield())
      _monaco.InsertSpaces = whitespaceIndents;
  }

  protected override async Task SetWhiteSpaceIndentSize(int indentSize)
  {
    if (await Yield())
      _monaco.TabSize = indentSize;
  }

  protected override async Task SetMiniMap(bool minimap)
  {
    if (await Yield())
    {
      _monaco.MinimapEnabled = minimap;
      // The vertical scrollbar is shown only while the minimap is hidden.
      _monaco.VerticalScrollbarEnabled = !minimap;
    }
  }

  protected override async Task SetIndentationGuides(bool indentGuides)
  {
    if (await Yield())
      await _monaco.SetIndentationGuidesVisibleAsync(indentGuides);
  }

  /// <summary>
  /// Completion is switched off, or back on after being switched off, only when the support can
  /// complete and its current state differs from what is asked, so a repeated request does nothing.
  /// </summary>
  protected override async Task SetCompletion(bool completion)
  {
    if (await Yield())
    {
      var completions = m_hasSupport && m_support.Capabilities.CanComplete;
      if (completion)
      {
        if (completions && _completionsEnded)
        {
          BeginCompletions();
          _completionsEnded = false;
        }
      }
      else
      {
        if (completions && !_completionsEnded)
        {
          EndCompletions();
          _completionsEnded = true;
        }
      }
    }
  }

  protected override async Task CompleteOptionsChanged()
  {
    if (await Yield())
    {
      _monaco.WordBasedAutoCompleteIsEnabled = m_options.CompleteOptions.WordBased ?? false;
      _monaco.AutoCompleteIsEnabledWhenSignatureHelpWindowIsOpen = m_options.CompleteOptions.Nested ?? true;
    }
  }

  #endregion Operations

  #region Custom

  /// <summary>
  /// Creates a support request using the current synchronization context (UI thread) which
  /// is required for IntelliSense support, otherwise it will run the completion on the background
  /// thread which would otherwise take the UI thread with it.
  /// </summary>
  protected override SupportRequest CreateSupportRequest() =>
    Eto.Forms.Application.Instance.Invoke(() =>
      SynchronizationContext.Current != null
        ? new SupportRequest(SynchronizationContext.Current)
        : SupportRequest.Empty);

  #endregion Custom
}
