using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a grouping of project options.
/// </summary>
[GroupOrder(1)]
public interface IKeyOptionsAspect : IOptionsGroupAspect, IAspectWithPrefs
{
    /// <summary>
    /// Gets the <see cref="IKeyBindingsAspect"/> instance.
    /// </summary>
    IKeyBindingsAspect Keys { get; }
}
