/*
 * Hosts the code-editing area of the editor panel. It keeps one edit context per open code, shows
 * the active context's widget as the panel content, and swaps in a markdown, code or help preview
 * on request. UpdateState drives it from the editor state: it removes all editors while
 * initializing or idling, and it syncs added and removed codes while editing or debugging. It then
 * applies search, exec-frame, reference, read-only, break and diagnostics changes. The two
 * break-setting helpers clear the context tracked in _breakingCtx first. Public per-code commands
 * look up the context by code id and do nothing when that code has no open editor.
 */
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Edit;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Text;
using Rhino.UI;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Editor.Panels.Codes.Editors;
using RhinoCodeEditor.Editor.Panels.Codes.Menus;
using RhinoCodeEditor.Editor.Panels.Codes.Previews;
using RhinoCodeEditor.Editor.Panels.Notifier;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Panels.Codes
{
  [ControlId(ControlId.CodeEditor)]
  internal class CodeEditors : EditorPanel, IOptionsControl, IStatedControl
  {
    private static readonly CodeEditor[] s_builtinEditors = [new MonacoEditor()];

    /// <summary>
    /// Shared context menu, shown whenever any open edit context raises ContextMenu and re-themed
    /// in UpdateStyle.
    /// </summary>
    private readonly EditorContextMenu _editorMenu;

    /// <summary>
    /// Each preview is created lazily on first use, then reused for later previews and disposed
    /// with the panel.
    /// </summary>
    private MarkdownPreview _markdownPreview;
    private CodePreview _codePreview;
    private HelpViewer _helpPreview;
    /// <summary>
    /// Edit context currently showing a break or exception break, or null; UnsetBreak clears it and
    /// resets it to null.
    /// </summary>
    private ICodeEditContext _breakingCtx;

    /// <summary>
    /// Fallback used by CreateEditor when the code's own Edit returns null; if this is also null,
    /// opening that code throws.
    /// </summary>
    public static CodeEditor DefaultEditor { get; set; }

    /// <summary>
    /// Relayed from edit contexts and from the markdown preview.
    /// </summary>
    public event EventHandler<EditorContextOpenCodeArgs> OpenedCode;
    public event EventHandler<EditorContextErrorExpandedArgs> ErrorExpanded;
    /// <summary>
    /// Raised after ShowEditContext or ShowPreviewContext switches a preview-capable context.
    /// </summary>
    public event EventHandler EditContextChanged;

    #region IOptionsControl

    /// <summary>
    /// One entry per open code, in the order they were opened; FindEditor returns the first match,
    /// by code id or by URI.
    /// </summary>
    private readonly List<ICodeEditContext> _editContexts;

    OptionsScope IOptionsControl.OptionsScope { get; } = OptionsScope.Editor;

    /// <summary>
    /// An options change reapplies both per-language editor options and the theme to every open
    /// editor.
    /// </summary>
    void IOptionsControl.UpdateOptions(RCE rce)
    {
      UpdateOpenEditorOptions(rce);
      UpdateOpenEditorStyle(rce);
    }
    #endregion


    #region IStateControl

    StateScope IStatedControl.StateScope { get; } = StateScope.Editor;

    /// <summary>
    /// Reacts first to the current editor state, then to each change flag in turn. The diagnostics
    /// step can return early, so it must stay last.
    /// </summary>
    void IStatedControl.UpdateState(RCE rce)
    {
      var state = rce.ActiveState;
      var change = state.CurrentChange;
      // The changed code may not be in the state, for example after removal; hasStateCode guards
      // the per-code steps below.
      var stateCode = state.FindCode(change.Code.Id);
      var hasStateCode = stateCode != null;

      switch (state.CurrentState)
      {
        // Outside of editing, every editor is disposed and the panel content is cleared.
        case EditorState.Initializing:
        case EditorState.Idling:
          RemoveEditors();
          break;
        case EditorState.EditingCode:
          UpdateEditors(rce);
          // Only a newly activated notification that resolves to an open editor, which is a
          // RunErrorNotification with a reference, shows an exception break.
          if (change.ActiveNotificationChanged && state.HasNotification &&
              TryFindEditorForNotif(state.ActiveNotification, out var nCtx, out var nPos, out var nMsg))
          {
            SetExceptionBreak(nCtx, nPos, nMsg);
          }
          break;
        case EditorState.PlayingCode:
        case EditorState.PlayingForeverCode:
        case EditorState.ProfilingCode:
          // While playing or profiling, editors are not synced with added or removed codes, and
          // only Error-kind notifications break.
          if (change.ActiveNotificationChanged && state.HasNotification &&
            state.ActiveNotification.NotificationKind == MessageKind.Error &&
              TryFindEditorForNotif(state.ActiveNotification, out var rnCtx, out var rnPos, out var rnMsg))
          {
            SetExceptionBreak(rnCtx, rnPos, rnMsg);
          }
          break;
        case EditorState.DebuggingCode:
          UpdateEditors(rce);
          if (hasStateCode)
          {
            var frame = change.Code.DebuggerFrame;

            // A real debugger frame on the changed code breaks there. The break statement then
            // leaves the switch, so the notification check below is skipped.
            if (frame != null && frame != ExecFrame.Empty)
            {
              var editCtx = FindEditor(stateCode.Code.Id);

              if (editCtx != null)
              {
                RhinoCode.Logger.Info($"Breaking on code {frame.Reference}");
                SetBreak(editCtx, frame);
                break;
              }
            }
          }
          if (change.ActiveNotificationChanged && state.HasNotification &&
              state.ActiveNotification.NotificationKind == MessageKind.Error &&
              TryFindEditorForNotif(state.ActiveNotification, out var ndCtx, out var ndPos, out var ndMsg))
          {
            SetExceptionBreak(ndCtx, ndPos, ndMsg);
          }
          break;
      }

      // A search reset reruns the active criteria in the editor of every state code that is open.
      if (change.Code.SearchReset)
      {
        foreach (var scode in state.Codes)
        {
          var editCtx = FindEditor(scode.Code.Id);
          editCtx?.Find(state.ActiveSearchCriteria);
        }
      }
      if (change.ActiveExecFrameChanged)
      {
        if (state.ActiveExecFrame is { } execFrame)
        {
          if (state.FindCode(execFrame.Reference)?.Code is { } code)
          {
            var editCtx = FindEditor(code.Id);

            if (editCtx != null)
            {
              // An exception frame shows its message as an exception break; any other frame only
              // moves the caret to its position.
              if (ExecEvent.Exception == execFrame.Event)
              {
                SetExceptionBreak(editCtx, execFrame.Reference.Position, execFrame.Exception.Message);
              }
              else
              {
                editCtx.Goto(execFrame.Reference.Position);
              }
            }
          }
        }
      }
      if (change.ActiveReferenceChanged)
      {
        // Moves the caret of the editor that owns the newly active reference, if that code is
        // open.
        if (state.ActiveReference is { } position &&
            state.FindCode(position)?.Code is { } code)
        {
          var editCtx = FindEditor(code.Id);
          editCtx?.Goto(position.Position);
        }
      }

      if (change.Code.AnyChanges())
      {
        if (change.Code.ReadonlyChanged)
        {
          if (hasStateCode)
          {
            var editCtx = FindEditor(stateCode.Code.Id);
            editCtx?.SetReadOnly(stateCode.ReadOnly);
          }
        }
        // A change in dependents can change read-only status for any code, so it is reapplied to
        // every open one.
        if (change.Code.DependentsChanged)
        {
          foreach (var stateCode2 in state.Codes)
          {
            var editCtx = FindEditor(stateCode2.Code.Id);
            editCtx?.SetReadOnly(stateCode2.ReadOnly);
          }
        }
        // Editing text or parameters, or detaching the debugger, removes the tracked break marker.
        if (change.Code.ParamsChanged || change.Code.TextChanged || DebuggerStateChange.Detached == change.Code.DebuggerChange)
        {
          UnsetBreak();
        }

        // If the changed code has an open editor, only that one is re-diagnosed and the method
        // returns; otherwise every open editor is re-diagnosed.
        if (change.Code.DiagnosticsReset)
        {
          if (hasStateCode)
          {
            var editCtx = FindEditor(stateCode.Code.Id);

            if (editCtx != null)
            {
              editCtx.Diagnose();
              return;
            }
          }
          foreach (var editCtx in _editContexts)
          {
            editCtx.Diagnose();
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Restyles open editors and the menu. A preview is restyled only if it has already been
    /// created.
    /// </summary>
    public override void UpdateStyle(RCE rce)
    {
      UpdateOpenEditorStyle(rce);

      _editorMenu.UpdateTheme();
      _markdownPreview?.UpdateStyle(ThemeRegistry.ActiveTheme.Appearance);
      _codePreview?.UpdateTheme(rce.ActiveOptions.GetEditorTheme());
      _helpPreview?.UpdateTheme();
    }

    /// <summary>
    /// Picks the break kind from the frame. An exception event gives an exception break, a
    /// non-empty frame gives a line break, and an empty frame clears only this context's break
    /// without touching _breakingCtx.
    /// </summary>
    private Task SetBreak(ICodeEditContext editCtx, ExecFrame frame)
    {
      if (ExecEvent.Exception == frame.Event)
      {
        return SetExceptionBreak(editCtx, frame.Reference.Position, frame.Exception.Message);
      }
      else if (frame != ExecFrame.Empty)
      {
        return SetBreak(editCtx, frame.Reference.Position);
      }
      else
      {
        return editCtx.ClearBreak();
      }
    }

    /// <summary>
    /// Clears the previous break before showing this one, then records this context, so the tracked
    /// context is the last one that broke.
    /// </summary>
    private async Task SetExceptionBreak(ICodeEditContext editCtx, TextPosition position, string message)
    {
      await UnsetBreak();
      await editCtx.BreakWithException(position, message, string.Empty);
      _breakingCtx = editCtx;
    }

    private async Task SetBreak(ICodeEditContext editCtx, TextPosition position)
    {
      await UnsetBreak();
      await editCtx.Break(position);
      _breakingCtx = editCtx;
    }

    /// <summary>
    /// Clears the given context and then the tracked one; with a null context only the tracked
    /// break is cleared.
    /// </summary>
    private async Task UnsetBreak(ICodeEditContext editCtx)
    {
      await (editCtx?.ClearBreak() ?? Task.CompletedTask);
      await UnsetBreak();
    }

    private async Task UnsetBreak()
    {
      await (_breakingCtx?.ClearBreak() ?? Task.CompletedTask);
      _breakingCtx = null;
    }

    #region Edit Context

    public ICodeEditContext ActiveEditContext { get; private set; }

    public bool IsActive => ActiveEditContext is not null;

    public bool IsPreviewContextActive => ActiveEditContext is IEditContextPreview;

    /// <summary>
    /// True when the code has an open editor that is either not a preview context or is one
    /// currently in edit mode.
    /// </summary>
    public bool IsEditing(Code code)
    {
      return FindEditor(code.Id) is { } editCtx && (editCtx is not IEditContextPreview editCtxPrev || editCtxPrev.IsEditing);
    }

    /// <summary>
    /// Library entries open in the help viewer, markdown codes render as markdown, and other codes
    /// show in the code preview. A null code restores the active edit context's widget.
    /// ActiveEditContext is left unchanged while a preview is shown.
    /// </summary>
    public void Preview(RCE rce, ICode icode)
    {
      if (icode is EditorLibraryEntry entry)
      {
        base.Content = PrepareHelpPreview(entry);
      }
      else if (icode is not null)
      {
        if (LanguageSpec.Markdown.Matches(icode.LanguageSpec))
        {
          base.Content = PrepareMarkdownPreview(rce, icode.Text);
        }
        else
        {
          base.Content = PrepareCodePreview(rce, icode);
        }
      }
      else if (ActiveEditContext is not null)
      {
        SwapEditor(ActiveEditContext.Code.Id);
      }
    }

    public void Refresh()
    {
    }

    /// <summary>
    /// Removals run before additions. Each CreateEditor call makes its context active and shown, so
    /// after several additions the last one is displayed unless FocusEditor switches later.
    /// </summary>
    private void UpdateEditors(RCE rce)
    {
      var state = rce.ActiveState;
      var change = state.CurrentChange;

      foreach (var removedStateCode in change.RemovedCodes)
      {
        RemoveEditor(removedStateCode.Code.Id);
      }

      var theme = rce.ActiveOptions.GetEditorTheme();
      var hasCriteria = state.ActiveSearchCriteria != SearchTrayCriteria.None;

      foreach (var addedStateCode in change.AddedCodes)
      {
        // A failure opening one code is logged and reported, and the remaining added codes still
        // open.
        try
        {
          var editCtx = CreateEditor(addedStateCode, rce.ActiveOptions.GetEditorOptions(addedStateCode.Code.Language.Id), theme);
          if (hasCriteria)
          {
            editCtx.Find(state.ActiveSearchCriteria);
          }
          editCtx.Diagnose();
        }
        catch (Exception ex)
        {
          RhinoCode.Logger.Error($"Error opening editor | {ex}");
          rce.NotifyError(Localization.LocalizeString("Error opening editor", 322));
        }
      }

      // Focus moves only when the active code itself changed, not on every update.
      var activeCode = state.ActiveCode?.Code;
      if (activeCode is not null && change.ActiveCodeChanged)
      {
        FocusEditor(activeCode.Id);
      }
    }

    private void UpdateOpenEditorOptions(RCE rce)
    {
      var state = rce.ActiveState;
      // Distinct ids are mapped back to state codes; OfType drops the null results for codes no
      // longer in the state.
      foreach (var stateCode in _editContexts
        .Select(c => c.Code.Id).ToHashSet()
        .Select(cid => state.FindCode(cid))
        .OfType<IStateCode>())
      {
        if (FindEditor(stateCode.Code.Id) is { } editCtx)
        {
          editCtx.SetOptions(rce.ActiveOptions.GetEditorOptions(stateCode.Code.Language.Id));
        }
      }
    }

    private void UpdateOpenEditorStyle(RCE rce)
    {
      var state = rce.ActiveState;
      var theme = rce.ActiveOptions.GetEditorTheme();

      foreach (var stateCode in _editContexts
        .Select(editCtx => editCtx.Code.Id).ToHashSet()
        .Select(cid => state.FindCode(cid))
        .OfType<IStateCode>())
      {
        if (FindEditor(stateCode.Code.Id) is { } editCtx)
        {
          editCtx.SetTheme(theme);
        }
      }

      _codePreview?.UpdateTheme(theme);
    }

    /// <summary>
    /// Resolves only a RunErrorNotification whose non-empty reference matches an open editor by
    /// URI. A non-empty context prefixes the message, e.g. context "Main" and message "boom" give
    /// "Main: boom". On false, all out values are null.
    /// </summary>
    private bool TryFindEditorForNotif(Notification notification, out ICodeEditContext editCtx, out TextPosition position, out string message)
    {
      editCtx = null;
      position = null;
      message = null;

      switch (notification)
      {
        case RunErrorNotification error:
          if (error.Reference != CodeReference.Empty && FindEditor(error.Reference) is { } editCtx2)
          {
            editCtx = editCtx2;
            position = error.Reference.Position;
            message = error.Message;

            if (error.Context != ContextIdentity.Empty)
            {
              message = $"{error.Context.Name}: {message}";
            }
            return true;
          }
          break;
      }

      return false;
    }

    /// <summary>
    /// Tries the language's own editor first, then DefaultEditor. The new context is registered,
    /// subscribed, set read-only as the state says, and made the active, displayed content.
    /// </summary>
    private ICodeEditContext CreateEditor(IStateCode stateCode, EditorOptions options, EditorTheme theme)
    {
      ICodeEditContext editCtx;
      if (stateCode.Code.Edit<Control>(options, theme) is { } editCtx0)
      {
        editCtx = editCtx0;
      }
      else
      {
        if (DefaultEditor == null)
        {
          // Caught by UpdateEditors, which logs it and notifies the user.
          throw new Exception("Language does not provide an editor and there are no default editors set");
        }
        editCtx = DefaultEditor.Edit<Control>(stateCode.Code, options, theme);
      }

      _editContexts.Add(editCtx);
      editCtx.ContextMenu += OnContextMenu;
      editCtx.OpenCode += OnOpenCode;
      editCtx.ErrorExpanded += OnErrorExpanded;
      editCtx.SetReadOnly(stateCode.ReadOnly);
      ActiveEditContext = editCtx;

      base.Content = editCtx.GetWidget<Control>();
      return editCtx;
    }

    /// <summary>
    /// Guid.Empty never matches, so codes without an id have no editor.
    /// </summary>
    private ICodeEditContext FindEditor(Guid id)
    {
      if (id != Guid.Empty)
      {
        if (_editContexts.FirstOrDefault(c => c.Code.Id == id) is { } editCtx)
        {
          return editCtx;
        }
      }
      return null;
    }

    /// <summary>
    /// Matches by URI through the reference rather than by id, as notifications and frames carry
    /// references.
    /// </summary>
    private ICodeEditContext FindEditor(CodeReference reference)
    {
      if (reference is not null)
      {
        if (_editContexts.FirstOrDefault(c => reference.References(c.Code.Uri)) is { } editCtx)
        {
          return editCtx;
        }
      }
      return null;
    }

    private void RemoveEditors()
    {
      // Copies the codes first because RemoveEditor changes _editContexts during the loop.
      foreach (var code in _editContexts.Select(cctx => cctx.Code).ToList())
      {
        RemoveEditor(code.Id);
      }
    }

    /// <summary>
    /// Returns false when no editor has this id. Event handlers are detached before the context is
    /// disposed.
    /// </summary>
    private bool RemoveEditor(Guid id)
    {
      if (_editContexts.FirstOrDefault(c => c.Code.Id == id) is { } editCtx)
      {
        // Active context and content are cleared only when this editor's widget is what the panel
        // shows.
        if (Content == editCtx.GetWidget<Control>())
        {
          ActiveEditContext = null;
          Content = null;
        }
        _editContexts.Remove(editCtx);
        editCtx.ContextMenu -= OnContextMenu;
        editCtx.OpenCode -= OnOpenCode;
        editCtx.ErrorExpanded -= OnErrorExpanded;
        editCtx.Dispose();

        return true;
      }
      return false;
    }

    /// <summary>
    /// For the already active code, this only gives the widget focus if it lacks it; any other id
    /// goes through SwapEditor.
    /// </summary>
    private void FocusEditor(Guid id)
    {
      if (ActiveEditContext is { } editCtx)
      {
        if (editCtx.Code.Id.Equals(id))
        {
          if (!editCtx.GetWidget<Control>().HasFocus)
          {
            editCtx.GetWidget<Control>().Focus();
          }
          return;
        }
      }
      SwapEditor(id);
    }

    private void OnContextMenu(EditorContextMenuEventArgs e)
    {
      _editorMenu.Show();
    }
    private void OnOpenCode(EditorContextOpenCodeArgs e)
    {
      OpenedCode?.Invoke(this, e);
    }

    private void OnErrorExpanded(EditorContextErrorExpandedArgs e)
    {
      ErrorExpanded?.Invoke(this, e);
    }

    /// <summary>
    /// Does nothing when no editor has this id; otherwise the editor becomes active, shown and
    /// focused.
    /// </summary>
    private void SwapEditor(Guid id)
    {
      if (_editContexts.FirstOrDefault(c => c.Code.Id == id) is { } editCtx)
      {
        var widget = editCtx.GetWidget<Control>();
        ActiveEditContext = editCtx;
        Content = widget;

        widget.Focus();
      }
    }

    #endregion

    #region Preview

    /// <summary>
    /// OpenCode is subscribed once at creation; later calls only re-render the markdown.
    /// </summary>
    private MarkdownPreview PrepareMarkdownPreview(RCE b, string markdown)
    {
      if (_markdownPreview == null)
      {
        _markdownPreview = new MarkdownPreview();
        _markdownPreview.OpenCode += OnOpenCode;
        _markdownPreview.UpdateStyle(ThemeRegistry.ActiveTheme.Appearance);
      }

      _markdownPreview.Render(markdown);
      return _markdownPreview;
    }

    private CodePreview PrepareCodePreview(RCE rce, ICode icode)
    {
      if (_codePreview == null)
      {
        var theme = rce.ActiveOptions.GetEditorTheme();
        _codePreview = new CodePreview();
        _codePreview.UpdateTheme(theme);
      }
      _codePreview.Preview(icode);
      return _codePreview;
    }

    /// <summary>
    /// The help URL is null when the entry has no card.
    /// </summary>
    private HelpViewer PrepareHelpPreview(EditorLibraryEntry entry)
    {
      if (_helpPreview == null)
      {
        _helpPreview = new HelpViewer();
        _helpPreview.UpdateTheme();
      }
      _helpPreview.Browse(entry.Card?.HelpURL);

      return _helpPreview;
    }

    /// <summary>
    /// Only acts when the active context supports switching between preview and edit; otherwise
    /// nothing happens and no event is raised.
    /// </summary>
    public void ShowEditContext()
    {
      if (IsPreviewContextActive)
      {
        ((IEditContextPreview)ActiveEditContext).Edit();
        EditContextChanged?.Invoke(this, new EventArgs());
      }
    }

    public void ShowPreviewContext()
    {
      if (IsPreviewContextActive)
      {
        ((IEditContextPreview)ActiveEditContext).Preview();
        EditContextChanged?.Invoke(this, new EventArgs());
      }
    }

    #endregion

    #region Code Context
    /// <summary>
    /// Each per-code command below finds the open editor by code id and is a no-op when that code
    /// is not open.
    /// </summary>
    public async Task Goto(Code code, TextPosition position)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.Goto(position);
      }
    }

    /// <summary>
    /// Returns TextPosition.None when the code has no open editor.
    /// </summary>
    public async Task<TextPosition> GetPosition(Code code)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        return await editCtx.GetPosition();
      }
      return TextPosition.None;
    }

    /// <summary>
    /// Returns an empty string when the code has no open editor.
    /// </summary>
    public async Task<string> GetSelected(Code code)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        return await editCtx.GetSelected();
      }
      return string.Empty;
    }

    public async Task TransformSelectedToCase(Code code, TextCasing casing)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.TransformSelectedToCase(casing);
      }
    }

    public async Task Find(Code code, SearchTrayCriteria criteria)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.Find(criteria);
      }
    }

    public async Task GotoFind(Code code, TextPosition position)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.GotoFind(position);
      }
    }

    /// <summary>
    /// Goes through SetBreak so the tracked breaking context stays current.
    /// </summary>
    public async Task Break(Code code, ExecFrame frame)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await SetBreak(editCtx, frame);
      }
    }

    /// <summary>
    /// Clears this code's break and also the tracked one, which may belong to another code.
    /// </summary>
    public async Task ClearBreak(Code code)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await UnsetBreak(editCtx);
      }
    }

    public async Task FoldAll(Code code)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.FoldAll();
      }
    }

    public async Task UnfoldAll(Code code)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.UnfoldAll();
      }
    }

    public async Task FoldLevel(Code code, int level)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.FoldLevel(level);
      }
    }

    public async Task UnfoldLevel(Code code, int level)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.UnfoldLevel(level);
      }
    }

    public async Task FoldRegions(Code code)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.FoldRegions();
      }
    }

    public async Task UnfoldRegions(Code code)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.UnfoldRegions();
      }
    }

    public async Task Format(Code code)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.Format();
      }
    }
    public async Task Format(Code code, FormatOptions options)
    {
      if (FindEditor(code.Id) is { } editCtx)
      {
        await editCtx.Format(options);
      }
    }

    /// <summary>
    /// These three ignore codes and edit contexts and delegate directly to MacHelpers.
    /// </summary>
    public void CutSelected()
    {
      MacHelpers.MacCut();
    }

    public void CopySelected()
    {
      MacHelpers.MacCopy();
    }

    public void PasteSelected()
    {
      MacHelpers.MacPaste();
    }
    #endregion

    /// <summary>
    /// The markdown preview is unsubscribed before disposal, matching its subscription in
    /// PrepareMarkdownPreview.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_markdownPreview is { } markdownPreview)
        {
          markdownPreview.OpenCode -= OnOpenCode;
          markdownPreview.Dispose();
        }
        _codePreview?.Dispose();
        _helpPreview?.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
