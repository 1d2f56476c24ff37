using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands.Main;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

public class ToggleAndExplorerFilterTests
{
  // A two-way toggle (as the language options' tab size) with a default of 4: its choices read "Default (4)" and "Custom".
  [Fact]
  public void TwoWayToggle_WithDefault_ChoicesAreLabelled()
  {
    var toggle = new EditorToggle2VM<int?>("Tab Size", "Set tab size") { Default = 4 };

    Assert.Equal(new[] { "Default (4)", "Custom" }, toggle.GetItems().Select(i => i.Text));
  }

  // The Explorer's filter menu built over the window (as its filter button opens it) while projects are listed: a click on
  // "Include Projects" hides the projects.
  sealed class ExplorerFilter : ExplorerFilterCommand<IMainEditor>
  {
    public ContextMenu Menu(IMainEditor editor)
    {
      Bind(editor);
      var menu = new ContextMenu();
      menu.Items.Add(new ButtonMenuItem());
      AppendAdditionalMenus(menu);
      return menu;
    }
  }

  [Fact]
  public void ExplorerFilter_IncludeProjectsClickedWhileListed_HidesProjects()
  {
    var window = Open();
    try
    {
      var filters = OnUI(() => window.Model.Explorer.FiltersAspect);
      Assert.Equal(EnumerateProjectKind.Include, OnUI(() => filters.EnumerateProjectsKind));

      OnUI(() => new ExplorerFilter().Menu(window.Model).Items.First(i => i.Text == "Include Projects").PerformClick());

      Assert.Equal(EnumerateProjectKind.Exclude, OnUI(() => filters.EnumerateProjectsKind));
    }
    finally
    {
      window.Close();
    }
  }
}
