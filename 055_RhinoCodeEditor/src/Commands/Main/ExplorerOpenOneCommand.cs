using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to open a single script from the Explorer panel.
/// </summary>
[CommandIdentity("editor.explorerOpenOne", exposure: CommandExposure.Hidden)]
public class ExplorerOpenOneCommand<TEditor>
	: ExplorerOpenOneCommand<TEditor, IMainExplorer>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerOpenOneCommand{TEditor}"/> class.
	/// </summary>
	/// <param name="editor">The editor to open the script with.</param>
	/// <param name="item">The explorer item to open.</param>
	public ExplorerOpenOneCommand(TEditor editor, IExplorerItem item)
		: base(editor, AddOptions.Default(), item)
	{
		this.Title = "Open".Localize();
		this.Description = "Open script to edit".Localize();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerOpenOneCommand{TEditor}"/> class.
	/// </summary>
	/// <param name="editor">The editor to open the script with.</param>
	/// <param name="item">The explorer item to open.</param>
	public ExplorerOpenOneCommand(TEditor editor, IExplorerItem item, int index)
		: base(editor, AddOptions.Default(), item, index)
	{
		this.Title = "Open".Localize();
		this.Description = "Open script to edit".Localize();
	}

	/// <inheritdoc/>
	protected override IMainExplorer GetLibraryAspect(TEditor editor)
	{
		// The item is resolved against the Explorer aspect of the same editor passed to the
		// constructor.
		return editor.Explorer;
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Opening Project Script".Localize();
	}
}
