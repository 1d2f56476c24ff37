/*
 * An internal callback that carries the DebugBreakpoint selected in a breakpoints view.
 */
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views;

delegate void BreakpointsViewBreakpointSelectionChanged(DebugBreakpoint breakpoint);
