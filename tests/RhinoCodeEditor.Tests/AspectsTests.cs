using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Serialization.Json;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.PriviZa.Projects;
using RhinoCodeEditor.Components;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

public class AspectsTests
{
  // A project opened in the window (as its Open Project command does) while no code runs: its tray is enabled; it is
  // locked only while code runs.
  [Fact]
  public async Task OpenProject_WhileIdle_ProjectTrayIsEnabled()
  {
    var file = Path.Combine(Directory.CreateTempSubdirectory("rhproj_").FullName, "Tools.rhproj");
    var window = Open();
    try
    {
      OnUI(() =>
      {
        var project = new PriviZaProjectEditable();
        project.Identity.Name = "Tools";
        project.Store(new Uri(file).GetStorage());
      });
      Assert.True(await OnUI(() => window.Model.Projects.Open(new Uri(file))));

      Assert.False(OnUI(() => window.Model.Codes.IsRunning));
      Assert.True(OnUI(() => new MainProjects { DataContext = window.Model.Projects }.Children.OfType<TreeGridView>().Single().Enabled));
    }
    finally
    {
      window.Close();
    }
  }

  // A stored exclude filter whose pattern does not compile: it excludes no path, and is stored again as written.
  [Fact]
  public void BrowserFilter_PatternThatDoesNotCompile_ExcludesNothingAndIsStoredAsWritten()
  {
    var filter = new RegexBrowserPathFilter(null);
    filter.Read(JsonStream.GetReader("{\"pattern\": \"scripts[0-9\", \"excludePath\": true}", null));

    Assert.False(filter.Expression.IsMatch("scripts"));
    using var stream = new MemoryStream();
    using (var writer = JsonStream.GetWriter(stream, null))
      filter.Write(writer);
    Assert.Equal("{\"pattern\":\"scripts[0-9\",\"excludePath\":true}", Encoding.UTF8.GetString(stream.ToArray()));
  }
}
