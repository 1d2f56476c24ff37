using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to clear the search text from the Explorer panel.
/// </summary>
[CommandIdentity("editor.explorerClearSearch", exposure: CommandExposure.Hidden)]
public class ExplorerClearSearchCommand<TEditor>
	: LibraryClearSearchCommand<TEditor, IMainExplorer>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerClearSearchCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerClearSearchCommand()
	{
		this.Title = "Clear Search (Explorer)".Localize();
		this.Description = "Clear search box and show all scripts in Explorer panel".Localize();
	}

	/// <inheritdoc/>
	protected override IMainExplorer GetLibraryAspect(TEditor editor)
	{
		// The search that gets cleared is the Explorer's. The filters come from this same aspect
		// via GetFilters.
		return editor.Explorer;
	}

	/// <inheritdoc/>
	protected override ILibraryFiltersAspect GetFilters(IMainExplorer aspect)
	{
		// The filters aspect holds the search text that the base command resets.
		return aspect.FiltersAspect;
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Clearing Search".Localize();
	}
}
