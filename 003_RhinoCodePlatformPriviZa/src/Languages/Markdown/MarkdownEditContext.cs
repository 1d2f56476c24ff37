using System;
using System.Threading;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.PriviZa.Languages.Markdown;

/// <summary>
/// Provides a code edit implementation for markdown code.
/// </summary>
internal sealed class MarkdownEditContext : CodeEditContext<Panel, MarkdownCode>, IEditContextPreview
{
  private readonly Panel _panel = new();
  /// <summary>
  /// Wraps the text editor so it gets 5 pixels of padding; the preview is shown without this
  /// wrapper.
  /// </summary>
  private readonly Panel _container = new() { Padding = new Padding(5, 5) };
  private readonly PureTextArea _editor;
  private readonly MarkdownPreview _renderer;
  public bool IsEditing { get; private set; }

  public MarkdownEditContext(MarkdownCode code, EditorOptions options, EditorTheme theme) : base(code, options, theme)
  {
    // The editor starts with the current text; afterwards the editor's text is copied back into
    // the code on every change.
    _editor = new PureTextArea { Text = code.Text };
    if (theme.Font.HasValue)
    {
      _editor.Font = theme.Font.Value.ToEtoFont();
    }

    _editor.MouseDown += OnMouseDown;
    _renderer = new MarkdownPreview();
    // When the theme gives no appearance, the default value of Appearance styles the preview.
#if OTHER_VERSION // the editor's preview styles itself from its Theme (OnThemeChanged)
    _renderer.UpdateStyleSheet(theme.Appearance.GetValueOrDefault());
#endif
    // Renders up front so the preview is ready even when the context opens in edit mode.
    _renderer.MarkdownText = Code.Text;
    _renderer.ContextMenu += OnRendererContextMenu;
    _renderer.OpenCode += OnRendererOpenCode;
    _editor.TextChanged += OnTextChanged;
    _container.Content = _editor;
    // Empty or null text opens in the editor, since a blank preview would give nothing to click or
    // read.
    IsEditing = string.IsNullOrEmpty(code.Text);
    if (IsEditing) _panel.Content = _container;
    else _panel.Content = _renderer;
  }

  public override Panel GetWidget()
  {
    return _panel;
  }

  public override Task Find(TextSearchCriteria criteria)
  {
    return Task.CompletedTask;
  }

  public override Task ClearFind()
  {
    return Task.CompletedTask;
  }

  public override Task Goto(TextPosition position)
  {
    return Task.CompletedTask;
  }

  public override Task<TextPosition> GetPosition()
  {
    // The text area has no line tracking here, so line is always 1 and the column is the caret's
    // index into the whole text.
    return Task.FromResult(new TextPosition(1, _editor.CaretIndex));
  }

  public override Task<string> GetSelected()
  {
    return Task.FromResult(_editor.SelectedText);
  }

  public override Task<string> CutSelected()
  {
    return Task.FromResult(string.Empty);
  }

  public override Task ReplaceSelected(string text)
  {
    return Task.CompletedTask;
  }

  public override Task SelectAll()
  {
    _editor.SelectAll();
    return Task.CompletedTask;
  }

  public override Task TransformSelectedToCase(TextCasing casing)
  {
    return Task.CompletedTask;
  }

  public override Task SetReadOnly(bool readOnly)
  {
    return Task.CompletedTask;
  }

  public override Task Break(TextPosition position, bool active)
  {
    return Task.CompletedTask;
  }

  public override Task ClearBreak()
  {
    return Task.CompletedTask;
  }

  public override Task Error(TextPosition position, string message, bool active)
  {
    return Task.CompletedTask;
  }

  public override Task ClearError()
  {
    return Task.CompletedTask;
  }

  public override Task ToggleBreakpoint()
  {
    return Task.CompletedTask;
  }

  public override Task ZoomIn()
  {
    return Task.CompletedTask;
  }

  public override Task ZoomOut()
  {
    return Task.CompletedTask;
  }

  public override Task ZoomReset()
  {
    return Task.CompletedTask;
  }

  public override Task FoldAll()
  {
    return Task.CompletedTask;
  }

