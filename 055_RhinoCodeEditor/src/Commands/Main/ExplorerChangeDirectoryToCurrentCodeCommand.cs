using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to change the Explorer site to the current code path.
/// </summary>
[CommandIdentity("editor.explorerChangeDirActiveCode")]
public class ExplorerChangeDirectoryToCurrentCodeCommand<TEditor>
	: ExplorerChangeDirectoryToCurrentCodeCommand<TEditor, Window>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerChangeDirectoryToCurrentCodeCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerChangeDirectoryToCurrentCodeCommand()
	{
		this.Title = "Explore Path".Localize();
		this.Description = "Open script location in Explorer panel".Localize();
	}

	/// <inheritdoc/>
	public override async Task Execute(Window parent, CancellationToken token)
	{
		// The base change runs first. The Explorer tray is then selected and made visible so the
		// user sees the script's folder.
		await base.Execute(parent, token);

		m_editor.CurrentBrowser = BrowserTray.Explorer;
		m_editor.ShowBrowser = true;
	}

	/// <inheritdoc/>
	protected override StorageSiteTheme GetStorageSiteTheme()
	{
		// This command needs no site theme, because the folder comes from the current script
		// rather than a picker.
		return StorageSiteTheme.Empty;
	}

	/// <inheritdoc/>
	protected override string GetSiteOpenPrompt()
	{
		// An empty prompt, since no folder selection dialog is involved.
		return string.Empty;
	}

	/// <inheritdoc/>
	protected override string GetActionTitle()
	{
		return "Explore Script Directory".Localize();
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Exploring Script Directory".Localize();
	}
}
