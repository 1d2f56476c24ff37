using Eto.Forms;

using RhinoCodeEditor.Attributes;

using Rhino.Runtime.Code.Editor;
using Rhino.UI;

#pragma warning disable RCS1194

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
///   Defines a command which performs following actions on or with running code and unavailable
///   until it runs at least once.
/// </summary>
abstract class WithDebugResultsCommand : WithCodeCommand
{
  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);

    // A script that has never run has no results, so the command is masked off. Scripts without
    // debug controls keep the base state.
    if (rce.GetModel().Codes.Current?.Code is { } code && code.HasDebugControls)
      Enabled &= code.DebugControls.Results.GetRunCount() > 0;
  }

  /// <inheritdoc />
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange
                                                                | StateScope.ActiveCodeChange
                                                                | StateScope.PreviewChanged;
}
