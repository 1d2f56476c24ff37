/*
 * Declares the deactivated command for showing the next results; its constructor sets a localized
 * title and description, and executing it immediately returns a completed task.
 */
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Debugging;
using Eto.Forms;
using Rhino.Runtime.Code.Scripting;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[DeactivatedCommand]
[CommandId("editor.showNextRun", Keys.None, true, true)]
sealed class ShowNextResultsCommand : WithDebugResultsCommand
{
    public ShowNextResultsCommand() =>
        (Title, Description) = (
            Localization.LocalizeString("Show Next Results", 21),
            Localization.LocalizeString("Show next results", 22));

    public override Task ExecuteWith(RCE rce) => Task.CompletedTask;
}
