/*
 * Flips the `MinimizeOnExecute` flag in the editor's active options and refreshes the highlight to
 * match. The command can be enabled only while the launch options allow minimizing; otherwise
 * `UpdateState` disables it and sets its state scope to None.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Options;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Enables/disables minimizing editor when running script
/// </summary>
[CommandId("editor.toggleMinimizeOnExec", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class ToggleMinimizeOnExecuteCommand : WithEditorReadyCommand
{
	/// <summary>
	/// Scoped to editor options, so that `UpdateOptions` sets `Highlighted` from the active value.
	/// </summary>
	public override OptionsScope OptionsScope   { get; protected set; } = OptionsScope.EditorOptions;

	public ToggleMinimizeOnExecuteCommand()
	{
		Title       = LocalizeString("Toggle Minimize Editor on Execute", 700);
		Description = LocalizeString("Enable or disable minimizing editor when running script to allow interaction with main user interface", 701);
	}

	public override Task ExecuteWith(RCE rce)
	{
		rce.ActiveOptions.MinimizeOnExecute = !rce.ActiveOptions.MinimizeOnExecute;

		UpdateOptions(rce);

		return Task.CompletedTask;
	}

	public override void UpdateState(RCE rce)
	{
		base.UpdateState(rce);

		// Override enabled state
		Enabled &= rce.LaunchOptions.MinimizeOnExecute;
		// When launch options disallow minimizing, the scope is cleared to None as well as the
		// command being disabled.
		if (!rce.LaunchOptions.MinimizeOnExecute)
		{
			StateScope  = StateScope.None;
		}
	}

	public override void UpdateOptions(RCE rce) => Highlighted = rce.ActiveOptions.MinimizeOnExecute;
}
