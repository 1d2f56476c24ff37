/*
 * Extends the debugger view with an overload that takes a private-scope flag instead of controls,
 * viewing per ExecFrame, and expanding or collapsing everything.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views;

interface IExpressionView : IDebuggerView
{
    void View(Code code, bool includePrivateScope);
    void ViewFrame(Code code, IDebugControls controls, ExecFrame frame);
    void ToggleExpanded(bool expanded);
}
