/*
 * Opens a fixed online scripting guides page in the default browser through `Utilities.OpenUrl`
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
/// Opens scripting guide page in default browser
/// </summary>
[CommandId("editor.openScriptingGuides", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class OpenScriptingGuidesCommand : WithEnabledCommand
{
	public OpenScriptingGuidesCommand()
	{
		Title       = LocalizeString("Scripting Guide...", 531);
		Description = LocalizeString("Open online scripting guides in browser", 624);
	}

	public override Task ExecuteWith(RCE rce)
	{
		Utilities.OpenUrl("https://developer.priviza.com/guides/scripting/");

		return Task.CompletedTask;
	}
}
