/*
 * Clears the model's current code preview by setting it to null. The command is enabled only while
 * the model reports that a preview exists, and its state scope includes preview changes.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Closes preview editor if any
/// </summary>
[CommandId("editor.closePreview", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: false)]
sealed class ClosePreviewCommand : WithInitCommand
{
	public override StateScope StateScope   { get; protected set; } = StateScope.CurrentStateChange | StateScope.PreviewChanged;

	public ClosePreviewCommand()
	{
		Title       = LocalizeString("Close Preview", 194);
		Description = LocalizeString("Close preview tab", 195);
	}

	public override Task ExecuteWith(RCE rce)
	{
		rce.GetModel().Codes.Preview = null;

		return Task.CompletedTask;
	}

	public override void UpdateState(RCE rce)
	{
		// The base state is computed first, because the `&=` that follows can only narrow it. With
		// no preview the command is disabled; otherwise the base result stands.
		base.UpdateState(rce);

		// Override enabled state
		Enabled &= rce.GetModel().Codes.HasPreview;
	}
}
