/*
 * Shows a code item read-only in an embedded Monaco editor and forwards each IPreviewItem command
 * to it. Every command first awaits Yield on the editor, then issues one or more async editor
 * calls. The background fill is kept in m_backgroundColor, which OnThemeChanged sets.
 * ResetBackground reapplies it after each Preview and SetTheme, so the fill is set again after
 * those calls.
 */
using Ed.Eto;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Registry;
using MD = Markdig.Markdown;
using MDPipeline = Markdig.MarkdownPipeline;
using MDPipelineBuilder = Markdig.MarkdownPipelineBuilder;
using MDExtensions = Markdig.MarkdownExtensions;
using ReflectedAssembly = System.Reflection.Assembly;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// This code editor control can be used to preview code in the editor with the Monaco.
  /// </summary>
  public class CodePreview : BasePanel, IPreviewItem
  {
    /// <summary>
    /// Null until the first OnThemeChanged; while it is null, ResetBackground does nothing.
    /// </summary>
    protected Eto.Drawing.Color? m_backgroundColor;

    /// <summary>
    /// Initializes a new instance of the <see cref="CodePreview"/> class.
    /// Create a new preview item.
    /// </summary>
    public CodePreview()
    {
      Padding = Eto.Drawing.Padding.Empty;
      // m_monaco is already set here because field initializers run before the constructor body,
      // even though the field is declared below.
      Content = m_monaco;
    }

    #region Fields

    /// <summary>
    /// Starts with the language "text" and empty content; Preview replaces both.
    /// </summary>
    protected readonly MonacoEd m_monaco = new MonacoEd("text", string.Empty);

    #endregion

    #region Methods

    /// <summary>
    /// Begin rendering a code item.
    /// </summary>
    public async Task Preview(ICode code)
    {
      await m_monaco.Yield();

      // The text is set before the language and the read-only flag, and the background is
      // reapplied last. The language comes from the family of the code's language taxon.
      await m_monaco.SetTextAsync(code.Text);
      await m_monaco.SetLanguageAsync(code.LanguageSpec.Taxon.Family);

      await m_monaco.SetReadOnlyAsync(true);
      await ResetBackground();
    }

    // Theme the style.
    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      m_backgroundColor = Theme.PreviewEditorFillColor;
      // The returned task is not awaited, so this method returns before the background has been
      // applied.
      ResetBackground();
    }

    protected async Task ResetBackground()
    {
      if (m_backgroundColor.HasValue)
      {
        await m_monaco.Yield();
        await m_monaco.SetThemeBackgroundAsync(m_backgroundColor.Value.ToHex());
      }
    }

    #endregion

    #region IPreviewItem

    TWidget IPreviewItem.GetWidget<TWidget>()
    {
      // Returns this when TWidget is CodePreview or one of its base types or interfaces, and
      // default otherwise. For example, GetWidget<IPreviewItem>() yields this and
      // GetWidget<MarkdownPreview>() yields null.
      return typeof(TWidget).IsAssignableFrom(typeof(CodePreview)) ? (TWidget)(object)this : default;
    }

    async Task IPreviewItem.SetTheme(EditorTheme theme)
    {
      await m_monaco.Yield();

      // Only Dark selects the dark editor theme; any other appearance selects the light one.
      await m_monaco.SetThemeAsync(theme.Appearance == Appearance.Dark);

      if (theme.Font is Rhino.Runtime.Code.Display.Font font)
      {
        await m_monaco.SetFontFamilyAsync(font.Family);
        // Font settings are applied only when the theme carries a Rhino Font. Convert.ToInt16
        // throws OverflowException for sizes outside the Int16 range.
        await m_monaco.SetFontSizeAsync(Convert.ToInt16(font.Size));
      }

      await ResetBackground();
    }

    async Task IPreviewItem.SetOptions(EditorOptions options)
    {
      await m_monaco.Yield();

      // Guides are set on every call, and a null value becomes false and turns them off. Each null
      // option below instead leaves the editor setting unchanged.
      await m_monaco.SetGuidesAsync(options.IndentationGuides.GetValueOrDefault());
      if (options.LineNumbers is { } lineNumbers)
        await m_monaco.SetLineNumbersAsync(lineNumbers);

      if (options.WhiteSpaces is { } whitespaces)
        await m_monaco.SetWhitespacesAsync(whitespaces);

      if (options.WhiteSpaceIndent is { } insertSpaces)
        await m_monaco.SetInsertSpacesAsync(insertSpaces);

      if (options.TabSize is { } tabSize)
        await m_monaco.SetTabSizeAsync(tabSize);

      if (options.MiniMap is { } miniMap)
        await m_monaco.SetMinimapAsync(miniMap);
    }

    async Task IPreviewItem.Find(TextSearchCriteria criteria)
    {
      await m_monaco.Yield();
      await m_monaco.ShowMatchesAsync(criteria.SearchTerm, criteria.IsRegex, criteria.IsCaseSensitive);
    }

    async Task IPreviewItem.ZoomIn()
    {
      await m_monaco.Yield();
      await m_monaco.FontZoomInAsync();
    }

    async Task IPreviewItem.ZoomOut()
    {
      await m_monaco.Yield();
      await m_monaco.FontZoomOutAsync();
    }

    async Task IPreviewItem.ZoomReset()
    {
      await m_monaco.Yield();
      await m_monaco.FontZoomResetAsync();
    }

    async Task IPreviewItem.FoldAll()
    {
      await m_monaco.Yield();
      await m_monaco.FoldLevel1Async();
    }

    async Task IPreviewItem.UnfoldAll()
    {
      await m_monaco.Yield();
      await m_monaco.UnfoldAllAsync();
    }

    async Task IPreviewItem.FoldLevel(int level)
    {
      await m_monaco.Yield();
      if (level == 1)
      {
        await m_monaco.FoldLevel1Async();
      }
    }

    async Task IPreviewItem.UnfoldLevel(int level)
    {
      await m_monaco.Yield();
      await m_monaco.UnfoldAllAsync();
    }

    async Task IPreviewItem.FoldRegions()
    {
      await m_monaco.Yield();
      await m_monaco.FoldAllMarkerRegionsAsync();
    }

    async Task IPreviewItem.UnfoldRegions()
    {
      await m_monaco.Yield();
      await m_monaco.UnfoldAllMarkerRegionsAsync();
    }

    async Task<TextPosition> IPreviewItem.GetPosition()
    {
      await m_monaco.Yield();
      (int line, int col) = await m_monaco.GetCurrentPositionAsync();
      // Copies the editor's (line, column) tuple into a TextPosition with the same values.
      return new TextPosition(line, col);
    }

    async Task<string> IPreviewItem.GetSelected()
    {
      await m_monaco.Yield();
      return await m_monaco.GetSelectedTextAsync();
    }

    async Task IPreviewItem.SelectAll()
    {
      await m_monaco.Yield();
      await m_monaco.SelectAllTextAsync();
    }

    async Task IPreviewItem.Goto(TextPosition position)
    {
      await m_monaco.Yield();
      await m_monaco.SetAndRevealCursorPositionAsync(position.LineNumber, position.ColumnNumber);
    }

    async Task IPreviewItem.GotoFind(TextPosition position)
    {
      await m_monaco.Yield();
      // Behaves the same as Goto: it moves the cursor to the position and scrolls it into view.
      await m_monaco.SetAndRevealCursorPositionAsync(position.LineNumber, position.ColumnNumber);
    }

    async Task IPreviewItem.ClearFind()
    {
      await m_monaco.Yield();
      await m_monaco.ClearFindMatchesAsync();
    }

    async Task IPreviewItem.Clear()
    {
      await m_monaco.Yield();
      // Only the text is emptied; the language, read-only state and theme stay as they were.
      await m_monaco.SetTextAsync(string.Empty);
    }

    #endregion

  }
}
