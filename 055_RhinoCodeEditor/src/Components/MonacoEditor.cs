/*
 * Adapts an asynchronous editor widget to the TextEditor base so a Code object can be edited,
 * searched, folded, debugged and completed in it. Every operation first awaits Yield, which waits
 * for the one-time setup started by the widget's EditorInitialized event and then reports whether
 * the editor can be used. Setup applies the options, loads the Code text and breakpoints, and only
 * then wires events and completion providers. Text and breakpoints flow both ways. Editor events
 * push into Code through UpdateCodeText and UpdateCodeBreakpointsAsync, while Code events are
 * moved to the UI thread and pulled into the editor through UpdateTextAsync and
 * UpdateBreakpointsAsync; each side unhooks its own handler while it writes, so a change does not
 * echo back. Dispose marks the editor not ready at once and tears down handlers, token sources and
 * the widget asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ed.Core;
using Ed.Core.Models;
using Ed.Eto;
using EtoForms = Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.UI;
using Diagnostic = Rhino.Runtime.Code.Diagnostics.Diagnostic;

namespace RhinoCodeEditor.Components
{
  public class MonacoEditor : TextEditor<Ed.Eto.Ed>
  {
    #region components

    /// <summary>
    /// Widget that every operation drives; the constructor creates it, and DisposeAsync disposes it
    /// after everything else that calls it has been torn down.
    /// </summary>
    protected readonly IEd m_ed;
    /// <summary>
    /// Last criteria shown by Find, starting as None; UpdateTextAsync shows them again each time it
    /// replaces the editor text.
    /// </summary>
    protected TextSearchCriteria m_criteria = TextSearchCriteria.None;
    /// <summary>
    /// Set by SetReadOnly before it waits for readiness; while true, UpdateCodeText never copies
    /// editor text into Code.
    /// </summary>
    protected bool m_isReadonly;
    /// <summary>
    /// The pull sources serve Code-to-editor updates and the push sources serve editor-to-Code
    /// updates; each event takes a fresh token, which the update checks after its awaits and stops
    /// on if it is cancelled.
    /// </summary>
    private readonly AutoTokenSource _pullTextTask = new();
    private readonly AutoTokenSource _pullBreakpointTask = new();
    private readonly AutoTokenSource _pushTextTask = new();
    private readonly AutoTokenSource _pushBreakpointTask = new();
    /// <summary>
    /// Completed by OnEditorInitialized with the final readiness, which releases every caller
    /// waiting in Yield.
    /// </summary>
    private readonly TaskCompletionSource<bool> _isInitd = new();
    /// <summary>
    /// Null until setup finishes, true once ready, false when the widget was already disposed at
    /// setup or Dispose has run.
    /// </summary>
    private bool? _isReady;
    /// <summary>
    /// True from the moment BeginSupport registers providers until EndSupport removes them;
    /// SetCompletion uses it to avoid registering or removing twice.
    /// </summary>
    private bool _hasProviders;

    public void ToggleDevMode()
    {
      m_ed.ShowDevTools();
    }

    /// <inheritdoc />
    public override Ed.Eto.Ed GetWidget()
    {
      // The cast holds because the constructor always creates m_ed as Ed.Eto.Ed.
      return (Ed.Eto.Ed)m_ed;
    }

    #endregion components

    #region operations

    #region TextEditor

    public override async Task Goto(TextPosition position)
    {
      // Same guard as in the operations below: wait for setup if it is still running, then do
      // nothing when the editor is not usable.
      if (!await Yield())
        return;
      // While UpdateTextAsync holds a pending PositionSetter, the target is stored in it and
      // applied after the new text is in place; moving the cursor now would be overwritten by that
      // restore.
      if (PositionSetter.CanSetPosition(position))
        return;
      await m_ed.SetAndRevealCursorPositionAsync(position.LineNumber, position.ColumnNumber);
    }

    public override async Task<TextPosition> GetPosition()
    {
      // A caller gets TextPosition.None when the editor never became ready.
      var pos = TextPosition.None;
      if (!await Yield())
        return pos;
      var (row, column) = await m_ed.GetCurrentPositionAsync();
      pos = new(row, column);
      return pos;
    }

    public override async Task<string> GetSelected()
    {
      var selected = string.Empty;
      if (!await Yield())
        return selected;
      selected = await m_ed.GetSelectedTextAsync();
      return selected;
    }

    public override async Task<string> CutSelected()
    {
      if (!await Yield())
        return string.Empty;
      // The selection is read before it is replaced with empty text, so the returned string is
      // what was removed.
      var selected = await m_ed.GetSelectedTextAsync();
      await m_ed.ReplaceSelectedTextAsync(string.Empty);
      return selected;
    }

    public override async Task ReplaceSelected(string text)
    {
      if (!await Yield())
        return;
      await m_ed.ReplaceSelectedTextAsync(text);
    }

    public override async Task SelectAll()
    {
      if (!await Yield())
        return;
      await m_ed.SelectAllTextAsync();
    }

    public override async Task TransformSelectedToCase(TextCasing casing)
    {
      if (!await Yield())
        return;

      // Any casing other than the six listed falls to default and leaves the selection unchanged.
      switch (casing)
      {
      case TextCasing.Upper:
        await m_ed.TransformSelectedToUpperCase();
        break;
      case TextCasing.Lower:
        await m_ed.TransformSelectedToLowerCase();
        break;
      case TextCasing.Title:
        await m_ed.TransformSelectedToTitleCase();
        break;
      case TextCasing.Snake:
        await m_ed.TransformSelectedToSnakeCase();
        break;
      case TextCasing.Camel:
        await m_ed.TransformSelectedToCamelCase();
        break;
      case TextCasing.Kebab:
        await m_ed.TransformSelectedToKebabCase();
        break;
      default:
        break;
      }
    }

    public override async Task Find(TextSearchCriteria criteria)
    {
      if (!await Yield())
        return;

      await m_ed.ShowMatchesAsync(criteria.SearchTerm, criteria.IsRegex, criteria.IsCaseSensitive);
      // Criteria are stored only after they were shown on a ready editor, so later text reloads
      // highlight the same search.
      m_criteria = criteria;
    }

    public override async Task ClearFind()
    {
      if (!await Yield())
        return;
      await m_ed.ClearFindMatchesAsync();
    }

    public override async Task SetReadOnly(bool readOnly)
    {
      // Stored before the readiness check, so UpdateCodeText honours it even if the widget never
      // initializes.
      m_isReadonly = readOnly;
      if (!await Yield())
        return;

      await m_ed.SetReadOnlyAsync(readOnly);
      if (readOnly)
      {
        // With no read-only background in the theme, the literal fallback colour string is sent
        // instead.
        var background = m_theme.BackgroundReadOnly?.ToHex() ?? "#0000";
        await m_ed.SetThemeBackgroundAsync(background);
      }
      else
      {
        await m_ed.ClearThemeBackgroundAsync();
      }
    }

    public override async Task Break(TextPosition position, bool active)
    {
      if (!await Yield())
        return;
      await m_ed.SetBreakAsync(position.LineNumber, active);
    }

    public override async Task ClearBreak()
    {
      if (!await Yield())
        return;
      await m_ed.ClearBreakAsync();
    }

    public override async Task Error(TextPosition position, string message, bool active)
    {
      if (!await Yield())
        return;
      await m_ed.SetErrorAsync(position.LineNumber, message, active);
    }

    public override async Task ClearError()
    {
      if (!await Yield())
        return;
      await m_ed.ClearErrorAsync();
    }

    public override async Task ToggleBreakpoint()
    {
      if (!await Yield())
        return;
      await m_ed.ToggleBreakpointAsync();
    }

    public override async Task ZoomIn()
    {
      if (!await Yield())
        return;
      await m_ed.FontZoomInAsync();
    }

    public override async Task ZoomOut()
    {
      if (!await Yield())
        return;
      await m_ed.FontZoomOutAsync();
    }

    public override async Task ZoomReset()
    {
      if (!await Yield())
        return;
      await m_ed.FontZoomResetAsync();
    }

    public override async Task FoldAll()
    {
      if (!await Yield())
        return;
      // Folding everything is done as a fold at level one.
      await m_ed.FoldLevel1Async();
    }

    public override async Task UnfoldAll()
    {
      if (!await Yield())
        return;
      await m_ed.UnfoldAllAsync();
    }

    public override async Task FoldLevel(int level)
    {
      if (!await Yield()) return;
      // Only level 1 maps to an editor call; any other level leaves folding unchanged.
      if (level == 1)
        await m_ed.FoldLevel1Async();
    }

    public override async Task UnfoldLevel(int level)
    {
      if (!await Yield())
        return;
      // The level is not used; every fold is opened.
      await m_ed.UnfoldAllAsync();
    }

    public override async Task FoldRegions()
    {
      if (!await Yield()) return;
      await m_ed.FoldAllMarkerRegionsAsync();
    }

    public override async Task UnfoldRegions()
    {
      if (!await Yield())
        return;
      await m_ed.UnfoldAllMarkerRegionsAsync();
    }

    /// <inheritdoc />
    protected override async Task FormatAsync(FormatOptions options, CancellationToken token)
    {
      if (!await Yield()) return;
      // Two masks that each carry only an indentation choice, used to detect a request that sets
      // spaces or tabs.
      var useSpaces = new FormatOptions { IndentWithSpaces = true };
      var useTabs = new FormatOptions { IndentWithSpaces = false };
      // When the options match either mask under FormatOptions' & operator, only indentation is
      // changed and the base formatter is skipped.
      if ((options & useSpaces) == useSpaces ||
          (options & useTabs) == useTabs)
      {
        // A null IndentWithSpaces is treated as spaces.
        await m_ed.SetInsertSpacesAsync(options.IndentWithSpaces ?? true);
        await m_ed.NormalizeIndentationAsync();
        return;
      }
      // Requests that carry no indentation choice go to the base formatter.
      await base.FormatAsync(options, token);
    }

    /// <inheritdoc />
    protected override async Task DiagnoseAsync(DiagnoseOptions options, CancellationToken token)
    {
      if (!await Yield()) return;
      await base.DiagnoseAsync(options, token);
    }

    /// <inheritdoc />
    protected override async Task SetAppearance(Appearance appearance)
    {
      if (!await Yield())
        return;
      // Dark appearance selects the dark theme and anything else the light one; the shown error is
      // cleared afterwards.
      await m_ed.SetThemeAsync(Appearance.Dark == appearance);
      await m_ed.ClearErrorAsync();
    }

    /// <inheritdoc />
    protected override async Task SetFont(Font font)
    {
      if (!await Yield())
        return;
      await SetMonacoFont(font);
    }

    /// <inheritdoc />
    protected override Task SetErrorColors()
    {
      // Error colours are left as they are; the method only returns a completed task.
      return Task.CompletedTask;
    }

    /// <inheritdoc />
    protected override async Task SetLineNumbers(bool linenumbers)
    {
      if (!await Yield())
        return;
      await m_ed.SetLineNumbersAsync(linenumbers);
    }

    /// <inheritdoc />
    protected override async Task SetWhiteSpaces(bool whitespaces)
    {
      if (!await Yield())
        return;
      await m_ed.SetWhitespacesAsync(whitespaces);
    }

    /// <inheritdoc />
    protected override async Task SetWhiteSpaceIndents(bool whitespaceIndents)
    {
      if (!await Yield())
        return;
      await m_ed.SetInsertSpacesAsync(whitespaceIndents);
    }

    /// <inheritdoc />
    protected override async Task SetMiniMap(bool minimap)
    {
      if (!await Yield())
        return;
      await m_ed.SetMinimapAsync(minimap);
      // The vertical scrollbar is hidden while the minimap is shown and shown while it is hidden,
      // the same pairing setup uses.
      await m_ed.SetVerticalScrollbarAsync(!minimap);
    }

    /// <inheritdoc />
    protected override async Task SetTabSize(int tabSize)
    {
      if (!await Yield())
        return;
      await m_ed.SetTabSizeAsync(tabSize);
    }

    /// <inheritdoc />
    protected override async Task SetRuler(int ruler)
    {
      if (!await Yield())
        return;
      // Sent as a one-element array, so exactly one ruler column is shown.
      await m_ed.SetRulersAsync(new[] { ruler });
    }

    /// <inheritdoc />
    protected override async Task SetIndentationGuides(bool indentGuides)
    {
      if (!await Yield())
        return;
      await m_ed.SetGuidesAsync(indentGuides);
    }

    /// <inheritdoc />
    protected override async Task SetCompletion(bool completion)
    {
      if (!await Yield())
        return;

      // Completion counts as on only while providers are registered; each toggle registers
      // or removes all providers, hover included.
      var hasSupport = _hasProviders;
      if (completion)
      {
        if (!hasSupport)
          await BeginSupport();
      }
      else
      {
        if (hasSupport)
          await EndSupport();
      }
    }

    /// <inheritdoc />
    protected override async Task CompleteOptionsChanged()
    {
      if (!await Yield())
        return;
      // A null WordBased counts as off here and a null Nested counts as on.
      await m_ed.SetWordBasedAutoCompleteAsync(m_options.CompleteOptions.WordBased ?? false);
      await m_ed.SetNestedAutoCompleteAsync(m_options.CompleteOptions.Nested ?? true);
    }

    /// <inheritdoc />
    protected override SupportRequest CreateSupportRequest()
    {
      // Runs through Invoke so the request captures the UI thread's SynchronizationContext even
      // when called from another thread.
      return EtoForms.Application.Instance.Invoke(() => SupportRequest.FromCurrentSynchronizationContext());
    }

    private Task SetBreakpointAt(int line, bool enabled)
    {
      // Active breakpoints get a normal marker and inactive ones a disabled marker, both on the
      // given line.
      if (enabled)
        return m_ed.SetBreakpointAsync(line);
      return m_ed.SetDisabledBreakpointAsync(line);
    }

    private async Task SetMonacoFont(Font font)
    {
      await m_ed.SetFontFamilyAsync(GetFontFamily(font));
      // The size is sent as a 16-bit integer.
      await m_ed.SetFontSizeAsync(Convert.ToInt16(font.Size));

      // A numeric weight is sent only on Mac, where GetFontFamily leaves the style out of the
      // family name.
      if (RhinoCode.TargetOS == TargetOS.Mac && TryGetFontWeight(font, out var weight))
      {
        await m_ed.SetFontWeigthAsync(weight.ToString());
      }
    }

    private static string GetFontFamily(Font font)
    {
      if (!font.IsStyled)
        return font.Family;

      // For example, family Consolas with style Bold gives "Consolas Bold" elsewhere and
      // "Consolas" on Mac; a Regular style adds nothing.
      var style = font.Style != "Regular" ? " " + font.Style : string.Empty;
      return font.Family + (RhinoCode.TargetOS == TargetOS.Mac ? string.Empty : style);
    }

    private static bool TryGetFontWeight(Font font, out int weight)
    {
      // 400 is the result for unstyled fonts and for styles that match no keyword below; the
      // method returns true in every case.
      weight = 400;
      if (!font.IsStyled)
        return true;

      var style = font.Style.ToLowerInvariant();
      var isExtra = style.Contains("extra") || style.Contains("ultra");
      // Order matters: black or heavy wins over bold, and bold over light. For example, "Extra
      // Bold" lowercases to "extra bold", which is extra and bold without semi, giving 800;
      // "SemiLight" gives 350; "UltraBlack" gives 950.
      if (style.Contains("black") || style.Contains("heavy"))
        weight = isExtra ? 950 : 900;
      else if (style.Contains("bold"))
        weight = style.Contains("semi") ? 600 : isExtra ? 800 : 700;
      else if (style.Contains("light"))
        weight = style.Contains("semi") ? 350 : isExtra ? 200 : 300;
      else if (style.Contains("thin") || style.Contains("hairline"))
        weight = 100;
      else if (style.Contains("medium"))
        weight = 500;
      return true;
    }

    #endregion TextEditor

    #region TextSupport

    protected async Task BeginSupport()
    {
      // Providers are registered only when a support object exists and it can complete or hover.
      if (!m_hasSupport)
        return;
      if (!(m_support.Capabilities.CanComplete || m_support.Capabilities.CanHover))
        return;

      // Support starts for this Code before any provider is registered, so the callbacks below can
      // use it.
      m_support.BeginSupport(Code);
      _hasProviders = true;

      if (m_support.Capabilities.CanComplete)
      {
        // Characters the support reports as completion triggers are passed with the provider.
        var triggers = m_support.GetCompletionTriggers().ToArray();
        await m_ed.RegisterExplicitCompletionsProviderAsync(GetCodeCompletionsAsync, triggers);
        await m_ed.RegisterCompletionResolverAsync(ResolveCodeCompletionAsync);
        await m_ed.RegisterSignatureProviderAsync(GetCodeSignatureAsync);
      }

      // Hover is registered independently, so a support that can only hover still gets a hover
      // provider.
      if (m_support.Capabilities.CanHover)
        await m_ed.RegisterHoverInfoProviderAsync(GetCodeHoverAsync);
    }

    protected async Task EndSupport()
    {
      // The flag is cleared before the awaits, so SetCompletion sees support as off while removal
      // is still running.
      _hasProviders = false;
      await m_ed.RemoveCompletionsProviderAsync();
      await m_ed.RemoveSignatureProviderAsync();
      await m_ed.RemoveHoverInfoProviderAsync();

      // Support is ended for this Code only when a support object exists.
      if (m_hasSupport)
        m_support.EndSupport(Code);
    }

    /// <summary>
    /// Get code completion options on offset
    /// </summary>
    /// <param name="offset">Value for 0-based offset of text caret position</param>
    /// <param name="isExplicit">Value indicating whether completion is invoked explicitly</param>
    /// <returns>Collection of completion options</returns>
    private async Task<CompletionItem[]> GetCodeCompletionsAsync(int offset, bool isExplicit)
    {
      // Editor text is copied into Code first, so completion runs on what is on screen; the token
      // None means this copy cannot be cancelled.
      await UpdateCodeText(CancellationToken.None);
      var completions = await CompleteAsync(offset, isExplicit);
      // An empty range is sent as null. Kind is sent as its enum name, which
      // ResolveCodeCompletionAsync parses back.
      var items = completions.Select(ci => new CompletionItem
                                           {
                                             Label = ci.Text,
                                             SortText = ci.SortText, FilterText = ci.FilterText,
                                             InsertText = ci.CommitText,
                                             Kind = ci.Kind.ToString(),
                                             Detail = ci.Detail, Documentation = ci.Description,
                                             Range = TextRange.Empty.Equals(ci.Range)
                                               ? null
                                               : new()
                                                 {
                                                   StartLineNumber = ci.Range.Start.LineNumber,
                                                   EndLineNumber = ci.Range.End.LineNumber,
                                                   StartColumn = ci.Range.Start.ColumnNumber,
                                                   EndColumn = ci.Range.End.ColumnNumber
                                                 }
                                           });
      return items.ToArray();
    }

    private async Task<CompletionItem> ResolveCodeCompletionAsync(int offset, CompletionItem item)
    {
      // Returns null, meaning nothing more to show, when detailed docs are off for this language
      // family, the item has no label, or its kind name does not parse.
      if (!RhinoCode.GetDetailedEditorDocs(Code.GetSyntaxLanguageSpec().Taxon.Family)
          || item == null
          || string.IsNullOrEmpty(item.Label)
          || !Enum.TryParse<CompletionKind>(item.Kind, out var kind))
      {
        return null;
      }

      var label = item.Label;
      // A missing sort, filter or insert text falls back to the label, and a missing detail or
      // documentation falls back to an empty string.
      var completion = new CompletionInfo(label, item.Detail ?? string.Empty, item.Documentation ?? string.Empty,
        item.SortText ?? label, item.FilterText ?? label, item.InsertText ?? label, kind);
      var resolved = await ResolveCompletionAsync(offset, completion);

      // When resolving changed neither detail nor description, null is returned.
      if (resolved.Detail == completion.Detail && resolved.Description == completion.Description)
      {
        return null;
      }

      // The reply carries only the label, kind and the resolved detail and documentation.
      return new()
             {
               Label = label,
               Kind = item.Kind,
               Detail = resolved.Detail,
               Documentation = resolved.Description
             };
    }

    /// <summary>
    /// Get code signature for offset
    /// </summary>
    /// <param name="offset">Value for 0-based offset of text caret position</param>
    private async Task<SignatureHelp> GetCodeSignatureAsync(int offset)
    {
      var sinfos = await CompleteSignatureAsync(offset);
      var signatures = new List<SignatureInformation>();

      foreach (var sinfo in sinfos)
      {
        List<SignatureParameterInformation> parameters;
        string description;

        // With detailed docs, each parameter keeps its own description and the signature keeps its
        // own; without them, each parameter shows the signature description and the signature
        // shows none.
        if (RhinoCode.GetDetailedEditorDocs(Code.GetSyntaxLanguageSpec().Taxon.Family))
        {
          parameters = sinfo.Parameters.Select(p => new SignatureParameterInformation
                                                    {
                                                      Documentation = p.Description,
                                                      Label = p.Name
                                                    }).ToList();
          description = sinfo.Description;
        }
        else
        {
          parameters =
            sinfo.Parameters.Select(p => new SignatureParameterInformation
                                         {
                                           Documentation = sinfo.Description,
                                           Label = p.Name
                                         }).ToList();
          var total = parameters.Count;
          // A signature with no parameters gets one blank parameter that carries the description.
          if (total == 0)
          {
            parameters.Add(new SignatureParameterInformation
                           {
                             Documentation = sinfo.Description,
                             Label = string.Empty
                           });
          }

          // Pads the list when the active index lies past the parameters. For example, total 2 and
          // ParameterIndex 4 give count 2, and the loop runs for i = 2, 1, 0, adding three blanks
          // for five entries in all.
          if (sinfo.ParameterIndex > total)
          {
            var count = sinfo.ParameterIndex - total;
            for (var i = count; i >= 0; i--)
            {
              parameters.Add(new SignatureParameterInformation
                             {
                               Documentation = sinfo.Description,
                               Label = string.Empty
                             });
            }
          }

          description = null;
        }

        signatures.Add(new SignatureInformation
                       {
                         ActiveParameter = sinfo.ParameterIndex,
                         Documentation = description,
                         Label = sinfo.Text,
                         Parameters = parameters.ToArray()
                       });
      }

      // The top-level active values are always 0; the real parameter index travels in each
      // signature's ActiveParameter.
      return new()
             {
               ActiveParameter = 0,
               ActiveSignature = 0,
               Signatures = signatures.ToArray()
             };
    }

    /// <summary>
    /// Get hover strings on offset
    /// </summary>
    /// <param name="offset">Value for 0-based offset of text caret position</param>
    /// <returns>Collection of strings</returns>
    private async Task<string[]> GetCodeHoverAsync(int offset)
    {
      // Returns no hover text until the editor is ready.
      if (!IsReady()) return Array.Empty<string>();
      var hovers = await HoverAsync(offset);
      var hovs = hovers.Select(ci => ci.Text);
      return hovs.ToArray();
    }

    #endregion TextSupport

    #endregion operations

    #region events

    #region Monaco

    private void BeginEditorEvents()
    {
      // Called once, during setup, after the text and breakpoints are loaded; the new-window
      // handler is attached only on Mac.
      m_ed.ContentChanged += OnEditorTextChanged;
      m_ed.BreakpointsChanged += OnEditorBreakpointsChanged;
      m_ed.ContextMenuRequested += OnEditorContextMenu;
      m_ed.ErrorMessageClicked += OnEditorErrorMessageClicked;
      m_ed.ErrorMessageCleared += OnEditorErrorMessageCleared;
      if (TargetOS.Mac == RhinoCode.TargetOS)
      {
        ((Ed.Eto.Ed)m_ed).OpenNewWindow += OnEditorOpenNewWindow;
      }
    }

    private void EndEditorEvents()
    {
      m_ed.ContentChanged -= OnEditorTextChanged;
      m_ed.BreakpointsChanged -= OnEditorBreakpointsChanged;
      m_ed.ContextMenuRequested -= OnEditorContextMenu;
      m_ed.ErrorMessageClicked -= OnEditorErrorMessageClicked;
      m_ed.ErrorMessageCleared -= OnEditorErrorMessageCleared;
      if (TargetOS.Mac == RhinoCode.TargetOS)
      {
        ((Ed.Eto.Ed)m_ed).OpenNewWindow -= OnEditorOpenNewWindow;
      }
    }

    /// <summary>
    /// Update Code.Text if editor text is different from Code.Text.
    /// Updates code break points.
    /// </summary>
    /// <param name="_1">editor</param>
    /// <param name="args">ContentChangedArgs</param>
    private async void OnEditorTextChanged(object _1, ContentChangedArgs args)
    {
      // The handler is async void, so failures are caught and logged here rather than escaping to
      // the event source.
      if (!IsReady()) return;

      try
      {
        // Each content change takes a new push-text token that UpdateCodeText checks after reading
        // the text.
        await UpdateCodeText(_pushTextTask.NextToken());
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error calling {nameof(OnEditorTextChanged)} | {e}");
      }
    }

    /// <summary>
    /// Update Code breakpoints if editor breakpoints are different from Code.Breakpoints
    /// </summary>
    /// <param name="_1">editor</param>
    /// <param name="args">BreakpointsChangedArgs</param>
    private async void OnEditorBreakpointsChanged(object _1, BreakpointsChangedArgs args)
    {
      if (!IsReady()) return;

      try
      {
        await UpdateCodeBreakpointsAsync(_pushBreakpointTask.NextToken());
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error calling {nameof(OnEditorBreakpointsChanged)} | {e}");
      }
    }

    /// <summary>
    /// Raises the context menu for the requested text range and location
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">ContextMenuArgs</param>
    private void OnEditorContextMenu(object sender, ContextMenuArgs e)
    {
      if (!IsReady()) return;
      // Builds the text range from the start and end line and character and passes the pointer
      // location alongside it.
      OnContextMenu(new(new(e.StartLine, e.StartCharacter, e.EndLine, e.EndCharacter), e.X, e.Y));
    }

    /// <summary>
    /// Invokes OnErrorClicked code
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">EventArgs</param>
    private void OnEditorErrorMessageClicked(object sender, EventArgs e)
    {
      if (!IsReady()) return;
      OnErrorClicked();
    }

    /// <summary>
    /// Invokes OnErrorCleared code
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">EventArgs</param>
    private void OnEditorErrorMessageCleared(object sender, EventArgs e)
    {
      if (!IsReady()) return;
      OnErrorCleared();
    }

    private void OnEditorOpenNewWindow(object sender, EtoForms.WebViewNewWindowEventArgs e)
    {
      // A missing Uri is passed on as an empty string.
      if (!IsReady()) return;
      (e.Uri?.ToString() ?? string.Empty).OpenUrl();
    }

    #endregion Monaco

    #region Code

    private void BeginCodeEvents()
    {
      // Also follows the breakpoints of the current debug controls; DebugControlsSet moves that
      // subscription when the controls are replaced.
      Code.Text.Changed += OnCodeTextChanged;
      Code.Diagnostics.Changed += OnCodeDiagnosticsChanged;
      Code.DebugControlsSet += OnCodeDebugControlsSet;
      SubscribeDebugControls(Code.DebugControls);
    }

    private void EndCodeEvents()
    {
      Code.Text.Changed -= OnCodeTextChanged;
      Code.Diagnostics.Changed -= OnCodeDiagnosticsChanged;
      // The breakpoint handler is removed from the current controls before the replacement handler
      // goes, so no later swap can reattach it.
      UnsubscribeDebugControls(Code.DebugControls);
      Code.DebugControlsSet -= OnCodeDebugControlsSet;
    }

    /// <summary>
    /// Update editor text with Code.Text
    /// </summary>
    /// <param name="code">Code</param>
    /// <param name="args">Code.TextChangedArgs</param>
    private void OnCodeTextChanged(Code code, Code.TextChangedArgs args)
    {
      // Marshals onto the UI thread; nothing happens when no Eto application exists. Readiness is
      // checked again inside because Dispose may run before the queued work does, and the update
      // task is started without being awaited.
      EtoForms.Application.Instance?.AsyncInvoke(() =>
      {
        if (IsReady()) UpdateTextAsync(code.Text, _pullTextTask.NextToken());
      });
    }

    /// <summary>
    /// Update editor diagnostics with Code.Diagnostics
    /// </summary>
    /// <param name="code">Code</param>
    private void OnCodeDiagnosticsChanged(Code code)
    {
      EtoForms.Application.Instance?.AsyncInvoke(() =>
      {
        // Queued like text changes and checked for readiness again when it runs.
        if (IsReady()) UpdateDiagnoseAsync(code.Diagnostics);
      });
    }

    /// <summary>
    /// Update editor breakpoints with Code.Breakpoints
    /// </summary>
    private void OnCodeBreakpointsChanged(DebugBreakpointSet breakpoints)
    {
      EtoForms.Application.Instance?.AsyncInvoke(() =>
      {
        // Each Code-side breakpoint change takes a new pull-breakpoint token for the editor
        // update.
        if (IsReady()) UpdateBreakpointsAsync(breakpoints, _pullBreakpointTask.NextToken());
      });
    }

    private void OnCodeDebugControlsSet(Code code, Code.DebugControlsSetEventArgs args)
    {
      if (!IsReady())
        return;
      // Moves the breakpoint handler from the previous controls to the new ones.
      UnsubscribeDebugControls(args.Previous);
      SubscribeDebugControls(Code.DebugControls);
    }

    private void SubscribeDebugControls(IDebugControls controls)
    {
      // Code without debug controls has no breakpoints to follow.
      if (controls == null) return;
      controls.Breakpoints.Changed += OnCodeBreakpointsChanged;
    }

    private void UnsubscribeDebugControls(IDebugControls controls)
    {
      if (controls == null) return;
      controls.Breakpoints.Changed -= OnCodeBreakpointsChanged;
    }

    #endregion Code

    #region TextEditor

    protected Task<bool> Yield()
    {
      // After setup the stored result returns at once; before it, callers wait on the setup task
      // and receive its result.
      if (_isReady.HasValue)
        return Task.FromResult(_isReady.Value);
      return _isInitd.Task;
    }

    protected bool IsReady()
    {
      // Synchronous check used by event handlers; false before setup finishes and after Dispose.
      return _isReady.HasValue && _isReady.Value;
    }

    #endregion TextEditor

    #endregion events

    #region tasks

    private async void OnEditorInitialized(object _1, EventArgs _2)
    {
      try
      {
        // Async void entry point for the widget event; failures during setup are logged rather
        // than thrown.
        await OnEditorInitialized();
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error calling {nameof(OnEditorInitialized)} | {e}");
      }
    }

    private async Task OnEditorInitialized()
    {
      RhinoCode.Logger.Debug($"Begin init monaco for {Code.Title}");
      // A widget disposed before its initialized event arrives is marked not ready and gets no
      // setup.
      if (m_ed is { IsDisposed: false })
      {
        if (m_theme.Font is { } font)
          await SetMonacoFont(font);

        // A null minimap setting counts as off, so the vertical scrollbar is shown.
        var minimap = m_options.MiniMap ?? false;
        await m_ed.SetMinimapAsync(minimap);
        await m_ed.SetVerticalScrollbarSizeAsync(8);
        await m_ed.SetHorizontalScrollbarSizeAsync(8);
        await m_ed.SetVerticalScrollbarAsync(!minimap);
        await m_ed.SetHorizontalScrollbarAsync(true);

        // Unlike CompleteOptionsChanged, a null WordBased turns word completion on here; a null
        // Nested turns nested completion on in both.
        if (m_options.CompleteOptions.WordBased ?? true)
          await m_ed.SetWordBasedAutoCompleteAsync(true);
        if (m_options.CompleteOptions.Nested ?? true)
          await m_ed.SetNestedAutoCompleteAsync(true);

        await m_ed.SetWhitespacesAsync(m_options.WhiteSpaces ?? false);
        await m_ed.SetGuidesAsync(m_options.IndentationGuides ?? false);
        if (m_options.Ruler is { } ruler)
          await m_ed.SetRulersAsync(new[] { ruler });
        // Code text is loaded before marker regions are folded, so the folding applies to that
        // text.
        await m_ed.SetTextAsync(Code.Text);
        await m_ed.FoldAllMarkerRegionsAsync();

        if (Code.HasDebugControls)
        {
          // Breakpoints that refer to this Code are drawn with their enabled state before any
          // breakpoint event is wired.
          foreach (var breakpoint in Code.DebugControls.Breakpoints.WhereReferences(Code))
          {
            await SetBreakpointAt(breakpoint.Reference.Position.LineNumber, breakpoint.IsActive);
          }
        }

        // Only the first successful setup wires events and providers; handlers that fire before
        // _isReady turns true see IsReady as false and return.
        if (_isReady == null)
        {
          BeginCodeEvents();
          BeginEditorEvents();

          if (m_options.Completion ?? true)
            await BeginSupport();
          // Using ??= keeps the false that Dispose writes if it ran during the awaits above.
          _isReady ??= true;
        }
      }
      else
      {
        _isReady = false;
      }

      // Releases every Yield caller with the final readiness.
      _isInitd.SetResult(_isReady.Value);
      m_ed.SetFocus();
      RhinoCode.Logger.Debug($"Monaco initialized for {Code.Title}");
    }

    /// <summary>
    /// Update Editor text with code text if has IText
    /// </summary>
    /// <param name="text">Code IText</param>
    /// <param name="token">CancellationToken</param>
    private async Task UpdateTextAsync(string text, CancellationToken token)
    {
      // Saves the cursor in the shared pending setter, or reuses one that is already pending.
      var pos = await PositionSetter.CreateAsync(m_ed);
      // Returning here leaves the setter pending, so the next update restores the first saved
      // position.
      if (token.IsCancellationRequested)
        return;
      // Content-changed events are suspended so loading Code text does not fire
      // OnEditorTextChanged and push the same text back into Code.
      await m_ed.SuspendContentChanged();
      await m_ed.SetTextAsync(text);
      // Replacing the text drops the search highlights, so the stored criteria are shown again.
      await m_ed.ShowMatchesAsync(m_criteria.SearchTerm, m_criteria.IsRegex, m_criteria.IsCaseSensitive);
      await m_ed.ResumeContentChanged();
      // Restores the saved cursor, or a Goto target stored meanwhile, and clears the pending
      // setter.
      await pos.Set(m_ed);
    }

    /// <summary>
    /// Update code text
    /// </summary>
    private async Task UpdateCodeText(CancellationToken token)
    {
      // A read-only editor never writes into Code.
      if (m_isReadonly) return;
      var text = await m_ed.GetTextAsync();
      if (token.IsCancellationRequested)
        return;
      // The Code handler is removed while setting the text, so this write is not queued back into
      // the editor.
      Code.Text.Changed -= OnCodeTextChanged;
      var change = Code.Text.Set(text);
      Code.Text.Changed += OnCodeTextChanged;

      // When Code changed the text while accepting it, the changed text is sent back so both sides
      // match.
      if (change.Transformed)
      {
        await m_ed.SetTextAsync(Code.Text);
        if (token.IsCancellationRequested)
          return;
      }

      // Breakpoints are copied from the editor after the text, with the same token.
      await UpdateCodeBreakpointsAsync(token);
    }

    /// <summary>
    /// Update code breakpoints with editor breakpoints
    /// </summary>
    /// <param name="token">CancellationToken</param>
    private async Task UpdateCodeBreakpointsAsync(CancellationToken token)
    {
      // Without debug controls there is nowhere to store breakpoints.
      if (!Code.HasDebugControls) return;
      RhinoCode.Logger.Debug($"Updating breakpoints on code {Code}");

      var breakpoints = new List<CodeReferenceBreakpoint>();
      // Each editor breakpoint arrives as a line number and an enabled flag.
      var codebps = (await m_ed.GetBreakpointsAsync()).ToArray();
      if (token.IsCancellationRequested)
        return;
      foreach (var (lineNumber, enabled) in codebps)
      {
        breakpoints.Add(new(Code, lineNumber, enabled));
      }

      // Code's references are replaced as a whole while its handler is off, so the change does not
      // return to the editor.
      Code.DebugControls.Breakpoints.Changed -= OnCodeBreakpointsChanged;
      Code.DebugControls.Breakpoints.ReplaceReferences(Code, breakpoints);
      Code.DebugControls.Breakpoints.Changed += OnCodeBreakpointsChanged;
    }

    private async Task UpdateBreakpointsAsync(IEnumerable<DebugBreakpoint> breakpoints, CancellationToken token)
    {
      RhinoCode.Logger.Debug($"Updating breakpoints on editor of {Code}");

      // Reconciles by line. For example, editor breakpoints {3 enabled, 7 enabled} against code {3
      // inactive, 9 active} set 3 to disabled, clear 7 and add 9 as enabled.
      var references = breakpoints.WhereReferences(Code).ToList();
      var codebps = (await m_ed.GetBreakpointsAsync()).ToArray();
      if (token.IsCancellationRequested)
        return;

      // The editor handler is off while markers change, so these edits are not copied back into
      // Code.
      m_ed.BreakpointsChanged -= OnEditorBreakpointsChanged;

      foreach (var (lineNumber, enabled) in codebps)
      {
        var breakpoint = references.FirstOrDefault(b => b.Reference.References(lineNumber));
        if (breakpoint != null)
        {
          // A matching line is redrawn only when its state differs, and the match is removed so it
          // is not added again below.
          if (breakpoint.IsActive != enabled)
            await SetBreakpointAt(lineNumber, breakpoint.IsActive);
          references.Remove(breakpoint);
        }
        else
        {
          await m_ed.ClearBreakpointAsync(lineNumber);
        }
      }

      // Code breakpoints left unmatched have no marker in the editor yet and are added.
      foreach (var breakpoint in references)
      {
        await SetBreakpointAt(breakpoint.Reference.Position.LineNumber, breakpoint.IsActive);
      }

      m_ed.BreakpointsChanged += OnEditorBreakpointsChanged;
    }

    /// <summary>
    /// Show error and warnings on editor gutter for diagnostics with references
    /// </summary>
    /// <param name="diagnostics">Collection of diagnostics</param>
    private async Task UpdateDiagnoseAsync(IEnumerable<Diagnostic> diagnostics)
    {
      // Runs on the UI thread and only when ready. Diagnostics need a reference and must match the
      // diagnose options; each is marked on one line from its column to three columns further, so
      // column 5 spans 5 to 8.
      await EtoForms.Application.Instance.InvokeAsync(async () =>
      {
        if (IsReady())
          await m_ed.SetDiagnosticsAsync(diagnostics
            .Where(d => d.HasReference && d.Matches(m_options.DiagnoseOptions))
            .Select(d => (d.Message, d.Severity,
              d.Reference.Position.LineNumber, d.Reference.Position.ColumnNumber,
              d.Reference.Position.LineNumber, d.Reference.Position.ColumnNumber + 3)).ToList());
      });
    }

    #endregion tasks

    #region core

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Marked not ready first, so queued handlers and later Yield callers stop at once.
        _isReady = false;
        m_ed.EditorInitialized -= OnEditorInitialized;
        // Teardown is started without being awaited; the base dispose runs right after.
        _ = DisposeAsync();
      }

      base.Dispose(disposing);
    }

    private async Task DisposeAsync()
    {
      // Returns at once because _isReady is already false. Providers go first, then event handlers
      // and token sources, and the widget is disposed last because the earlier steps still call
      // it.
      await Yield();
      await EndSupport();
      EndEditorEvents();
      EndCodeEvents();
      _pullTextTask.Dispose();
      _pullBreakpointTask.Dispose();
      _pushTextTask.Dispose();
      _pushBreakpointTask.Dispose();
      ((IDisposable)m_ed).Dispose();
      RhinoCode.Logger.Debug("Disposed monaco...");
    }

    public MonacoEditor(Code code, EditorOptions options, EditorTheme theme) : base(code, options, theme)
    {
      // Only startup settings go into the widget options; everything else is applied in
      // OnEditorInitialized once the widget raises EditorInitialized.
      var language = code.GetSyntaxLanguageSpec();

      var edoptions = new EdOptions(language.Taxon.Family, code.Text);
      // Breakpoint support is enabled only for languages that can trace.
      if (code.Language.Capabilities.CanTrace)
        edoptions.SetBreakpointSupport();
      if (code.HasStorage && code.Storage.IsReadOnly)
        edoptions.SetReadOnly();
      // A null WhiteSpaceIndent keeps space indentation; tabs are set only when it is explicitly
      // false.
      if (!(options.WhiteSpaceIndent ?? true))
        edoptions.SetTabIndents();
      if (options.TabSize is { } tabsize)
        edoptions.SetTabSize(tabsize);
      if (theme.Appearance is { } appearance && appearance == Appearance.Dark)
        edoptions.SetDarkMode();
      if (theme.Font is { } font)
        edoptions.SetFont(font.Family, font.Size);
      m_ed = new Ed.Eto.Ed(edoptions);
      m_ed.EditorInitialized += OnEditorInitialized;
    }

    #endregion core

    #region types

    /// <summary>
    /// Holds one pending cursor position while UpdateTextAsync replaces the text. Goto writes into
    /// it instead of moving the cursor, and Set applies the position and clears it.
    /// </summary>
    protected class PositionSetter
    {
      /// <summary>
      /// Static, so a single pending position is shared by every editor instance.
      /// </summary>
      private static PositionSetter s_current;

      /// <summary>
      /// Line and column default to 1.
      /// </summary>
      protected int m_lno = 1;
      protected int m_cno = 1;

      public static async Task<PositionSetter> CreateAsync(IEd monaco)
      {
        // A setter that is already pending is reused, which keeps the first captured position
        // across overlapping updates.
        if (s_current == null)
        {
          var (line, column) = await monaco.GetCurrentPositionAsync();
          s_current = new PositionSetter
                      {
                        m_lno = line,
                        m_cno = column
                      };
        }

        return s_current;
      }

      public static bool CanSetPosition(TextPosition position)
      {
        // With nothing pending, the caller moves the cursor itself.
        if (s_current == null)
          return false;

        s_current.m_lno = position.LineNumber;
        s_current.m_cno = position.ColumnNumber;
        return true;
      }

      public async Task Set(IEd monaco)
      {
        await monaco.SetAndRevealCursorPositionAsync(m_lno, m_cno);
        // Clearing the shared field ends the pending state, so later Goto calls move the cursor
        // directly.
        s_current = null;
      }
    }

    #endregion types
  }
}
