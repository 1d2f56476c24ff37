/*
 * Opens a fixed acknowledgments web page in the default browser through `Utilities.OpenUrl` and
 * returns a completed task. It adds no state check, so whether it is available rests on
 * `WithEnabledCommand`.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens acknowledgments page in default browser
/// </summary>
[CommandId("editor.openAcknowledgments", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class OpenAcknowledgmentsCommand : WithEnabledCommand
{
	public OpenAcknowledgmentsCommand()
	{
		Title       = LocalizeString("Acknowledgments...", 622);
		Description = LocalizeString("Open acknowledgments page in browser", 623);
	}

	public override Task ExecuteWith(RCE rce)
	{
		Utilities.OpenUrl("https://www.priviza.com/acknowledgments/#script-editor");

		return Task.CompletedTask;
	}
}
