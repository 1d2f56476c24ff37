/*
 * Flips the active status of the breakpoint selected in the console's breakpoints view: an active
 * breakpoint is deactivated and an inactive one is activated, through the active script's debug
 * controls. UpdateState enables the command when a breakpoint is selected and the active script
 * has debug controls, with at least one breakpoint reported by WhereBreaks for that code.
 * ExecuteWith checks the selection and the controls again before acting.
 */
using System.Linq;
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

#pragma warning disable RCS1194

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which toggles the currently selected breakpoints in the <see cref="BreakpointsView"/><br />
///   Toggling breakpoints changes their active status, but does not affect their location or condition.
/// </summary>
[CommandId("editor.toggleSelectedBreakpoints")]
sealed class ToggleSelectedBreakpointsCommand : WithCodeCommand
{
  /// <inheritdoc />
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                | StateScope.ActiveCodeChange
                                                                | StateScope.PreviewChanged
                                                                | StateScope.CodeDebuggerBreakpointsChange;

  public ToggleSelectedBreakpointsCommand()
  {
    Title       = Localization.LocalizeString("Toggle Selected Breakpoints", 352);
    Description = Localization.LocalizeString("Toggle selected breakpoints", 353);
  }

  /// <inheritdoc />
  public override Task ExecuteWith(RCE rce)
  {
    var bp = rce.Console.Breakpoints.DebugView.SelectedBreakpoint;

    // The selection and debug controls are checked again here rather than relying on the enabled
    // state.
    if (bp is null)
      return Task.CompletedTask;

    var code = rce.GetModel().Codes.Current?.Code;

    // The "is not true" pattern treats a missing script and a script without debug controls the
    // same way.
    if (code?.HasDebugControls is not true)
      return Task.CompletedTask;

    var controls = code.DebugControls;

    // Only the active status changes; the same breakpoint object is passed back to the controls.
    if (bp.IsActive)
      controls.Breakpoints.Deactivate(bp);
    else
      controls.Breakpoints.Activate(bp);

    return Task.CompletedTask;
  }

  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    var selected = rce.Console.Breakpoints.DebugView.SelectedBreakpoint;

    // Each failed check falls through to the Enabled = false at the end.
    if (selected is not null)
      if (rce.GetModel().Codes.Current?.Code is { } code)
      {
        Enabled = code.HasDebugControls
               && code.DebugControls.Breakpoints.WhereBreaks(code)
                      .Any();

        return;
      }

    Enabled = false;
  }
}
