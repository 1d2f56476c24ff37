/*
 * Opens a fixed Rhino.Python fundamentals page in the default browser through `Utilities.OpenUrl`
 * and returns a completed task. The command has no state override, so its availability comes from
 * `WithEnabledCommand` alone.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens rhinopython basics page in default browser
/// </summary>
[CommandId("editor.openRhinoPythonBasics", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class OpenRhinoPythonBasicsCommand : WithEnabledCommand
{
	public OpenRhinoPythonBasicsCommand()
	{
		Title       = LocalizeString("Rhino.Python Fundamentals...", 206);
		Description = LocalizeString("Open Rhino.Python online guide in browser", 207);
	}

	public override Task ExecuteWith(RCE rce)
	{
		Utilities.OpenUrl("https://developer.priviza.com/api/RhinoScriptSyntax/");

		return Task.CompletedTask;
	}
}
