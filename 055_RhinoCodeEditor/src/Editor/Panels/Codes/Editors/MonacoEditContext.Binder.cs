using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization.Json;

namespace RhinoCodeEditor.Editor.Panels.Codes.Editors;

partial class MonacoEditContext
{
  /// <summary>
  /// Setting Code.Text may transform the text; when it does, the transformed text is written back
  /// to the widget. That write raises ContentChanged without a skip, so UpdateCodeText runs once
  /// more, but by then the text no longer changes.
  /// </summary>
  private async Task UpdateCodeText(CancellationToken token)
  {
    // In readonly mode we don't want to sync the text changes, since these are not caused by the local editor
    if (_isReadonly)
      return;

    var text = await _monaco.GetTextAsync();

    // We want to skip the OnCodeTextChange event that is fired when we update the code
    // This is needed since the hash of the code text is not up-to-date before the text change is issued
    Interlocked.Increment(ref _skipPullTextFromCode);
    if (Code.Text.Set(text).Transformed)
      await _monaco.SetTextAsync(Code.Text);
    await UpdateCodeBreakpointsAsync(token);
  }

  private async Task UpdateCodeBreakpointsAsync(CancellationToken token)
  {
    if (Code.HasDebugControls)
    {
      RhinoCode.Logger.Debug($"Updating breakpoints on code {Code}");
      var breakpoints = new List<CodeReferenceBreakpoint>();
      foreach (var (position, isActive) in await _monaco.GetBreakpointsAsync())
        breakpoints.Add(new CodeReferenceBreakpoint(Code, position, isActive));
      // A newer breakpoint push has begun, so this stale list is dropped before the skip counter
      // moves.
      if (token.IsCancellationRequested)
        return;
      Interlocked.Increment(ref _skipPullBreakpointsFromCode);
      Code.DebugControls.Breakpoints.ReplaceReferences(Code, breakpoints);
    }
  }

  /// <summary>
  /// The editor is written to directly and the code keeps its text. Breakpoints are then pushed
  /// back, because the lines they sit on may have moved.
  /// </summary>
  private async Task UpdateTextAsync(string text, CancellationToken token)
  {
    // We want to skip the OnEditorTextChange event that is fired when we update the editor
    Interlocked.Increment(ref _skipPushTextToCode);
    await _monaco.SetTextAsync(text);
    await UpdateCodeBreakpointsAsync(token);
  }

  /// <summary>
  /// Editor breakpoints are matched against the code references. Matches with a different state are
  /// toggled, unmatched editor breakpoints are cleared, and references left over are added as new
  /// ones.
  /// </summary>
  private async Task UpdateBreakpointsAsync(IEnumerable<DebugBreakpoint> breakpoints, CancellationToken token)
  {
    RhinoCode.Logger.Debug($"Updating breakpoints on editor of {Code}");
    var references = breakpoints.WhereReferences(Code).ToList();
    foreach (var (position, isActive) in await _monaco.GetBreakpointsAsync())
    {
      if (token.IsCancellationRequested)
        return;

      var pos = new TextPosition(position);
      var reference = references.FirstOrDefault(b => b.Reference.References(pos));

      if (reference is not null)
      {
        // Don't update the editor if the breakpoint has the same state
        if (reference.IsActive != isActive)
        {
          // One skip is counted for each BreakpointsChanged that this call will raise in the
          // editor.
          Interlocked.Increment(ref _skipPushBreakpointsToCode);
          SetBreakpointAt(position, reference.IsActive);
        }
        // Removing the match means each reference pairs with at most one editor breakpoint and
        // never lands in the add loop below.
        references.Remove(reference);
      }
      else
        await _monaco.ClearBreakpointAsync(position);
    }

    // Adds breakpoints that had no reference on previous coderefs
    foreach (var reference in references)
    {
      if (token.IsCancellationRequested)
        return;

      Interlocked.Increment(ref _skipPushBreakpointsToCode);
      SetBreakpointAt(reference.Reference.Position.LineNumber, reference.IsActive);
    }
  }

