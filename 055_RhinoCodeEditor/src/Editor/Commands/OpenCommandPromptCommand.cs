/*
 * Hands off to the editor's command prompt through `PromptCommands` and completes synchronously.
 * Its shortcut combines Shift and P, and it adds no enabled check beyond those of
 * `WithInitCommand`.
 */
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Prompts for editor commands/operations
/// </summary>
[CommandId("editor.openCommandPrompt", shortcut: global::Eto.Forms.Keys.Shift | global::Eto.Forms.Keys.P, noOptions: true, noPreview: false)]
sealed class OpenCommandPromptCommand : WithInitCommand
{
	public OpenCommandPromptCommand()
	{
		Title       = LocalizeString("Open Command Prompt", 196);
		Description = LocalizeString("Open editor command prompt", 197);
	}

	public override Task ExecuteWith(RCE rce)
	{
		rce.PromptCommands();

		return Task.CompletedTask;
	}
}
