/*
 * Provides an editor command that flips the ShowDashboard layout option and shows the new state
 * through the command's Highlighted flag.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleDashboard", Keys.None, true, true)]
internal sealed class ToggleDashboardCommand : WithEditorReadyEmbeddedCommand
{
	/// <summary>
	/// Puts this command in the layout options scope, like the other layout toggles.
	/// </summary>
	public override OptionsScope OptionsScope { get; protected set; } = Editor.OptionsScope.LayoutOptions;

	public ToggleDashboardCommand() : base()
	{
		Title = Localization.LocalizeString("Toggle Dashboard", 443);
		Description = Localization.LocalizeString("Toggle main script editor toolbar visiblity", 444);
	}

	public override Task ExecuteWith(RCE rce)
	{
		// Toggle ShowDashboard option
		rce.ActiveOptions.ShowDashboard = !rce.ActiveOptions.ShowDashboard;

		// Apply changes
		UpdateOptions(rce);

		return Task.CompletedTask;
	}

	public override void UpdateOptions(RCE rce)
	{
		// Updates only this command's highlight; the compact dashboard command reads ShowDashboard
		// in its own UpdateOptions.
		Highlighted = rce.ActiveOptions.ShowDashboard;
	}
}
