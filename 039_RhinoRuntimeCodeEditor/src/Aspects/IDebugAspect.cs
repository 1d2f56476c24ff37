using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents an aspect that presents troubleshooting tools for code debugging in a GUI context.
/// </summary>
public interface IDebugAspect<T> : ISelectListAspect<T>, IAspectWithPrefs
    where T : IDebugItem
{
    /// <summary>
    /// Gets the title of this source of call stack and variables.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets or sets the <see cref="IRunContextAspect"/> instance associated
    /// with the source.
    /// </summary>
    IRunContextAspect RunContext { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="IDebugControls"/> for the debug control
    /// center.
    /// </summary>
    IDebugControls DebugControls { get; set; }

    /// <summary>
    /// Gets whether inspection is possible.
    /// </summary>
    bool CanInspect { get; }
}
