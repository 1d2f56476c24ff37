/*
 * Points the inherited clear-directory command at the editor's Explorer aspect and gives it
 * Explorer-specific titles and error text.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to clear directory for explorer.
/// </summary>
[CommandIdentity("editor.explorerClearDir")]
public class ExplorerClearDirectoryCommand<TEditor>
	: SiteClearDirectoryCommand<TEditor, Window>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerClearDirectoryCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerClearDirectoryCommand()
	{
		this.Title = "Clear Explorer".Localize();
		this.Description = "Clear folders and files from Explorer panel".Localize();
	}

	/// <inheritdoc/>
	protected override ISiteAspect GetSiteLibraryAspect(TEditor editor)
	{
		// The aspect is read from the editor passed in, not from a stored field.
		return editor.Explorer;
	}

	/// <inheritdoc/>
	protected override StorageSiteTheme GetStorageSiteTheme()
	{
		// Returns the empty theme; together with the empty prompt below, this command supplies no
		// picker text or theme, unlike the change-directory command.
		return StorageSiteTheme.Empty;
	}

	/// <inheritdoc/>
	protected override string GetSiteOpenPrompt()
	{
		return string.Empty;
	}

	/// <inheritdoc/>
	protected override string GetActionTitle()
	{
		return "Clear Explorer Directory".Localize();
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Clearing Explorer".Localize();
	}
}
