/*
 * Opens a fixed help topics page in the default browser through `Utilities.OpenUrl` and returns a
 * completed task. It has no state override, so its enabled state comes from `WithEnabledCommand`
 * alone.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens help topics page in default browser
/// </summary>
[CommandId("editor.openHelpTopics", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class OpenHelpTopicsCommand : WithEnabledCommand
{
	public OpenHelpTopicsCommand()
	{
		Title       = LocalizeString("Help Topics...", 204);
		Description = LocalizeString("Open help topics page in browser", 205);
	}

	public override Task ExecuteWith(RCE rce)
	{
		Utilities.OpenUrl("https://developer.priviza.com/api/RhinoScriptSyntax/");

		return Task.CompletedTask;
	}
}
