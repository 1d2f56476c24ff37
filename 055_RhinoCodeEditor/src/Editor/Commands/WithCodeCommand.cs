/*
 * Recomputes Enabled from the editor's current state. Enabled is set to true only in the editing
 * state, and only when no preview is shown and no group is executing.
 */
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Encapsulates an enabled state when there [already] is any code that can by executed.
/// </summary>
abstract class WithCodeCommand : WithEditorReadyCommand
{
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.PreviewChanged;

  public override void UpdateState(RCE rce)
  {
    var state = rce.ActiveState;

    switch (state.CurrentState)
    {
      case EditorState.Initializing:
      case EditorState.Idling:
        Enabled = false;
        break;

      case EditorState.EditingCode:
        // Editing still disables the command while a preview is shown or a group is executing.
        Enabled = !((ICodesAspect)rce.GetModel().Codes).HasPreview && !state.IsGroupExecuting;
        break;

      case EditorState.RestoringCode:
      case EditorState.PlayingCode:
      case EditorState.PlayingForeverCode:
      case EditorState.DebuggingCode:
      case EditorState.ProfilingCode:
        Enabled = false;
        break;

      // Any other state leaves Enabled as it was.
      default:
        break;
    }
  }
}
