using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to rename a single script in the Explorer panel.
/// </summary>
[CommandIdentity("editor.explorerRenameOne", exposure: CommandExposure.Hidden)]
public class ExplorerRenameOneCommand<TEditor>
	: SiteRenameOneCommand<
		TEditor, Window, IMainExplorer, ScriptRenameVM, EditorRenameDialog>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerRenameOneCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerRenameOneCommand()
	{
		this.Title = "Rename".Localize();
		this.Description = "Rename this item".Localize();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerRenameOneCommand{TEditor}"/> class
	/// with the specified editor and site item.
	/// </summary>
	/// <param name="editor">The editor the command works on.</param>
	/// <param name="item">The site item to rename.</param>
	public ExplorerRenameOneCommand(TEditor editor, IExplorerItem item)
		: base(editor, item)
	{
		this.Title = "Rename".Localize();
		this.Description = "Rename this item".Localize();
	}

	/// <inheritdoc/>
	protected override IMainExplorer GetLibraryAspect(TEditor editor)
	{
		return editor.Explorer;
	}

	/// <inheritdoc/>
	protected override ILibrary GetLibrary(IMainExplorer aspect)
	{
		return aspect.Library;
	}

	/// <inheritdoc/>
	protected override ScriptRenameVM CreateScriptRenameAspect(
		LanguageIdentity id, ICode code)
	{
		// With a language identity this overload is used. Without one, the single-argument
		// overload below is used.
		return new ScriptRenameVM(id, code);
	}

	/// <inheritdoc/>
	protected override ScriptRenameVM CreateScriptRenameAspect(ICode code)
	{
		return new ScriptRenameVM(code);
	}

	/// <inheritdoc/>
	protected override EditorRenameDialog BeginDialog(
		Window parent, ScriptRenameVM aspect, ICode _)
	{
		// The parent window is passed to the dialog so it opens owned by the editor window.
		var d = new EditorRenameDialog(parent, aspect);
		// The OneWay binding makes the dialog follow theme changes from the registry without
		// writing back to it.
		d.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);

		return d;
	}

	/// <inheritdoc/>
	protected override void EndDialog(EditorRenameDialog dialog)
	{
		// DataContext is cleared before the base ends the dialog, so the dialog's bindings let go
		// of the rename view model.
		dialog.DataContext = null;
		base.EndDialog(dialog);
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Editing Script".Localize();
	}
}
