/*
 * Toggle for capturing script output line by line, as its description text says. All toggling
 * comes from the base class, and this subclass only sets its localized title, description and
 * failure message.
 */
using Rhino.UI;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to toggle line by line capture
  // </summary>
  [CommandIdentity("editor.captureStdoutLineByLine")]
  public class TerminalToggleCaptureLineByLineCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TerminalToggleCaptureLineByLineCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// Both strings are fixed at construction and do not change with the toggle state.
    /// </summary>
    public TerminalToggleCaptureLineByLineCommand()
    {
      Title = Localization.LocalizeString("Capture Outputs Line By Line", 688);
      Description = Localization.LocalizeString("Enable or disable capturing output on every print statement. This is slower but good for reporting progress in script.", 699);
    }

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Capture Kind", 806);
  }
}
