/*
 * A debugger panel that receives Code and IDebugControls when viewed and at each debug start,
 * update and stop. It also exposes an item Count, a SelectionChanged event and Clear.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views;

interface IDebuggerView
{
    event EventHandler<EventArgs> SelectionChanged;
    int Count { get; }

    void View(Code code, IDebugControls controls);
    void OnDebugStarted(Code code, IDebugControls controls);
    void OnDebugUpdated(Code code, IDebugControls controls);
    void OnDebugStopped(Code code, IDebugControls controls);
    void Clear();
}
