/*
 * Base class for commands that act on a debugging session. Its UpdateState enables them when the
 * debugger reports a pause. It disables them when the editor is not debugging, or when the
 * debugger reports a change or a detach.
 */
using Eto.Forms;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

#pragma warning disable RCS1194

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which performs following actions on or with running code.
/// </summary>
abstract class WithDebugCodeCommand : WithCodeCommand
{
  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    var state  = rce.ActiveState;
    var change = state.CurrentChange;

    if (state.CurrentState == EditorState.DebuggingCode)
    {
      // While debugging, change kinds other than these three leave Enabled at its previous value.
      // A command enabled by a pause therefore stays enabled until a Changed or Detached change
      // arrives.
      switch (change.Code.DebuggerChange)
      {
        case DebuggerStateChange.Paused:
          Enabled = true;
          return;
        case DebuggerStateChange.Changed:
        case DebuggerStateChange.Detached:
          Enabled = false;
          return;
        default:
          return;
      }
    }

    Enabled = false;
  }

  /// <inheritdoc />
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                | StateScope.PreviewChanged
                                                                | StateScope.CodeDebuggerChange;
}
