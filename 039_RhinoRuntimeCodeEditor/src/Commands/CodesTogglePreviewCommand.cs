/*
 * Toggles the current code document between its editor and its preview. Bind watches the document
 * set's Current and IsShowingPreview properties. OnModelChanged keeps Mode in step with the
 * preview flag and enables the command only when the current document's editor is an
 * IEditContextPreview. Switch catches any failure, logs it and posts an error message so the
 * exception does not propagate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class CodesTogglePreviewCommand<TEditor> : EditorToggleCommand<TEditor>
    where TEditor : IEditor
  {
    protected CodesTogglePreviewCommand()
      : base(false)
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      // Both subscriptions route to OnModelChanged, so the command refreshes both when the current
      // document changes and when another path flips the preview flag.
      Bind(OnModelChanged, editor.Codes, nameof(IEditSet.Current));
      Bind(OnModelChanged, editor.Codes, nameof(IEditSet.IsShowingPreview));
    }

    /// <summary>
    /// Work is done synchronously and the task is already complete; the cancellation token is not
    /// consulted.
    /// </summary>
    public override Task Switch(bool mode, CancellationToken token)
    {
      try
      {
        if (mode)
          m_editor.Codes.TrySwitchToPreview();
        else
          m_editor.Codes.TrySwitchToEditor();
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error toggling editor preview/edit mode | {e}");
        // The message reuses this command's m_msgId and GetErrorMessage text.
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      // Mode mirrors the document set's own flag instead of the last requested mode, so a failed
      // switch leaves the toggle showing the real state.
      Mode = m_editor.Codes.IsShowingPreview;

      if (m_editor.Codes.TryGetCurrent(out var codeEdit) && codeEdit.Editor is IEditContextPreview)
        CanExecute = true;
      else
        CanExecute = false;
    }
  }
}
