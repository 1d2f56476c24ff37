using System.Collections.Generic;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents the  <see cref="ExecThread">thread</see> frame in debugger call stack, including
/// its associated <see cref="ICallStackFrameItem"/> child frames.
/// </summary>
public interface ICallStackThreadItem : ICallStackItem
{
    /// <summary>
    /// Gets the thread instance.
    /// </summary>
    ExecThread Thread { get; }

    /// <summary>
    /// Gets a display-oriented name for the thread.
    /// </summary>
    string ThreadName { get; }

    /// <summary>
    /// Enumerates the available child <see cref="ICallStackFrameItem"> items in the call stack.
    /// </summary>
    /// <returns>An enumerable sequence of call stack frame items.</returns>
    IEnumerable<ICallStackFrameItem> GetFrameItems();
}
