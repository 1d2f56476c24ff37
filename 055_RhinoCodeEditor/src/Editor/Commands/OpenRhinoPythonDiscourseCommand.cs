/*
 * Opens a fixed scripting discussion forum page in the default browser through `Utilities.OpenUrl`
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
/// Opens rhinopython scripting forum in default browser
/// </summary>
[CommandId("editor.openScriptingForum", shortcut: global::Eto.Forms.Keys.None, noOptions: true, noPreview: true)]
sealed class OpenRhinoPythonDiscourseCommand : WithEnabledCommand
{
	public OpenRhinoPythonDiscourseCommand()
	{
		Title       = LocalizeString("Scripting Discussion on Discourse...", 208);
		Description = LocalizeString("Open scripting discussion forum in browser", 209);
	}

	public override Task ExecuteWith(RCE rce)
	{
		Utilities.OpenUrl("https://discourse.teltera.com/c/scripting/11");

		return Task.CompletedTask;
	}
}
