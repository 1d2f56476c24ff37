// Stand-in for the host scripting core (Rhino.Runtime.Code): TextEditor<TWidget>, base of the text editors that an editor UI
// builds around its own editor control (TWidget). It keeps the code, options and theme, hands what changes in them to the
// members the control overrides, formats through the language's support, and raises the editor's events. The stand-in's
// language support offers editors no completion, signature or hover items and no diagnostics of its own.
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editing;

public abstract class TextEditor<TWidget> : ITextEditor where TWidget : class
{
  protected EditorOptions m_options;
  protected EditorTheme m_theme;
  protected readonly ISupport m_support;
  protected readonly bool m_hasSupport;

  protected TextEditor(Code code, EditorOptions options, EditorTheme theme)
  {
    Code = code;
    m_options = options ?? EditorOptions.Empty;
    m_theme = theme ?? EditorTheme.Empty;
    m_support = code.Language?.Support;
    m_hasSupport = m_support is not null && !(m_support is NoSupport);
  }

  public Code Code { get; }

  public event TextEditorHandler<TextEditorOpenCodeArgs> OpenCode;
  public event TextEditorHandler<TextEditorMenuArgs> ContextMenu;
  public event Action ErrorClicked;
  public event Action ErrorCleared;

  /// <summary>The editor's control.</summary>
  public abstract TWidget GetWidget();

  public TControl GetWidget<TControl>() where TControl : class => GetWidget() as TControl;

  #region Options and theme
  /// <summary>Takes the options and applies each one that is set and differs from the current one.</summary>
  public async Task SetOptions(EditorOptions options)
  {
    var previous = m_options;
    m_options = options ?? EditorOptions.Empty;

    if (m_options.LineNumbers is bool lineNumbers && lineNumbers != previous.LineNumbers) await SetLineNumbers(lineNumbers);
    if (m_options.WhiteSpaces is bool whiteSpaces && whiteSpaces != previous.WhiteSpaces) await SetWhiteSpaces(whiteSpaces);
    if (m_options.WhiteSpaceIndent is bool indent && indent != previous.WhiteSpaceIndent) await SetWhiteSpaceIndents(indent);
    if (m_options.MiniMap is bool miniMap && miniMap != previous.MiniMap) await SetMiniMap(miniMap);
    if (m_options.TabSize is int tabSize && tabSize != previous.TabSize) await SetTabSize(tabSize);
    if (m_options.Ruler is int ruler && ruler != previous.Ruler) await SetRuler(ruler);
    if (m_options.IndentationGuides is bool guides && guides != previous.IndentationGuides) await SetIndentationGuides(guides);
    if (m_options.Completion is bool completion && completion != previous.Completion) await SetCompletion(completion);
    if (!Equals(m_options.CompleteOptions, previous.CompleteOptions)) await CompleteOptionsChanged();
    if (!Equals(m_options.DiagnoseOptions, previous.DiagnoseOptions)) await Diagnose();
  }

  /// <summary>Takes the theme and applies its appearance, font and error colours where they differ from the current ones.</summary>
  public async Task SetTheme(EditorTheme theme)
  {
    var previous = m_theme;
    m_theme = theme ?? EditorTheme.Empty;

    if (m_theme.Appearance is Appearance appearance && appearance != previous.Appearance) await SetAppearance(appearance);
    if (m_theme.Font is Font font && font != previous.Font) await SetFont(font);
    if (m_theme.ErrorMessage != previous.ErrorMessage || m_theme.ErrorMarker != previous.ErrorMarker || m_theme.ErrorLine != previous.ErrorLine)
      await SetErrorColors();
  }

  protected abstract Task SetAppearance(Appearance appearance);
  protected abstract Task SetFont(Font font);
  protected abstract Task SetErrorColors();
  protected abstract Task SetLineNumbers(bool lineNumbers);
  protected abstract Task SetWhiteSpaces(bool whiteSpaces);
  protected abstract Task SetWhiteSpaceIndents(bool whiteSpaceIndents);
  protected abstract Task SetMiniMap(bool miniMap);
  protected abstract Task SetTabSize(int tabSize);
  protected abstract Task SetRuler(int ruler);
  protected abstract Task SetIndentationGuides(bool indentationGuides);
  protected abstract Task SetCompletion(bool completion);
  protected abstract Task CompleteOptionsChanged();
  #endregion

