/*
 * Each instance stands for one pause-on-exception policy fixed at construction. It shows as on
 * while the codes aspect's policy equals that policy, and switching it on makes that policy
 * active. Instances for different policies therefore behave like radio options.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution.Debugging;
using System;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TogglePauseOnExceptionPolicyCommand<TEditor>
  : EditorToggleCommand<TEditor> where TEditor : IEditor
  {
    protected readonly DebugPauseOnExceptionPolicy m_policy;

    protected TogglePauseOnExceptionPolicyCommand(
      DebugPauseOnExceptionPolicy policy) : base(false)
      => m_policy = policy;

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.HasCodes));
      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
      Bind(OnModelChanged,
        editor.Codes, nameof(ICodesAspect.PauseOnExceptionPolicy)
        );
      Bind(OnModelChanged,
        editor.Preview, nameof(IPreviewAspect.IsViewing)
        );
    }

    public override Task Switch(bool mode, System.Threading.CancellationToken token)
    {
      try
      {
        // Switching off does nothing. Turning off the active instance leaves its policy in force,
        // and the next model update sets Mode back to true.
        if (mode)
          m_editor.Codes.SetPauseOnExceptionPolicy(m_policy);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error toggling pause-on-exception policy | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }

    protected virtual void OnModelChanged()
    {
      Mode = m_editor.Codes.PauseOnExceptionPolicy == m_policy;
      // Editing is blocked during a run or a preview, even when codes are open.
      CanExecute = m_editor.Codes.HasCodes &&
        !m_editor.Codes.IsRunning && !m_editor.Preview.IsViewing;
    }
  }
}
