using Eto.Forms;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Attributes;

/// <summary>
/// Represents additional information that an editor command contains. For storage user settings, defining the commands in the <see cref="ToolBars.ToolBarService"/>
/// and <see cref="MenuBars.MenuService"/> classes.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
sealed class CommandIdAttribute : Attribute
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CommandIdAttribute"/> class.
	/// </summary>
	/// <param name="id">
	/// The unique command identifier. This value represents the primary identifier for the command and is required.
	/// </param>
	/// <param name="shortcut">
	/// The default input keys or keyboard shortcut. Defaults to Keys.None.
	/// </param>
	/// <param name="addAppKey">
	/// Adds Ctrl (Windows/Linux) or Command (Mac) modifier automatically to the given shortcut when it is not empty.
	/// </param>
	/// <param name="isPublic">
	/// Determines the visibility if the added command is public.
	/// </param>
	public CommandIdAttribute(string id, Keys shortcut= Keys.None, bool addAppKey = true, bool isPublic = true)
	{
		ID = id;
		// The platform modifier is added only to a real shortcut, so Keys.None stays None. For
		// example, Keys.S becomes Keys.S with UI.Extensions.Modifier added.
		Shortcut = addAppKey && shortcut != Keys.None ? 
			shortcut | UI.Extensions.Modifier : shortcut;
		IsPublicCommand = isPublic;
	}

	/// <summary>
	/// Gets the command identifier.
	/// </summary>
	public string ID { get; }

	/// <summary>
	/// Gets the icon identifier.
	/// </summary>
	public string IconId { get; }

	/// <summary>
	/// Gets the default shortcut.
	/// </summary>
	public Keys Shortcut { get; }

	/// <summary>
	/// Gets value that represents if the command is public and should be listed. Defaults to true.
	/// </summary>
	public bool IsPublicCommand { get; }

}
