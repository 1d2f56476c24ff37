using System.Collections.Generic;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a menu group.
/// </summary>
public interface IGroupMenu : IMenu
{
    /// <summary>
	/// Gets the drop-down unique identifier.
	/// </summary>
	string Id { get; }

    /// <summary>
    /// Gets the title for a drop-down menu container item. This can be <c>null</c> to indicate an anonymous
    /// drop-down, which is a container used only for command decoration.
    /// </summary>
    /// <remarks>This information is specific to the host UI and is very likely ignored.</remarks>
    string Title { get; }

    /// <summary>
    /// Gets the description for this menu command.
    /// </summary>
    /// <remarks>This information is specific to the host UI and is very likely ignored.</remarks>
    string Description { get; }

    /// <summary>
    /// Gets members.
    /// </summary>
    IEnumerable<IMenu> Menus { get; }
}
