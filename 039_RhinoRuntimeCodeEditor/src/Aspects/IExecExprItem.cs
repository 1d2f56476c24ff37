/*
 * Describes a debugger tree item that pairs an ExecExpression with its ExecValue. It adds pin,
 * type-display and preview switches to the inherited expand and reduce tasks.
 */
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a call stack frame item,
/// </summary>
public interface IExecExprItem : IExecFrameItem
{
    ExecExpression Expression { get; }

    ExecValue Value { get; }

    bool IsPinned { get; set; }

    /// <summary>
    /// Read-only here, since no member of this interface sets it.
    /// </summary>
    bool IsModified { get; }

    string GetCurrentTypeRepr();

    bool ShowTypes { get; set; }

    bool ShowFullTypes { get; set; }

    bool CanPreview { get; set; }

    bool ExpandedSequence { get; }

    string GetTypeRepr(bool full);

    void TogglePreview();
}
