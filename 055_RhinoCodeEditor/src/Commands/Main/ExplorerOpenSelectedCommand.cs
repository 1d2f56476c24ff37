using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to open selected scripts in the Explorer panel.
/// </summary>
[CommandIdentity("editor.explorerOpenSelected", exposure: CommandExposure.Hidden)]
public class ExplorerOpenSelectedCommand<TEditor>
	: ExplorerOpenSelectedCommand<TEditor, IMainExplorer>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerOpenSelectedCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerOpenSelectedCommand()
		: base(AddOptions.Default())
	{
		this.Title = "Open".Localize();
		this.Description = "Open selected script to edit".Localize();
	}

	/// <inheritdoc/>
	protected override IMainExplorer GetLibraryAspect(TEditor editor)
	{
		// The selection is read from the Explorer aspect, so opening acts on what is selected in
		// that panel.
		return editor.Explorer;
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Opening Script".Localize();
	}
}
