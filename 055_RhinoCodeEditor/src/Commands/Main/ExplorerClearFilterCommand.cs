using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to clear the filter for the Explorer panel.
/// </summary>
[CommandIdentity("editor.explorerClearFilter", exposure: CommandExposure.Hidden)]
public class ExplorerClearFilterCommand<TEditor>
	: SiteClearFilterCommand<TEditor, IMainExplorer>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerClearFilterCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerClearFilterCommand()
	{
		this.Title = "Show All Scripts (Explorer)".Localize();
		this.Description =
			"Clear filter and show scripts of all languages in Explorer panel".Localize();
	}

	/// <inheritdoc/>
	protected override IMainExplorer GetLibraryAspect(TEditor editor)
	{
		// This resets the Explorer's filter only, and it shares its error text with the filter
		// command.
		return editor.Explorer;
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Filtering Scripts".Localize();
	}
}
