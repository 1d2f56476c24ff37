/*
 * Provides an editor command that flips the CompactTabs layout option and shows the new state
 * through the command's Highlighted flag.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleCompactScriptTabs", Keys.None, true, true)]
internal sealed class ToggleCompactScriptTabsCommand : WithEditorReadyEmbeddedCommand
{
	/// <summary>
	/// Puts this command in the layout options scope, like the other layout toggles.
	/// </summary>
	public override OptionsScope OptionsScope { get; protected set; } = Editor.OptionsScope.LayoutOptions;

	public ToggleCompactScriptTabsCommand() : base()
	{
		Title = Localization.LocalizeString("Toggle Compact Script Tabs", 438);
		Description = Localization.LocalizeString("Toggle only showing script tabs when there is more than one script open", 439);
	}

	public override Task ExecuteWith(RCE rce)
	{
		// Toggle CompactTabs option
		rce.ActiveOptions.CompactTabs = !rce.ActiveOptions.CompactTabs;

		// Apply changes
		UpdateOptions(rce);

		return Task.CompletedTask;
	}

	public override void UpdateOptions(RCE rce)
	{
		// Called right after the toggle in ExecuteWith, so the highlight matches the option at
		// once; it can also be called on its own to resync the highlight with the current options.
		Highlighted = rce.ActiveOptions.CompactTabs;
	}
}
