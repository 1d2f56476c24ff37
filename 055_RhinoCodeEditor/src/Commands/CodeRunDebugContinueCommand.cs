/*
 * Wraps four commands behind one proxy entry and chooses which one the entry represents. Continue
 * wins if it can execute; next comes the alternate run, when the editor shows it and it can
 * execute; then debug; and run otherwise. The choice is recomputed whenever a wrapped command
 * changes or the editor's ShowAlternateRun property changes.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.runDebugContinueCode", (CommandExposure)3)]
  public class CodeRunDebugContinueCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.EditorCommandProxyCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// Slot order matters: OnModelChanged reads index 0 as run, 1 as debug, 2 as alternate run and
    /// 3 as continue.
    /// </summary>
    public CodeRunDebugContinueCommand()
      : base(new IEditorCommand[4]
      {
        new CodeRunCommand<TEditor>(),
        new CodeDebugCommand<TEditor>(),
        new CodeRunAlternateCommand<TEditor>(),
        new CodeDebugContinueCommand<TEditor>()
      }) { }

    /// <summary>
    /// Injected commands must be passed in the same order the default constructor uses.
    /// </summary>
    public CodeRunDebugContinueCommand(IEditorCommand runCmd, IEditorCommand debugCmd, IEditorCommand runAltCmd, IEditorCommand continueCmd)
      :base(new IEditorCommand[4] { runCmd, debugCmd, runAltCmd, continueCmd })
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      // The selection is rebound to ShowAlternateRun, so toggling the alternate run re-evaluates
      // it.
      Bind(OnModelChanged, editor, nameof(editor.ShowAlternateRun));
    }

    protected override void OnCommandChanged(IEditorCommand _)
    {
      OnModelChanged();
    }

    protected void OnModelChanged()
    {
      if (TryGetCommand(3, out IEditorCommand cmd) && cmd.CanExecute)
      {
        SelectCommand(cmd);
      }
      else if (m_editor.ShowAlternateRun && TryGetCommand(2, out IEditorCommand altCmd) && altCmd.CanExecute)
      {
        SelectCommand(altCmd);
      }
      else if (TryGetCommand(1, out IEditorCommand debugCmd) && debugCmd.CanExecute)
      {
        SelectCommand(debugCmd);
      }
      else
      {
        // Run is the fallback with no CanExecute check, so it is selected even when no other
        // command can execute.
        var runCmd = GetCommand(0);
        SelectCommand(runCmd);
      }
    }
  }
}
