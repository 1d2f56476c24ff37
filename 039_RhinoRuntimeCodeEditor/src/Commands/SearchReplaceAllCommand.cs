/*
 * Replaces every search match in one code and registers the change for undo and redo. Execute
 * works on the current code and then moves its caret to the end of the replaced range. The
 * ICommand<ISearchCodesItem> overload replaces a given item's matches without moving the caret.
 * Both paths go through ReplaceMatch, which asks the subclass for an undo action via
 * TryCreateAction. The nested Action then calls back into Undo, which restores the text captured
 * before replacing, and into Redo, which replays the stored matches.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor.Commands
{
  /// <summary>
  /// Defines the base for a command that replaces all search matches
  /// within a code file.
  /// </summary>
  public abstract class SearchReplaceAllCommand<TEditor>
    : EditorCommand<TEditor>
      , ICommand<ISearchCodesItem>
    where TEditor : IEditor
  {
    /// <summary>
    /// Subclasses build the undo action here from the code id, the full text before replacing and
    /// the matches to replace. Returning false makes the replacement run without the With(action)
    /// scope.
    /// </summary>
    protected abstract bool TryCreateAction
    (
      Guid            id,
      string          before,
      SearchMatch[]   matches,
      out ITextAction action
    );

    protected SearchReplaceAllCommand()
    { }

    /// <inheritdoc/>
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      this.Bind(this.OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.IsSearching));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.HasSearchCriteria));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.CanReplace));
    }

    /// <inheritdoc/>
    public override async Task Execute(CancellationToken token)
    {
      if (m_editor.Codes.Current is { } ci &&
          m_editor.Search.TryGetItem(ci.Code.Id, out var csi) == true
         )
      {
        // Nothing happens when the current code has no search item. If the replacement fails,
        // ReplaceMatch returns TextRange.Empty and the caret goes to that range's end.
        var text_range = await this.ReplaceMatch
        (
          csi,
          token
        );

        await ci.Editor.Goto(text_range.End);
      }
    }

    /// <inheritdoc/>
    public async Task Execute
    (
      ISearchCodesItem    ci,
      CancellationToken token
    )
    {
      await this.ReplaceMatch
      (
        ci,
        token
      );
    }

    /// <summary>
    /// Returns the text range produced by the replacement. It returns TextRange.Empty when the code
    /// is not found in the editor or when an exception was caught and reported.
    /// </summary>
    protected async Task<TextRange> ReplaceMatch
    (
      ISearchCodesItem  ci,
      CancellationToken token
    )
    {
      try
      {
        if
        (
          m_editor.Codes.TryFind
          (
            ci.Code.Id,
            out Code c
          ) == true
        )
        {
          // The text is read before ReplaceMatches runs, so the action holds the content that an
          // undo must restore.
          var ctext = ci.Code.Text;

          // The matches are gathered into an array here, and that array is what the action keeps
          // for redo.
          var ms    = (from mi in ci.Matches select mi.Match).ToArray();

          if
          (
            m_editor.Actions.TryGetStack
            (
              ci.Code.Id,
              out var undo_stack
            ) == true &&
            (
              this.TryCreateAction
              (
                ci.Code.Id,
                ctext,
                ms,
                out var action
              ) == true
            )
          )
            using (var with = undo_stack.With(action))
            {
              // With both an undo stack and an action, the replacement runs inside the scope
              // returned by With(action) and inside WithTextChangeAsync. Its range is the value
              // returned by TryExecuteAsync.
              return await with.TryExecuteAsync
              (
                async () =>
                {
                  return await undo_stack.WithTextChangeAsync
                  (
                    () => ci.ReplaceMatches(token)
                  );
                }
              );
            }

          // This is reached when the stack lookup or the action creation failed. Without a stack,
          // the matches are replaced directly. With a stack but no action, the change still goes
          // through WithTextChangeAsync, only outside any With(action) scope.
          if (undo_stack is null)
            return await ci.ReplaceMatches(token);

          return await undo_stack.WithTextChangeAsync(() => ci.ReplaceMatches(token));
        }

        return TextRange.Empty;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error replacing all matches | {e}");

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
    /// Action.Undo calls this with the saved text, which is put back through SetTextAndSearch
    /// inside the stack's text-change wrapper. Nothing happens if the code or its stack cannot be
    /// found, and errors are reported rather than thrown.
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
            () => m_editor.Search.SetTextAndSearch(c, text)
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
    /// Action.Redo calls this. It replaces the stored matches again through the search aspect,
    /// rather than applying an after-text, and then places the caret at the end of the replaced
    /// range.
    /// </summary>
    protected async Task Redo
    (
      Guid              id,
      SearchMatch[]     matches,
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
            out ICodeEditItem ci
          ) == true &&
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
              var text_range = await m_editor.Search.ReplaceMatches
              (
                ci.Code,
                matches,
                token
              );

              await ci.Editor.Goto(text_range.End);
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
      // This also requires CanReplace, which Bind observes in addition to the properties the
      // navigation commands watch.
      this.CanExecute = m_editor.Codes.HasCodes == true &&
                        m_editor.Search.CanReplace == true      &&
                        m_editor.Search.IsSearching == false    &&
                        m_editor.Search.Criteria.HasSearchTerm == true;
    }

    /// <summary>
    /// Undo record for a replace-all. The base receives the text from before the change and an
    /// empty string as its second text, because redo works from the matches instead.
    /// </summary>
    protected class Action : CodeTextAction<SearchReplaceAllCommand<TEditor>>
    {
      /// <summary>
      /// These are the matches replayed on redo, kept as they were passed to the constructor.
      /// </summary>
      protected readonly SearchMatch[] m_redoMatches;

      public Action
      (
        string                        title,
        SearchReplaceAllCommand<TEditor> command,
        Guid                          id,
        string                        undoText,
        SearchMatch[]                 matches
      ) : base
      (
        title,
        command,
        id,
        undoText,
        ""
      )
      {
        m_redoMatches = matches;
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
          m_redoMatches,
          token
        );
      }
    }
  }
}
