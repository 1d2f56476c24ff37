/*
 * Cycles the debugger's pause-on-exception policy through Uncaught, Any and None as a switch
 * command. Changes to the code collection's policy, its running state or whether codes exist all
 * funnel into OnModelChanged, as does the preview's viewing state. OnModelChanged copies the
 * collection's policy into Mode and asks the subclass for the matching id, title and description.
 * The command is enabled only when codes exist, nothing is running and no preview is being viewed.
 */
namespace Rhino.Runtime.Code.Editor.Commands;

using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Serialization;
using Editor.Models;

public abstract class BreakpointsSwitchPauseOnExceptionPolicyCommand<TEditor> : EditorSwitchCommand<TEditor, DebugPauseOnExceptionPolicy>
  where TEditor : IEditor
{
  /// <summary>
  /// Uncaught is only the starting mode; OnModelChanged replaces it with the policy the code
  /// collection actually holds.
  /// </summary>
  protected BreakpointsSwitchPauseOnExceptionPolicyCommand() : base(DebugPauseOnExceptionPolicy.Uncaught)
  {
  }

  public override void Bind(TEditor editor)
  {
    base.Bind(editor);

    Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.HasCodes));
    
    Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.IsRunning));
    
    Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.PauseOnExceptionPolicy));
    
    Bind(OnModelChanged, editor.Preview, nameof(editor.Preview.IsViewing));
  }

  public override Task Switch(DebugPauseOnExceptionPolicy mode, CancellationToken token)
  {
    try
    {
      // Only the collection's policy is set here. Mode and the labels are refreshed by
      // OnModelChanged when the collection reports the PauseOnExceptionPolicy change.
      m_editor.Codes.SetPauseOnExceptionPolicy(mode);
    }
    catch (Exception x)
    {
      RhinoCode.Logger.Error($"Error toggling pause-on-exception policy | {x}");

      m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// The cycle runs Uncaught, then Any, then None, then Uncaught again. An unrecognized value also
  /// maps to Uncaught, so the cycle always returns to a known state.
  /// </summary>
  protected override DebugPauseOnExceptionPolicy NextMode()
  {
    switch (Mode)
    {
      case DebugPauseOnExceptionPolicy.Uncaught:
        return DebugPauseOnExceptionPolicy.Any;

      case DebugPauseOnExceptionPolicy.Any:
        return DebugPauseOnExceptionPolicy.None;

      case DebugPauseOnExceptionPolicy.None:
      default:
        return DebugPauseOnExceptionPolicy.Uncaught;
    }
  }

  protected abstract string GetPauseOnAnyId();

  protected abstract string GetPauseOnUncaughtId();

  protected abstract string GetPauseOnNoneId();

  protected abstract string GetPauseOnAnyTitle();

  protected abstract string GetPauseOnUncaughtTitle();

  protected abstract string GetPauseOnNoneTitle();

  protected abstract string GetPauseOnAnyDescription();

  protected abstract string GetPauseOnUncaughtDescription();

  protected abstract string GetPauseOnNoneDescription();

  protected virtual void OnModelChanged()
  {
    Mode = m_editor.Codes.PauseOnExceptionPolicy;

    // A policy outside these three cases leaves Id, Title and Description at their previous
    // values.
    switch (Mode)
    {
      case DebugPauseOnExceptionPolicy.Any:
        Id = GetPauseOnAnyId();
        Title = GetPauseOnAnyTitle();
        Description = GetPauseOnAnyDescription();
        break;

      case DebugPauseOnExceptionPolicy.Uncaught:
        Id = GetPauseOnUncaughtId();
        Title = GetPauseOnUncaughtTitle();
        Description = GetPauseOnUncaughtDescription();
        break;

      case DebugPauseOnExceptionPolicy.None:
        Id = GetPauseOnNoneId();
        Title = GetPauseOnNoneTitle();
        Description = GetPauseOnNoneDescription();
        break;
    }

    CanExecute = m_editor.Codes.HasCodes && !m_editor.Codes.IsRunning && !m_editor.Preview.IsViewing;
  }
}
