/*
 * Exposes the inherited error-opening command under a second identifier at tester level, with no
 * changes.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Commands.Main;

[CommandIdentity("editor.inspectLogs", CommandExposure.Tester)]
public class InspectLogsCommand<TEditor> : OpenErrorsCommand<TEditor> where TEditor : IEditor
{
    public InspectLogsCommand()
    {
    }
}
