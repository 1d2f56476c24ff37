/*
 * Shows the editor options dialog for the given editor instance, with the Comma key as its
 * shortcut. The returned task completes once `ShowDialog` returns, and the command adds no enabled
 * check beyond `WithInitCommand`.
 */
using System.Threading.Tasks;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Editor.Dialogs;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Options;

using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens editor options dialog
/// </summary>
[CommandId("editor.editorOptions", shortcut: global::Eto.Forms.Keys.Comma, noOptions: true, noPreview: true)]
sealed class OpenEditorOptionsCommand : WithInitCommand
{
	public OpenEditorOptionsCommand()
	{
		Title       = LocalizeString("Options", 200);
		Description = LocalizeString("Open script editor options", 201);
	}

	public override Task ExecuteWith(RCE rce)
	{
		EditorOptionsDialog.ShowDialog(rce);

		return Task.CompletedTask;
	}
}
