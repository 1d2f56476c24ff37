/*
 * Opens a fixed Rhino.Python online samples page in the default browser through
 * `Utilities.OpenUrl` and returns a completed task. No state override is present, so availability
 * comes from `WithEnabledCommand` alone.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens rhinopython samples page in default browser
/// </summary>
[CommandId("editor.openRhinoPythonSamples", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class OpenRhinoPythonSamplesCommand : WithEnabledCommand
{
	public OpenRhinoPythonSamplesCommand()
	{
		Title       = LocalizeString("Rhino.Python Samples...", 212);
		Description = LocalizeString("Open Rhino.Python online samples in browser", 213);
	}

	public override Task ExecuteWith(RCE rce)
	{
		Utilities.OpenUrl("https://developer.priviza.com/samples/#rhinopython");

		return Task.CompletedTask;
	}
}
