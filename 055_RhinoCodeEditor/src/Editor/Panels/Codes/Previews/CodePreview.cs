using Ed.Eto;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using System;

namespace RhinoCodeEditor.Editor.Panels.Codes.Previews;

/// <summary>
/// Provides a UI element for previewing text-based code with optional theming support.
/// </summary>
/// <remarks>CodePreview is designed for displaying text content in a read-only editor pane. It follows the
/// active editor theme, including font and preview background color.</remarks>
internal sealed class CodePreview : BaseTableLayout
{
  #region Fields

  /// <summary>
  /// The editor starts empty as plain text; Preview swaps in the real text and language later.
  /// </summary>
  private readonly Ed _monaco = new(language: "text", code: string.Empty, clearUndoStackOnExternalChanges: true, initialPadding: 4, showMinimap: false);
  private Eto.Drawing.Color? _bgColor;

  #endregion

  #region Constructors

  public CodePreview()
  {
    Padding = Padding.Empty;
    Spacing = Size.Empty;

    Rows.Add(new TableRow
    {
      Cells =
      {
        new TableCell
        {
          ScaleWidth = true,
          Control = _monaco
        }
      }
    });

    // Background can only be applied once the editor exists, so a colour set by UpdateTheme before
    // initialization is reapplied here.
    _monaco.EditorInitialized += (s, e) =>
    {
      ResetBackground();
    };
  }

  #endregion

  #region Methods

  public void Preview(ICode code)
  {
    _monaco.SetTextAsync(code.Text);

    _monaco.LanguageId = code.LanguageSpec.Taxon.Family;

    // Reapplied after every preview so the preview tab keeps its own background instead of the
    // theme default.
    ResetBackground();
  }

  public void UpdateTheme(EditorTheme theme)
  {
    _monaco.Theme = theme.Appearance == Appearance.Dark ? BuiltInTheme.Dark : BuiltInTheme.Light;

    if (theme.Font != null)
    {
      var font = theme.Font.Value;

      _monaco.FontFamily = font.Family;
      // Convert.ToInt16 rounds the theme size to the nearest whole number, so 10.5 becomes 10 and
      // 11.5 becomes 12.
      _monaco.FontSize = Convert.ToInt16(font.Size);
    }

    // Read from the active registry theme, not from the passed theme, so the two may differ.
    _bgColor = UI.ThemeRegistry.ActiveTheme.PreviewTabEditorBackgroundColor;

    ResetBackground();
  }

  private void ResetBackground()
  {
    // Until UpdateTheme has run, no colour is known and the editor keeps its theme background.
    if (_bgColor != null)
    {
      // Reset first so the new colour replaces the previous override rather than stacking on it.
      _monaco.ResetThemeBackgroundColorAsync();
      _monaco.SetThemeBackgroundColorAsync(_bgColor.Value.ToHex());
    }
  }

  #endregion
}
