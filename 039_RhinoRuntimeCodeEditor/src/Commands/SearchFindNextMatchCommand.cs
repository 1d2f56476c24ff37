/*
 * Moves the caret to the next search match after it, looking first in the preview editor and then
 * in the current code. Bind wires four model properties to OnModelChanged so that CanExecute
 * follows the editor state. Execute reads those same aspects. Errors are logged and pushed as an
 * error message rather than rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class SearchFindNextMatchCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    protected SearchFindNextMatchCommand()
    { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      this.Bind(this.OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewingCode));
      this.Bind(this.OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.IsSearching));
      this.Bind(this.OnModelChanged, editor.Search, nameof(ISearchAspect.HasSearchCriteria));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        // The preview editor gets priority. When code is being previewed and its editor reports a
        // caret position, the preview's search item is asked for the next match from that
        // position.
        if
        (
          m_editor.Preview.IsViewingCode &&
          m_editor.Codes.TryFindPreviewEditor
          (
            out var pctx
          ) &&
          await pctx.GetPosition() is { } pctx_pos
        )
        {
          if
          (
            m_editor.Search.TryGetItem
            (
              m_editor.Codes.Preview.Id,
              out var sci
            ) == true           &&
            sci.TryGetNextMatch
            (
              pctx_pos,
              out var mi
            ) == true
          )
          {
            // The caret goes to the end of the match. Returning here skips the current-code lookup
            // below.
            await pctx.Goto(mi.Match.Range.End);
            return;
          }
        }

        // This is reached when nothing is previewed, or when the preview has no search item or no
        // next match. The same lookup then runs on the current code, and if any step fails the
        // caret does not move.
        if
        (
          m_editor.Codes.Current      is { } ctx &&
          await ctx.Editor.GetPosition() is { } ctx_pos &&
          m_editor.Search.TryGetItem
          (
            ctx.Code.Id,
            out var csi
          ) == true       &&
          csi.TryGetNextMatch
          (
            ctx_pos,
            out var cmi
          ) == true
        )
        {
          await ctx.Editor.Goto(cmi.Match.Range.End);
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error selecting next match | {e}");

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
      // Unlike clear or replace, this command is also enabled with no open codes, as long as a
      // preview is showing, which matches the preview branch in Execute.
      this.CanExecute = (m_editor.Codes.HasCodes == true || m_editor.Preview.IsViewingCode == true) &&
                        m_editor.Search.IsSearching     == false                        &&
                        m_editor.Search.HasSearchCriteria == true;
    }
  }
}
