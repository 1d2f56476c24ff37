using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Represents a filter command for the Explorer panel.
/// </summary>
[CommandIdentity("editor.explorerFilter", exposure: CommandExposure.Hidden)]
public class ExplorerFilterCommand<TEditor> : SiteFilterCommand<TEditor, IMainExplorer>
	where TEditor : IMainEditor
{
	/// <summary>
	/// Gets the toggle include projects title.
	/// </summary>
	protected string m_includeProjectsTitle;

	/// <summary>
	/// Gets the toggle include projects description.
	/// </summary>
	protected string m_includeProjectsDesc;

	/// <summary>
	/// Initializes a new instance of the <see cref="ExplorerFilterCommand{TEditor}"/> class.
	/// </summary>
	public ExplorerFilterCommand()
	{
		m_includeProjectsTitle = "Include Projects".Localize();
		m_includeProjectsDesc = "Toggle showing or hiding projects".Localize();
		this.Title = "Filter Scripts (Explorer)".Localize();
		this.Description = "Filter scripts by language or project in Explorer panel".Localize();
	}

	/// <inheritdoc/>
	protected override void AppendAdditionalMenus(ContextMenu menu)
	{
		base.AppendAdditionalMenus(menu);

		var filters = GetSiteLibraryAspect(m_editor).FiltersAspect;
		// The toggle shows as checked when projects are listed (any kind but Exclude), and this
		// value is captured once when the menu is built.
		bool includesProjects = filters.EnumerateProjectsKind
			!= EnumerateProjectKind.Exclude;

		// The toggle is enabled only when the filters report that projects can be enumerated.
		var includeProjects = CreateToggleMenu(
			m_includeProjectsTitle, m_includeProjectsDesc,
			filters.CanEnumerateProjects, includesProjects, () =>
		{
			// Clicking flips from the captured state: listed projects become Exclude, and Exclude
			// becomes Include. The menu is rebuilt on the next open, so the captured value
			// stays current.
			filters.EnumerateProjectsKind = includesProjects
				? EnumerateProjectKind.Exclude
				: EnumerateProjectKind.Include;
		});

		// The item is inserted just before the last existing item, so the base's final entry stays
		// at the bottom. This needs at least one item, because an empty menu gives index -1 and
		// Insert throws.
		menu.Items.Insert(menu.Items.Count - 1, includeProjects);
	}

	/// <inheritdoc/>
	protected override IMainExplorer GetSiteLibraryAspect(TEditor editor)
	{
		return editor.Explorer;
	}

	/// <inheritdoc/>
	protected override string GetErrorMessage()
	{
		return "Error Filtering Scripts".Localize();
	}
}
