/*
 * Replaces a single search match and records it for undo and redo. Execute takes the caret
 * position in the current code, asks that code's search item for the match to replace from there,
 * replaces it and moves the caret to the end of the result. The ICommand<ISearchMatchItem>
 * overload replaces a given match without moving the caret. ReplaceMatch finds the match's parent
 * item and code, asks the subclass for an undo action, and runs the replacement under the code's
 * undo stack. The nested Action routes undo to restoring the saved text and redo to replacing the
 * stored match again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class SearchReplaceNextCommand<TEditor>
    : EditorCommand<TEditor>
      , ICommand<ISearchMatchItem>
    where TEditor : IEditor
  {
    /// <summary>
    /// Subclasses build the undo action here from the code id, the full text before replacing and
    /// the single match. A false result means the replacement runs without the With(action) scope.
    /// </summary>
    protected abstract bool TryCreateAction
    (
      Guid            id,
      string          before,
      SearchMatch     match,
      out ITextAction action
    );

    protected SearchReplaceNextCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      this.Bind(this.OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.IsSearching));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.HasSearchCriteria));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.CanReplace));
    }

    public override async Task Execute(CancellationToken token)
    {
      // Every step must succeed: a current code, a caret position, a search item for that code,
      // and a match to replace from that position. Otherwise nothing is replaced.
      if (m_editor.Codes.Current is { } ci &&
          await ci.Editor.GetPosition() is { } pos &&
          m_editor.Search.TryGetItem
          (
            ci.Code.Id,
            out var csi
          ) == true   &&
          csi.TryGetReplaceNextMatch
          (
            pos,
            out var cmi
          ) == true
      )
      {
        var ctext_range = await this.ReplaceMatch
        (
          cmi,
          token
        );

        await ci.Editor.Goto(ctext_range.End);
      }
    }

    public async Task Execute
    (
      ISearchMatchItem mi,
      CancellationToken token
    )
    {
      await this.ReplaceMatch
      (
        mi,
        token
      );
    }

    /// <summary>
    /// Returns the replaced range. It returns TextRange.Empty when the match has no parent item,
    /// when its code is not open in the editor, or when an error was caught and reported.
    /// </summary>
    protected async Task<TextRange> ReplaceMatch(ISearchMatchItem mi, CancellationToken token)
    {
      try
      {
        if
        (
          mi.Parent                                is { } csi &&
          m_editor.Codes.TryFind(csi.Code.Id, out Code c) == true
        )
        {
          // The text is captured before replacing, so an undo can put back the exact prior text.
          var ctext = csi.Code.Text;

          if
          (
            m_editor.Actions.TryGetStack
            (
              csi.Code.Id,
              out var undo_stack
            ) == true &&
            (
              this.TryCreateAction
              (
                csi.Code.Id,
                ctext,
                mi.Match,
                out var action
              ) == true
            )
          )
            using (var with = undo_stack.With(action))
            {
              // With a stack and an action, the replacement runs inside the With(action) scope and
              // the stack's text-change wrapper. Its range comes back through TryExecuteAsync.
              return await with.TryExecuteAsync
              (
                async () =>
                {
                  return await undo_stack.WithTextChangeAsync
                  (
                    () => mi.ReplaceMatch(token)
                  );
                }
              );
            }

          // These are the fallbacks when the stack or the action is unavailable. Without a stack,
          // the match is replaced directly. Otherwise the stack's text-change wrapper is still
          // used.
          if (undo_stack is null)
            return await mi.ReplaceMatch(token);

          return await undo_stack.WithTextChangeAsync(() => mi.ReplaceMatch(token));
        }

        return TextRange.Empty;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error replacing one match | {e}");

        m_editor.Messages.Push
        (
          new Message
          (
            m_msgId,
            this.GetErrorMessage(),
            MessageKind.Error
          )
        );

        return TextRange.Empty;
      }
    }

    /// <summary>
    /// Action.Undo calls this with the saved text, which is written back with SetTextAndSearch
    /// inside the text-change wrapper. Nothing happens if the code or its undo stack cannot be
    /// found.
    /// </summary>
    protected async Task Undo
    (
      Guid              id,
      string            text,
      CancellationToken token
    )
    {
      try
      {
        if
        (
          m_editor.Codes.TryFind
          (
            id,
            out Code c
          ) == true &&
          m_editor.Actions.TryGetStack
          (
            c.Id,
            out var undo_stack
          ) == true
        )
          await undo_stack.WithTextChangeAsync
          (
            () => m_editor.Search.SetTextAndSearch
            (
              c,
              text
            )
          );
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error undoing replace | {e}");

        m_editor.Messages.Push
        (
          new Message
          (
            m_msgId,
            this.GetErrorMessage(),
            MessageKind.Error
          )
        );
      }
    }

    /// <summary>
    /// Action.Redo calls this. It replaces the stored match again through the search aspect and
    /// places the caret at the start of the replaced range, whereas Execute places it at the end.
    /// </summary>
    protected async Task Redo
    (
      Guid              id,
      SearchMatch       match,
      CancellationToken token
    )
    {
      try
      {
        if
        (
          m_editor.Codes.TryFind(id, out ICodeEditItem ci) == true &&
          m_editor.Actions.TryGetStack
          (
            ci.Code.Id,
            out var undo_stack
          ) == true
        )
          await undo_stack.WithTextChangeAsync
          (
            async () =>
            {
              var text_range = await m_editor.Search.ReplaceMatch
              (
                ci.Code,
                match,
                token
              );

              await ci.Editor.Goto(text_range.Start);
            }
          );
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error redoing action | {e}");

        m_editor.Messages.Push
        (
          new Message
          (
            m_msgId,
            this.GetErrorMessage(),
            MessageKind.Error
          )
        );
      }
    }

    protected virtual void OnModelChanged()
    {
      // The command is enabled only when replacing is allowed, no search is running, codes are
      // open and the criteria hold a search term.
      this.CanExecute = m_editor.Codes.HasCodes == true &&
                        m_editor.Search.CanReplace == true      &&
                        m_editor.Search.IsSearching == false    &&
                        m_editor.Search.Criteria.HasSearchTerm == true;
    }

    /// <summary>
    /// Undo record for one replacement. It keeps the text from before the change as its undo text,
    /// passes an empty after-text to the base, and stores the match for redo.
    /// </summary>
    protected class Action : CodeTextAction<SearchReplaceNextCommand<TEditor>>
    {
      protected readonly SearchMatch m_redoMatch;

      public Action
      (
        string                         title,
        SearchReplaceNextCommand<TEditor> command,
        Guid                           codeId,
        string                         undoText,
        SearchMatch                    match
      ) : base
      (
        title,
        command,
        codeId,
        undoText,
        string.Empty
      )
      {
        m_redoMatch = match;
      }

      public override Task Undo(CancellationToken token)
      {
        return m_command.Undo
        (
          this.Id,
          this.UndoText,
          token
        );
      }

      public override Task Redo(CancellationToken token)
      {
        return m_command.Redo
        (
          this.Id,
          m_redoMatch,
          token
        );
      }
    }
  }
}
