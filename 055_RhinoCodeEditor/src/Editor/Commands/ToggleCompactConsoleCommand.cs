/*
 * Provides an editor command that flips the CompactConsole layout option and shows the new state
 * through the command's Highlighted flag.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleCompactConsole", Keys.None, true, true)]
internal sealed class ToggleCompactConsoleCommand : WithEditorReadyEmbeddedCommand
{
	/// <summary>
	/// Puts this command in the layout options scope, like the other layout toggles.
	/// </summary>
	public override OptionsScope OptionsScope { get; protected set; } = Editor.OptionsScope.LayoutOptions;

	public ToggleCompactConsoleCommand() : base()
	{
		Title = Localization.LocalizeString("Toggle Compact Console", 428);
		Description = Localization.LocalizeString("Toggle moving the console selector tabs to status tray area", 429);
	}

	public override Task ExecuteWith(RCE rce)
	{
		// Toggle CompactConsole option
		rce.ActiveOptions.CompactConsole = !rce.ActiveOptions.CompactConsole;

		// Apply changes
		UpdateOptions(rce);

		return Task.CompletedTask;
	}

	public override void UpdateOptions(RCE rce)
	{
		// Called right after the toggle in ExecuteWith, so the highlight matches the option at
		// once; it can also be called on its own to resync the highlight with the current options.
		Highlighted = rce.ActiveOptions.CompactConsole;
	}
}
