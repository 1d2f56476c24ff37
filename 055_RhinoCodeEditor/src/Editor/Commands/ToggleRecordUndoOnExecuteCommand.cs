/*
 * Flips the `RecordUndoOnExecute` flag in the editor's active options and refreshes the highlight
 * to match. The command can be enabled only while the launch options allow recording undo;
 * otherwise `UpdateState` disables it and sets its state scope to None.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Options;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Enables/disables recording undo operation on script execution
/// </summary>
[CommandId("editor.toggleRecordUndoOnExec", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class ToggleRecordUndoOnExecuteCommand : WithEditorReadyCommand
{
	/// <summary>
	/// Scoped to editor options, so that `UpdateOptions` sets `Highlighted` from the active value.
	/// </summary>
	public override OptionsScope OptionsScope   { get; protected set; } = OptionsScope.EditorOptions;

	public ToggleRecordUndoOnExecuteCommand()
	{
		Title       = LocalizeString("Toggle Record Undo on Execute", 702);
		Description = LocalizeString("Enable or disable recording undo operation so changes made to document can be undone later.", 703);
	}

	public override Task ExecuteWith(RCE rce)
	{
		rce.ActiveOptions.RecordUndoOnExecute = !rce.ActiveOptions.RecordUndoOnExecute;

		UpdateOptions(rce);

		return Task.CompletedTask;
	}

	public override void UpdateState(RCE rce)
	{
		base.UpdateState(rce);

		// Override enabled state
		Enabled &= rce.LaunchOptions.RecordUndoOnExecute;
		// When launch options disallow recording undo, the scope is cleared to None as well as the
		// command being disabled.
		if (!rce.LaunchOptions.RecordUndoOnExecute)
		{
			StateScope  = StateScope.None;
		}
	}

	public override void UpdateOptions(RCE rce) => Highlighted = rce.ActiveOptions.RecordUndoOnExecute;
}
