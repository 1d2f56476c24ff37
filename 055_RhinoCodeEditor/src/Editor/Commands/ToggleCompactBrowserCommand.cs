/*
 * Provides an editor command that flips the CompactBrowser layout option and shows the new state
 * through the command's Highlighted flag.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleCompactBrowser", Keys.None, true, true)]
internal sealed class ToggleCompactBrowserCommand : WithEditorReadyEmbeddedCommand
{
	/// <summary>
	/// Puts this command in the layout options scope, like the other layout toggles.
	/// </summary>
	public override OptionsScope OptionsScope { get; protected set; } = Editor.OptionsScope.LayoutOptions;

	public ToggleCompactBrowserCommand() : base()
	{
		Title = Localization.LocalizeString("Toggle Compact Browser", 425);
		Description = Localization.LocalizeString("Toggle moving the browser selector tabs to status tray area", 426);
	}

	public override Task ExecuteWith(RCE rce)
	{
		// Toggle CompactBrowser option
		rce.ActiveOptions.CompactBrowser = !rce.ActiveOptions.CompactBrowser;

		// Apply changes
		UpdateOptions(rce);

		return Task.CompletedTask;
	}

	public override void UpdateOptions(RCE rce)
	{
		// Called right after the toggle in ExecuteWith, so the highlight matches the option at
		// once; it can also be called on its own to resync the highlight with the current options.
		Highlighted = rce.ActiveOptions.CompactBrowser;
	}
}
