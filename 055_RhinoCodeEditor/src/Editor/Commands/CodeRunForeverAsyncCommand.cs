/*
 * Declares the deactivated asynchronous interactive-run editor command: its constructor sets a
 * localized title and description, and executing it returns an already completed task without
 * running anything.
 */
using RhinoCodeEditor.Attributes;
using Eto.Forms;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

[DeactivatedCommand]
[CommandId("editor.runCodeForeverAsync", Keys.None, true, true)]
sealed class CodeRunForeverAsyncCommand : WithCodeExecutableCommand
{
    public override StateScope StateScope { get; protected set; }

    public CodeRunForeverAsyncCommand() =>
        (Title, Description) = (
            Localization.LocalizeString("Run (Interactive - Async)", 302),
            Localization.LocalizeString("Run active script interactively and asynchronously", 303));

    public override Task ExecuteWith(RCE rce) => Task.CompletedTask;
}
