using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using GH_IO.Serialization;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Projects;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

// The project tray's menus of a project of part 003's project server, opened in the script editor window.
public class ProjectMenuTests
{
  // The nodes of the project tray's tree (the root's children are shown, as the tray opens a project).
  static IEnumerable<MainProjectsVM.TreeProjectItem> Nodes(IEnumerable<ITreeGridItem> items)
    => items.OfType<MainProjectsVM.TreeProjectItem>()
      .SelectMany(i => Nodes(Enumerable.Range(0, ((IDataStore<ITreeGridItem>)i).Count).Select(n => ((IDataStore<ITreeGridItem>)i)[n])).Prepend(i));

  // The Components folder's menu offers "Link Grasshopper 1 File"; run, it links the node-editor definition picked in
  // the file dialog into the project as a component source.
  [Fact]
  public async Task ComponentsFolderMenu_LinksANodeEditorDefinitionAsAComponentSource()
  {
    var dir = Directory.CreateTempSubdirectory("rhproj_").FullName;
    var definition = Path.Combine(dir, "Widgets.ghx");
    File.WriteAllText(definition, new GH_Archive().Serialize_Xml());
    var file = Path.Combine(dir, "Tools.rhproj");
    Eto.Headless.Platform.DialogAnswer = title => title == "Open Project" ? file : definition;
    var window = Open();
    try
    {
      OnUI(() =>
      {
        var project = new PriviZaProjectEditable();
        project.Identity.Name = "Tools";
        project.Store(new Uri(file).GetStorage());
      });
      await window.Execute(window.Model.Commands.ProjectOpenCommand);
      var projects = (MainProjectsVM)window.Model.Projects;
      var components = await Until(() => Nodes(projects.Tree).FirstOrDefault(i => i.TryGet(out ProjectPath p) && p.Id == PriviZaProject.GrasshopperPathId),
        i => i is not null, "the project's Components folder in the tray");

      var menu = OnUI(() => projects.TryGetMenu(components, out var m) ? m : null);
      var link = Assert.Single(menu.Menus.OfType<CommandMenu>(), m => m.Command.Title == "Link Grasshopper 1 File").Command;
      await window.Execute(link);

      var source = Assert.Single(((PriviZaProjectEditable)window.Model.Projects.Current).GetCodes().OfType<PriviZaComponentSourceEditable>());
      Assert.Equal(definition, source.Uri.LocalPath);
    }
    finally
    {
      Eto.Headless.Platform.DialogAnswer = null;
      window.Close();
    }
  }
}