  private async Task UpdateDiagnoseAsync(IEnumerable<Diagnostic> diagnostics)
  {
    // Requires Eto invoke
    await Eto.Forms.Application.Instance.InvokeAsync(async () =>
    {
      await _monaco.ClearDiagnosticsAsync();
      // Each diagnostic shows as a span three columns wide starting at its position, for example
      // line 5, columns 10 to 13.
      await _monaco.AddDiagnosticsAsync(diagnostics
        .Where(d => d.HasReference && d.Matches(m_options.DiagnoseOptions))
        .Select(d => (
          d.Message,
          d.Severity,
          d.Reference.Position.LineNumber,
          d.Reference.Position.ColumnNumber,
          d.Reference.Position.LineNumber,
          d.Reference.Position.ColumnNumber + 3))
        .ToList(), true);
    });
  }

  private void SetMonacoFont(Font font)
  {
    _monaco.FontFamily = GetFontFamily(font);
    // Convert.ToInt16 rounds fractional sizes to even, so 10.5 becomes 10.
    _monaco.FontSize = Convert.ToInt16(font.Size);

    // On Mac, Monaco seems to only accept font weights for font style
    if (RhinoCode.TargetOS == TargetOS.Mac && TryGetFontWeight(font, out var weight))
      _monaco.FontWeight = weight;
  }

  private void SetBreakpointAt(int line, bool enabled)
  {
    // The widget calls are not awaited.
    if (enabled)
      _monaco.SetBreakpointAsync(line);
    else
      _monaco.SetDisabledBreakpointAsync(line);
  }

  /// <summary>
  /// On Mac, monaco will conjoin the font family and the style to build up the final font at runtime.
  /// Adding the style to the family name will force a fallback to Times New Roman.
  /// On Windows, monaco doesn't support the full font family name like 'Consolas Black Italic',
  /// we need to join it with space character. Weirdly it's does not fallback to Times New Roman
  /// if the style is unsupported, for instance 'Consolas Italic' will work as intended.
  /// </summary>
  private static string GetFontFamily(Font font) =>
    !font.IsStyled
      ? font.Family
      : font.Family + (RhinoCode.TargetOS == TargetOS.Mac ? string.Empty : $" {font.Style}");

  /// <summary>
  /// On all platforms, Monaco supports all 11 standards weights, however, on Mac,
  /// the FontWeight targets the CSS font-weight property, and requires the font names
  /// to pass as the CSS equal too. Since we don't know all macOS font names on earth,
  /// and Monaco might support more than all 11, we make this default based on the font style names.
  /// </summary>
  private static bool TryGetFontWeight(Font font, out int weight)
  {
    // The default font weight is 400, so return default if unstyled or invalid.
    if (!font.IsStyled)
    {
      weight = 400;
      return true;
    }

    var style = font.Style.ToLowerInvariant();
    var isExtra = style.Contains("extra") || style.Contains("ultra");

    if (style.Contains("black") || style.Contains("heavy"))
    {
      weight = isExtra ? 950 : 900;
      return true;
    }

    if (style.Contains("bold"))
    {
      // The order matters: "semibold" gives 600, "extrabold" or "ultrabold" 800, and plain "bold"
      // 700. "Black" and "heavy" are tested first, so "Bold Black" gives 900.
      weight = style.Contains("semi") ? 600 : isExtra ? 800 : 700;
      return true;
    }

    if (style.Contains("light"))
    {
      // "Semilight" gives 350, "extralight" 200, and plain "light" 300.
      weight = style.Contains("semi") ? 350 : isExtra ? 200 : 300;
      return true;
    }

    if (style.Contains("thin") || style.Contains("hairline"))
    {
      // You won't find any below 100 in the css3 spec, but so they say...
      weight = 100;
      return true;
    }

    if (style.Contains("medium"))
    {
      weight = 500;
      return true;
    }

    // Unrecognized styles fall back to 400, so this always returns true.
    weight = 400;
    return true;
  }

  public void ToggleDevMode() => _monaco.ShowDevTools();
}
