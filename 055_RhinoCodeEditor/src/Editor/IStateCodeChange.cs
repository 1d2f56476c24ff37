/*
 * A code-level change record whose flags match the Code bits of StateScope. It also carries a
 * DebuggerStateChange kind with its ExecFrame, and AnyChanges to test all of them together.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Editor;

interface IStateCodeChange
{
    Guid Id { get; }
    bool ReadonlyChanged { get; }
    bool LockChanged { get; }
    bool TextChanged { get; }
    bool StorageChanged { get; }
    bool EnvironChanged { get; }
    bool DependentsChanged { get; }
    /// <summary>
    /// NoChange, the zero value, reports no debugger transition.
    /// </summary>
    DebuggerStateChange DebuggerChange { get; }
    ExecFrame DebuggerFrame { get; }
    bool DebuggerBreakpointsChanged { get; }
    bool DebuggerExpressionsChanged { get; }
    bool DebuggerLockedContextsChange { get; }
    bool AnyChanges();
}