  public override Task UnfoldAll()
  {
    return Task.CompletedTask;
  }

  public override Task FoldLevel(int level)
  {
    return Task.CompletedTask;
  }

  public override Task UnfoldLevel(int level)
  {
    return Task.CompletedTask;
  }

  public override Task FoldRegions()
  {
    return Task.CompletedTask;
  }

  public override Task UnfoldRegions()
  {
    return Task.CompletedTask;
  }

  /// <summary>
  /// Switching back to editing needs no refresh because the editor already holds the latest text.
  /// </summary>
  public void Edit()
  {
    if (IsEditing)
      return;

    _panel.Content = _container;
    IsEditing = true;
  }

  public void Preview()
  {
    if (!IsEditing)
      return;

    // Re-renders first because the preview is not updated while typing; without this it would show
    // stale text.
    _renderer.MarkdownText = Code.Text;
    _panel.Content = _renderer;
    IsEditing = false;
  }

  protected override Task SetFont(Rhino.Runtime.Code.Display.Font font)
  {
    _editor.Font = font.ToEtoFont();
    return Task.CompletedTask;
  }

  protected override Task SetMiniMap(bool minimap)
  {
    // this component does not support that
    return Task.CompletedTask;
  }

  protected override Task SetAppearance(Appearance appearance)
  {
    // Runs on the UI thread since the theme change may arrive from another thread and the preview
    // control must be touched from the UI.
    return Application.Instance.InvokeAsync(() =>
    {
#if OTHER_VERSION // the editor's preview styles itself from its Theme (OnThemeChanged)
      _renderer.UpdateStyleSheet(appearance);
#endif
      // Re-renders so the new style sheet takes effect on the content already shown.
      _renderer.MarkdownText = Code.Text;
    });
  }

  protected override Task SetErrorColors()
  {
    return Task.CompletedTask;
  }

  protected override Task SetLineNumbers(bool linenumbers)
  {
    // this component does not support that
    return Task.CompletedTask;
  }

  protected override Task SetWhiteSpaces(bool whitespaces)
  {
    return Task.CompletedTask;
  }

  protected override Task SetWhiteSpaceIndents(bool whitespaceIndents)
  {
    return Task.CompletedTask;
  }

  protected override Task SetWhiteSpaceIndentSize(int indentSize)
  {
    return Task.CompletedTask;
  }

  protected override Task SetIndentationGuides(bool indentGuides)
  {
    return Task.CompletedTask;
  }

  protected override SupportRequest CreateSupportRequest()
  {
    // Reads the synchronization context on the UI thread; when none exists the request is empty.
    return Application.Instance.Invoke(() => SynchronizationContext.Current is null ? SupportRequest.Empty : new SupportRequest(SynchronizationContext.Current));
  }

  #region helpers

  private void OnTextChanged(object? sender, EventArgs e)
  {
    Code.Text.Set(_editor.Text);
  }

  private void OnMouseDown(object? sender, MouseEventArgs e)
  {
    // Right-clicks raise the host's context menu instead of the text area's own menu; the request
    // carries no selection or position.
    if (e.Buttons.HasFlag(MouseButtons.Alternate))
    {
      e.Handled = true;
      OnContextMenu(new EditorContextMenuEventArgs(TextRange.Empty, 0, 0));
    }
  }

  private void OnRendererOpenCode(TextEditorOpenCodeArgs e)
  {
    OnOpenCode(new EditorContextOpenCodeArgs(e.Template));
  }

  private void OnRendererContextMenu(TextEditorMenuArgs e)
  {
    OnContextMenu(new EditorContextMenuEventArgs(e.Range, e.X, e.Y));
  }

  #endregion

  /// <summary>
  /// Detaches the handlers added in the constructor so the controls no longer call back into this
  /// context.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      _editor.MouseDown -= OnMouseDown;
      _editor.TextChanged -= OnTextChanged;
      _renderer.ContextMenu -= OnRendererContextMenu;
      _renderer.OpenCode -= OnRendererOpenCode;
    }
    base.Dispose(disposing);
  }
}