  #region Text, caret and search
  public abstract Task SetReadOnly(bool readOnly);
  public abstract Task Goto(TextPosition position);
  public abstract Task<TextPosition> GetPosition();
  public abstract Task<string> GetSelected();
  public abstract Task<string> CutSelected();
  public abstract Task ReplaceSelected(string text);
  public abstract Task SelectAll();
  public abstract Task TransformSelectedToCase(TextCasing casing);
  public abstract Task Find(TextSearchCriteria criteria);
  public abstract Task ClearFind();
  #endregion

  #region Format and diagnose
  public Task Format(FormatOptions options) => FormatAsync(options, CancellationToken.None);

  /// <summary>Formats with the indentation the options ask for.</summary>
  public Task Format() => FormatAsync(new FormatOptions { IndentWithSpaces = m_options.WhiteSpaceIndent }, CancellationToken.None);

  public Task Diagnose() => DiagnoseAsync(m_options.DiagnoseOptions, CancellationToken.None);

  /// <summary>Sets the code's text to what the language's support formats it to (nothing when it can not format).</summary>
  protected virtual async Task FormatAsync(FormatOptions options, CancellationToken token)
  {
    if (!m_hasSupport || !m_support.Capabilities.CanFormat)
      return;

    var request = CreateSupportRequest();
    var text = await Task.Run(() =>
    {
      m_support.BeginSupport(Code);
      try { return m_support.Format(request, Code); }
      finally { m_support.EndSupport(Code); }
    }, token);

    if (!token.IsCancellationRequested)
      Code.Text.Set(text);
  }

  /// <summary>Asks the language's support for the problems of the code (off the editor's thread) and gives them to the
  /// code's diagnostics (which the editor's problems view and its control show); nothing when it can not diagnose.</summary>
  protected virtual async Task DiagnoseAsync(DiagnoseOptions options, CancellationToken token)
  {
    if (!m_hasSupport || !m_support.Capabilities.CanDiagnose)
      return;

    var request = CreateSupportRequest();
    var diagnostics = await Task.Run(() =>
    {
      m_support.BeginSupport(Code);
      try { return m_support.Diagnose(request, Code, options).ToArray(); }
      finally { m_support.EndSupport(Code); }
    }, token);

    if (!token.IsCancellationRequested)
      Code.Diagnostics.Set(new Rhino.Runtime.Code.Diagnostics.Diagnosis(diagnostics));
  }

  /// <summary>The request language support calls are made with (from the editor's thread).</summary>
  protected abstract SupportRequest CreateSupportRequest();
  #endregion

  #region Completion and hover
  protected Task<IEnumerable<CompletionInfo>> CompleteAsync(int offset, bool isExplicit)
    => Task.FromResult<IEnumerable<CompletionInfo>>(Array.Empty<CompletionInfo>());

  protected Task<CompletionInfo> ResolveCompletionAsync(int offset, CompletionInfo completion)
    => Task.FromResult(completion);

  protected Task<IEnumerable<SignatureInfo>> CompleteSignatureAsync(int offset)
    => Task.FromResult<IEnumerable<SignatureInfo>>(Array.Empty<SignatureInfo>());

  protected Task<IEnumerable<HoverInfo>> HoverAsync(int offset)
    => Task.FromResult<IEnumerable<HoverInfo>>(Array.Empty<HoverInfo>());
  #endregion

  #region Debugging, errors, zoom and folding
  public abstract Task Break(TextPosition position, bool focus);
  public abstract Task ClearBreak();
  public abstract Task Error(TextPosition position, string message, bool focus);
  public abstract Task ClearError();
  public abstract Task ToggleBreakpoint();

  public abstract Task ZoomIn();
  public abstract Task ZoomOut();
  public abstract Task ZoomReset();

  public abstract Task FoldAll();
  public abstract Task UnfoldAll();
  public abstract Task FoldLevel(int level);
  public abstract Task UnfoldLevel(int level);
  public abstract Task FoldRegions();
  public abstract Task UnfoldRegions();
  #endregion

  #region Events
  protected void OnOpenCode(TextEditorOpenCodeArgs args) => OpenCode?.Invoke(args);
  protected void OnContextMenu(TextEditorMenuArgs args) => ContextMenu?.Invoke(args);
  protected void OnErrorClicked() => ErrorClicked?.Invoke();
  protected void OnErrorCleared() => ErrorCleared?.Invoke();
  #endregion

  protected virtual void Dispose(bool disposing) { }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
