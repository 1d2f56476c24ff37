using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Script result clear command
/// </summary>
[CommandIdentity("editor.clearTerminal")]
public class CodeResultClearCommand : TerminalClearCommand<IMainEditor>
{
  /// <summary>
  /// Script result clear command
  /// </summary>
  public CodeResultClearCommand()
  {
    Title = Rhino.UI.Localization.LocalizeString("Clear Terminal", 136) /* Clear Terminal */;
    Description = Rhino.UI.Localization.LocalizeString("Clears terminal contents", 137) /* Clears terminal contents */;
  }

  /// <inheritdoc />
  public override Task Execute(CancellationToken token)
  {
    // The stored result of the current script is reset as well, so the cleared output does not
    // come back from that result; with no current script only the terminal is cleared.
    if (m_editor.Codes.TryGetCurrent(out var code))
      code.LastResult = RunResult.Empty;

    return base.Execute(token);
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Clearing Terminal", 820) /* Error Clearing Terminal */;

  /// <inheritdoc />
  protected override void OnModelChanged()
  {
    base.OnModelChanged();
    
    // Narrows the base rule: clearing stays disabled while a script runs, even if the base would
    // allow it.
    CanExecute &= !m_editor.Codes.IsRunning;
  }
}
