/*
 * Declares the deactivated command for showing previous results; its constructor sets a localized
 * title and description, and executing it immediately returns a completed task.
 */
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Debugging;
using Eto.Forms;
using Rhino.Runtime.Code.Scripting;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[DeactivatedCommand]
[CommandId("editor.showPrevRun", Keys.None, true, true)]
sealed class ShowPreviousRunCommand : WithDebugResultsCommand
{
    public ShowPreviousRunCommand() =>
        (Title, Description) = (
            Localization.LocalizeString("Show Previous Results", 23),
            Localization.LocalizeString("Show previous results", 24));

    public override Task ExecuteWith(RCE rce) => Task.CompletedTask;
}
