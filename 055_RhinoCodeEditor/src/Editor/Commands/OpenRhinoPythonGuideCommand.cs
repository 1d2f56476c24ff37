/*
 * Opens a fixed Rhino.Python online guide page in the default browser through `Utilities.OpenUrl`
 * and returns a completed task. No state override is present, so availability comes from
 * `WithEnabledCommand` alone.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens rhinopython guide page in default browser
/// </summary>
[CommandId("editor.openRhinoPythonGuide", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class OpenRhinoPythonGuideCommand : WithEnabledCommand
{
	public OpenRhinoPythonGuideCommand()
	{
		Title       = LocalizeString("Rhino.Python Online...", 210);
		Description = LocalizeString("Open Rhino.Python online guide in browser", 211);
	}

	public override Task ExecuteWith(RCE rce)
	{
		Utilities.OpenUrl("https://developer.priviza.com/guides/rhinopython/");

		return Task.CompletedTask;
	}
}
