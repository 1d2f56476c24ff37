using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to add a new script to the Explorer.
/// </summary>
[CommandIdentity("editor.explorerAddCode", exposure: CommandExposure.Hidden)]
public class ExplorerAddScriptCommand<TEditor>
	: EditorCommand<TEditor, Window>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerAddScriptCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerAddScriptCommand()
	{
		this.Title = "Add New Script".Localize();
		this.Description = "Add new script to directory currently set in Explorer panel".Localize();
	}

	/// <inheritdoc/>
	public override void Bind(TEditor editor)
	{
		base.Bind(editor);

		// CanExecute is recomputed whenever either property changes, so the command follows the
		// Explorer state without polling.
		Bind(OnModelChanged, editor.Explorer, nameof(editor.Explorer.IsMutable));
		Bind(OnModelChanged, editor.Explorer, nameof(editor.Explorer.IsLibraryChanging));
	}

	/// <inheritdoc/>
	public override Task Execute(Window parent, CancellationToken token)
	{
		// When no add menu is available, nothing is shown and the task still completes normally.
		if (m_editor.Explorer.TryGetAddMenu(out IGroupMenu m))
		{
			// The menu is rebuilt on each execute from the current group menus and theme.
			EditorMenu menu = new()
			{
				DataStore = m.Menus,
				Theme = m_editor.Theme
			};

			menu.Show(parent);
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Called when the model of the editor changes.
	/// </summary>
	protected virtual void OnModelChanged()
	{
		// Adding is allowed only while the site is mutable and no library change is in progress,
		// so scripts are never added mid-change.
		CanExecute = m_editor.Explorer.IsMutable
			&& !m_editor.Explorer.IsLibraryChanging;
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Adding New Script".Localize();
	}
}
