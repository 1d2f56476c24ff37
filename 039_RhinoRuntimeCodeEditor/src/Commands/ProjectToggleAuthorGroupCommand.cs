/*
 * Toggle that switches author grouping on the publisher's identity. Mode mirrors Authors.IsGroup,
 * and availability requires a publisher that is not busy and authors that can be grouped. Both are
 * recomputed when any of those three properties change.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectToggleAuthorGroupCommand<TEditor>
    : EditorToggleCommand<TEditor>
    where TEditor : IMainEditor
  {
    /// <summary>
    /// The mode starts as false until the first OnModeChanged syncs it with IsGroup.
    /// </summary>
    protected ProjectToggleAuthorGroupCommand() : base(false)
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind(OnModeChanged, editor.Publisher.Identity.Authors, nameof(editor.Publisher.Identity.Authors.CanGroup));
      Bind(OnModeChanged, editor.Publisher.Identity.Authors, nameof(editor.Publisher.Identity.Authors.IsGroup));
      Bind(OnModeChanged, editor.Publisher, nameof(editor.Publisher.IsBusy));
    }

    public override Task Switch(bool mode, CancellationToken token)
    {
      var messages = m_editor.Publisher.Messages;

      try
      {
        // Toggle grouping
        m_editor.Publisher.Identity.Authors.IsGroup = mode;
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error changing project id | {e}");
        messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error));
      }

      return Task.CompletedTask;
    }

    protected override void OnModeChanged()
    {
      // Mode is read back from the model, so the toggle shows the actual grouping state.
      Mode = m_editor.Publisher.Identity.Authors.IsGroup;
      // Both conditions must hold for the toggle to be usable.
      CanExecute = !m_editor.Publisher.IsBusy
        && m_editor.Publisher.Identity.Authors.CanGroup;
    }
  }
}
