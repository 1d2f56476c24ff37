/*
 * Provides an editor command that flips the CompactDashboard option. It shows the new state
 * through Highlighted and is enabled only while the dashboard itself is shown.
 */
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.toggleCompactDashboard", Keys.None, true, true)]
internal sealed class ToggleCompactDashboardCommand : WithEditorReadyEmbeddedCommand
{
	/// <summary>
	/// Puts this command in the layout options scope, like the other layout toggles.
	/// </summary>
	public override OptionsScope OptionsScope { get; protected set; } = Editor.OptionsScope.LayoutOptions;

	public ToggleCompactDashboardCommand() : base()
	{
		Title = Localization.LocalizeString("Toggle Compact Dashboard", 432);
		Description = Localization.LocalizeString("Toggle using smaller icons on main toolbar", 433);
	}

	public override Task ExecuteWith(RCE rce)
	{
		// Toggle CompactDashboard option
		rce.ActiveOptions.CompactDashboard = !rce.ActiveOptions.CompactDashboard;

		// Apply changes
		UpdateOptions(rce);

		return Task.CompletedTask;
	}

	public override void UpdateOptions(RCE rce)
	{
		// Enabled follows ShowDashboard, so the command is disabled whenever the dashboard option
		// is off, whatever CompactDashboard holds.
		Enabled = rce.ActiveOptions.ShowDashboard;
		Highlighted = rce.ActiveOptions.CompactDashboard;
	}
}
