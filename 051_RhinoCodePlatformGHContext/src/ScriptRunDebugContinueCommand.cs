/*
 * Builds the combined run/debug/continue command by passing the base constructor a Run-kind
 * ScriptExecCommand, a Debug-kind ScriptExecCommand, the alternate exec command and a
 * debug-continue command, in that order.
 */
namespace RhinoCodePlatform.GH.Context;

public class ScriptRunDebugContinueCommand : CodeRunDebugContinueCommand<
    ScriptEditorVM
>
{
    public ScriptRunDebugContinueCommand() : base(
        new ScriptExecCommand(BuildKind.Run,
            "editor.runCode",
            "Run",
            "Run script"
        ),
        new ScriptExecCommand(BuildKind.Debug,
            "editor.debugCode",
            "Debug",
            "Debug script"
        ),
        new ScriptExecAltCommand(),
        new CodeDebugContinueCommand<ScriptEditorVM>()
    )
    {

    }
}
