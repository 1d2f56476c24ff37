/*
 * Keeps a Monaco editor and a Code object in step in both directions and wires language support
 * into the editor. Editor events push text and breakpoints into Code through the update methods.
 * Code events pull text, diagnostics and breakpoints back into the editor on the Eto UI thread.
 * Four skip counters stop changes from echoing back: an update that will raise an event on the
 * other side first increments the matching counter, and that handler consumes one count and
 * returns. Nothing is subscribed until OnEditorInitialized has loaded the text, and callers wait
 * on Yield until readiness is settled.
 */
using Ed.Common;
using Ed.Eto;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Identity;
using Rhino.Runtime.Code.Languages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Panels.Codes.Editors;

partial class MonacoEditContext
{
  #region Editor Events

  /// <summary>
  /// Attached only at the end of initialization, after the initial text and breakpoints are loaded,
  /// so those loads are not pushed back into Code.
  /// </summary>
  private void BeginEditorEvents()
  {
    _monaco.ContentChanged += OnEditorTextChanged;
    _monaco.BreakpointsChanged += OnEditorBreakpointsChanged;
    _monaco.ContextMenu += OnEditorContextMenu;
    _monaco.ErrMsgClicked += OnEditorErrorMessageClicked;
  }

  private void EndEditorEvents()
  {
    _monaco.ContentChanged -= OnEditorTextChanged;
    _monaco.BreakpointsChanged -= OnEditorBreakpointsChanged;
    _monaco.ContextMenu -= OnEditorContextMenu;
    _monaco.ErrMsgClicked -= OnEditorErrorMessageClicked;
  }

  #endregion Editor Events

  #region Code Events

  /// <summary>
  /// Also subscribes to the current debug controls' breakpoint set, and to DebugControlsSet so that
  /// subscription moves to new controls when they are replaced.
  /// </summary>
  private void BeginCodeEvents()
  {
    Code.Text.Changed += OnCodeTextChanged;
    Code.Diagnostics.Changed += OnCodeDiagnosticsChanged;
    Code.DebugControlsSet += OnCodeDebugControlsSet;
    SubscribeDebugControls(Code.DebugControls);
  }

  private void EndCodeEvents()
  {
    Code.Text.Changed -= OnCodeTextChanged;
    Code.Diagnostics.Changed -= OnCodeDiagnosticsChanged;
    UnsubscribeDebugControls(Code.DebugControls);
    Code.DebugControlsSet -= OnCodeDebugControlsSet;
  }

  /// <summary>
  /// Push path from editor to Code. A positive _skipPushTextToCode means this change came from
  /// UpdateTextAsync writing Code's text into the editor, so one count is consumed and nothing is
  /// pushed back. Exceptions are caught and logged because an async void method has no caller that
  /// could observe them.
  /// </summary>
  private async void OnEditorTextChanged(object _1, ContentChangedEventArgs args)
  {
    if (_skipPushTextToCode > 0)
    {
      Interlocked.Decrement(ref _skipPushTextToCode);
      return;
    }

    try
    {
      await UpdateCodeText(_pushTextTask.NextToken());
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error($"Error calling {nameof(OnEditorTextChanged)} | {e}");
    }
  }

