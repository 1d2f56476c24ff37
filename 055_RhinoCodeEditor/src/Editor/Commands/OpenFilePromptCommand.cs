/*
 * Lets the user pick one of the files listed in the explorer panel by awaiting the explorer's own
 * file prompt.
 */
using System;
using System.Threading.Tasks;

using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Prompts for files to open
/// </summary>
[CommandId("editor.openFilePrompt", shortcut: global::Eto.Forms.Keys.P, noOptions: true, noPreview: false)]
sealed class OpenFilePromptCommand : WithEditorReadyNotEmbeddedCommand
{
	public override StateScope StateScope   { get; protected set; } = StateScope.CurrentStateChange | StateScope.ExplorerDirectoryChanged;

	public OpenFilePromptCommand()
	{
		Title       = LocalizeString("Open File Prompt", 202);
		Description = LocalizeString("Open from a list of files shown in explorer panel", 203);
	}

	public override async Task ExecuteWith(RCE rce)
	{
		await rce.Browser.Explorer.PromptFiles(rce);
	}

	public override void UpdateState(RCE rce)
	{
		base.UpdateState(rce);

		// The explorer can be null, so that case disables the command before `HasLibrary` is read.
		// Otherwise the base result is kept only while the explorer has a library.
		if (rce.Browser.Explorer is null)
		{
			Enabled = false;
			return;
		}

		Enabled = Enabled && rce.Browser.Explorer.HasLibrary;
	}
}
