/*
 * Declares the deactivated interactive-run editor command, which only sets a localized title and
 * description in its constructor; its execution returns a completed task and runs nothing.
 */
using RhinoCodeEditor.Attributes;
using Eto.Forms;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[DeactivatedCommand]
[CommandId("editor.runCodeForever", Keys.None, true, true)]
sealed class CodeRunForeverCommand : WithCodeExecutableCommand
{
    public override StateScope StateScope { get; protected set; }

    public CodeRunForeverCommand() =>
        (Title, Description) = (
            Localization.LocalizeString("Run (Interactive)", 304),
            Localization.LocalizeString("Run active script interactively", 305));

    public override Task ExecuteWith(RCE rce) => Task.CompletedTask;
}
