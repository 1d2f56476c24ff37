/*
 * Toggles whether variables of the non-public group are shown, by flipping the
 * ShowPrivateScopeVariables flag on the editor's active state. Enabling is left to
 * WithDebugCodeCommand, which turns the command on when the debugger pauses. Highlighted mirrors
 * the flag, so the control shows the current setting.
 */
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Debugger.Views;

using Rhino.Runtime.Code.Editor;
using Rhino.UI;

#pragma warning disable RCS1194

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which switches visibility of private scope variables.
///   Specifically _those variables listed in the Private group that appear dull in color_.
/// </summary>
[CommandId("editor.togglePrivateScopeVars")]
sealed class TogglePrivateScopeVariablesCommand : WithDebugCodeCommand
{
  /// <inheritdoc />
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                | StateScope.DebuggerViewChanged
                                                                | StateScope.PreviewChanged
                                                                | StateScope.CodeDebuggerChange;

  public TogglePrivateScopeVariablesCommand()
  {
    // The group's display name fills the {0} slot of both localized strings.
    Title       = string.Format(Localization.LocalizeString("Toggle {0} Variables", 274),
                                ExpressionViewItem.NON_PUBLIC_NAME);
    Description = string.Format(Localization.LocalizeString("Toggle visibility of {0} variables", 331),
                                ExpressionViewItem.NON_PUBLIC_NAME);
  }

  /// <inheritdoc />
  public override Task ExecuteWith(RCE rce)
  {
    // The flag is flipped in place, so successive runs alternate between showing and hiding.
    rce.ActiveState.ShowPrivateScopeVariables = !rce.ActiveState.ShowPrivateScopeVariables;

    return Task.CompletedTask;
  }

  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    // Base runs first, so Enabled is settled from the debug state before Highlighted is set.
    base.UpdateState(rce);

    Highlighted = rce.ActiveState.ShowPrivateScopeVariables;
  }
}