  /// <summary>
  /// Counts raised before SetBreakpointAt in UpdateBreakpointsAsync are consumed here. Any other
  /// change rebuilds Code's breakpoint references from the editor.
  /// </summary>
  private async void OnEditorBreakpointsChanged(object _1, BreakpointsChangedEventArgs args)
  {
    if (_skipPushBreakpointsToCode > 0)
    {
      Interlocked.Decrement(ref _skipPushBreakpointsToCode);
      return;
    }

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
  /// Pull path from Code to editor. UpdateCodeText raises _skipPullTextFromCode before it sets
  /// Code's text, so its own change is dropped here. Other changes are marshalled to the UI thread,
  /// and nothing happens when there is no Eto application instance.
  /// </summary>
  private void OnCodeTextChanged(Rhino.Runtime.Code.Code code, Rhino.Runtime.Code.Code.TextChangedArgs args)
  {
    // Skip processing the text change, since these are fired when we set the editor text
    if (_skipPullTextFromCode > 0)
    {
      Interlocked.Decrement(ref _skipPullTextFromCode);
      return;
    }

    Eto.Forms.Application.Instance?.InvokeAsync(() =>
      UpdateTextAsync(code.Text, _pullTextTask.NextToken()));
  }

  private void OnCodeDiagnosticsChanged(Rhino.Runtime.Code.Code code)
  {
    Eto.Forms.Application.Instance?.InvokeAsync(() => UpdateDiagnoseAsync(code.Diagnostics));
  }

  /// <summary>
  /// Drops one count for each replacement made by UpdateCodeBreakpointsAsync, so breakpoints the
  /// editor just wrote into Code are not applied to the editor again.
  /// </summary>
  private void OnCodeBreakpointsChanged(DebugBreakpointSet breakpoints)
  {
    if (_skipPullBreakpointsFromCode > 0)
    {
      Interlocked.Decrement(ref _skipPullBreakpointsFromCode);
      return;
    }

    Eto.Forms.Application.Instance?.InvokeAsync(() =>
      UpdateBreakpointsAsync(breakpoints, _pullBreakpointTask.NextToken()));
  }

  /// <summary>
  /// The previous controls come from the event args because Code.DebugControls already holds the
  /// new ones.
  /// </summary>
  private void OnCodeDebugControlsSet(Rhino.Runtime.Code.Code code, Rhino.Runtime.Code.Code.DebugControlsSetEventArgs args)
  {
    UnsubscribeDebugControls(args.Previous);
    SubscribeDebugControls(Code.DebugControls);
  }

  private void SubscribeDebugControls(Rhino.Runtime.Code.Execution.Debugging.IDebugControls controls)
  {
    if (controls is null)
      return;
    controls.Breakpoints.Changed += OnCodeBreakpointsChanged;
  }

  private void UnsubscribeDebugControls(Rhino.Runtime.Code.Execution.Debugging.IDebugControls controls)
  {
    if (controls is null)
      return;
    controls.Breakpoints.Changed -= OnCodeBreakpointsChanged;
  }

  #endregion Code Events

  #region Events

  /// <summary>
  /// Converts Monaco's start and end line and character into a TextRange and forwards it with the
  /// click's coordinates.
  /// </summary>
  private void OnEditorContextMenu(object sender, ContextMenuEventArgs e)
  {
    OnContextMenu(new EditorContextMenuEventArgs(
      new TextRange(e.StartLine, e.StartCharacter, e.EndLine, e.EndCharacter), e.X, e.Y));
  }

  private void OnEditorErrorMessageClicked(object sender, ErrMsgClickedEventArgs e)
  {
    OnErrorExpanded(new EditorContextErrorExpandedArgs(
      new TextPosition(e.Info.Item1), e.Info.Item2));
  }

  /// <summary>
  /// Every editor operation awaits this first. While readiness is unset, it waits for
  /// initialization to finish; once readiness is set, it returns at once. A false result, caused by
  /// disposal or a missing editor, makes callers skip their work.
  /// </summary>
  private Task<bool> Yield() => _isReady is null ? _isInitd.Task : Task.FromResult(_isReady.Value);

  #endregion Events

  private async void OnEditorInitialized(object _1, EventArgs _2)
  {
    try
    {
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

    // A null or disposed editor leaves readiness false and skips all setup, but _isInitd is still
    // completed so that waiting callers are released.
    if (_monaco is not null && !_monaco.IsDisposed)
    {
      var font = m_theme.Font.Value;
      SetMonacoFont(font);

      var minimap = m_options.MiniMap ?? false;
      _monaco.MinimapEnabled = minimap;
      _monaco.VerticalScrollbarEnabled = !minimap;
      _monaco.WhitespaceVisible = m_options.WhiteSpaces ?? false;
      await _monaco.SetIndentationGuidesVisibleAsync(m_options.IndentationGuides ?? false);

      // Text is set before any editor events are attached, so this load raises no push into Code
      // and needs no skip count.
      await _monaco.SetTextAsync(Code.Text);
      await _monaco.FoldAllMarkerRegionsAsync();
      if (Code.HasDebugControls)
        await UpdateBreakpointsAsync(Code.DebugControls.Breakpoints, _pullBreakpointTask.NextToken());

      // Skipped when disposed meanwhile, so nothing is attached after teardown.
      if (_isReady == null)
      {
        BeginCodeEvents();
        BeginEditorEvents();
        if (m_options.Completion ?? true)
          BeginCompletions();
        else
          _completionsEnded = true;

        // Readiness is set only after the handlers and completions are in place, so no queued caller
        // runs against a half-set-up editor; it stays false if disposed meanwhile.
        _isReady ??= true;
      }
    }
    else
      _isReady = false;

    // Completing this releases every Yield that started before readiness was known.
    _isInitd.SetResult(_isReady.Value);
    _monaco.Focus();

    RhinoCode.Logger.Debug($"Monaco initialized for {Code.Title}");
  }

  #region Code Support

  /// <summary>
  /// Registers only what the language support can do: completion brings completion and signature
  /// help, and hover brings hover. BeginSupport runs when at least one of them is available. Every
  /// trigger character is marked as non-default.
  /// </summary>
  private void BeginCompletions()
  {
    if (m_hasSupport &&
      (m_support.Capabilities.CanComplete || m_support.Capabilities.CanHover))
    {
      if (m_support.Capabilities.CanComplete)
      {
        var triggers = m_support.GetCompletionTriggers()
          .Select(ct => (ct, isDefault: false))
          .ToList();

        _monaco.RegisterProvideCompletionsAsync(
          GetCodeCompletionsAsync,
          EmptyResolveCompletionAsync,
          triggers);

        _monaco.RegisterProvideSignatureHelpAsync2(GetCodeSignatureAsync);
      }

      if (m_support.Capabilities.CanHover)
      {
        _monaco.RegisterProvideHoverInfoAsync(GetCodeHoverAsync);
      }

      m_support.BeginSupport(Code);
    }
  }

  /// <summary>
  /// Switches completion off by registering providers that return empty results and have no trigger
  /// characters, then ends language support if there is any.
  /// </summary>
  private void EndCompletions()
  {
    _monaco.RegisterProvideCompletionsAsync(
      EmptyCodeCompletionAsync,
      EmptyResolveCompletionAsync,
      new List<(char, bool)>());

    _monaco.RegisterProvideSignatureHelpAsync2(EmptyCodeSignatureAsync);

    _monaco.RegisterProvideHoverInfoAsync(EmptyCodeHoverAsync);

    if (m_hasSupport)
      m_support.EndSupport(Code);
  }

  /// <summary>
  /// Only the position argument is used. An empty TextRange maps to a null range rather than to a
  /// zero-width one.
  /// </summary>
  private async Task<List<CompletionItem>> GetCodeCompletionsAsync(string _1, int position, int _2, int _3, char _4)
  {
    // Hack: makes sure the intellisense is avaiable when we need it...
    await Task.Delay(10);

    var code_cs = await CompleteAsync(position);
    var completions = code_cs.Select(ci => new CompletionItem
    {
      label = ci.Text,
      sortText = ci.SortText,
      filterText = ci.FilterText,
      insertText = ci.CommitText,
      kind = ci.Kind.ToString(),
      range = ci.Range.Equals(TextRange.Empty) ? null : new Ed.Common.Range
      {
        startLineNumber = ci.Range.Start.LineNumber,
        endLineNumber = ci.Range.End.LineNumber,
        startColumn = ci.Range.Start.ColumnNumber,
        endColumn = ci.Range.End.ColumnNumber
      },
      detail = ci.Detail,
      documentation = ci.Description
    });
    return [.. completions];
  }

  /// <summary>
  /// Each signature gets one entry per parameter, paired with the signature description. With no
  /// parameters, one blank entry is added. When ParameterIndex exceeds the parameter count, more
  /// blank entries are appended: with one parameter and ParameterIndex 3, the loop runs for i = 2,
  /// 1, 0 and adds three entries, giving four.
  /// </summary>
  private async Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)> GetCodeSignatureAsync(string _1, int position)
  {
    var signature_cs = await CompleteSignatureAsync(position);
    var signatures = new List<(int, string, string, IList<(string, string)>)>();
    foreach (var sinfo in signature_cs)
    {
      var parameters = sinfo.Parameters
        .Select(p => (sinfo.Description, p.Name))
        .ToList();
      var paramcount = parameters.Count;
      if (paramcount == 0)
        parameters.Add((sinfo.Description, string.Empty));
      if (sinfo.ParameterIndex > paramcount)
      {
        for (var i = sinfo.ParameterIndex - paramcount; i >= 0; i--)
          parameters.Add((sinfo.Description, string.Empty));
      }

      signatures.Add((sinfo.ParameterIndex, sinfo.Description, sinfo.Text, parameters));
    }
    return (0, 0, signatures);
  }

  private async Task<List<string>> GetCodeHoverAsync(string _1, int position)
  {
    var hover_cs = await HoverAsync(position);
    return [.. hover_cs.Select(ci => ci.Text)];
  }

  #endregion Code Support

  #region Empty Support

  /// <summary>
  /// Returns empty completions.
  /// </summary>
  private Task<List<CompletionItem>> EmptyCodeCompletionAsync(string _1, int _2, int _3, int _4, char _5) =>
    Task.FromResult(new List<CompletionItem>());

  /// <summary>
  /// Returns empty resolved completion item.
  /// </summary>
  private Task<CompletionItem> EmptyResolveCompletionAsync(string _1, int _2, CompletionItem _3) =>
    Task.FromResult(new CompletionItem());

  /// <summary>
  /// Returns empty hover info.
  /// </summary>
  private Task<List<string>> EmptyCodeHoverAsync(string _1, int _2) =>
    Task.FromResult(new List<string>());

  /// <summary>
  /// Returns an empty function signature.
  /// </summary>
  private Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)> EmptyCodeSignatureAsync(string _1, int _2) =>
    Task.FromResult((0, 0, (IList<(int, string, string, IList<(string, string)>)>)new List<(int, string, string, IList<(string, string)>)>()));

  #endregion Empty Support
}
