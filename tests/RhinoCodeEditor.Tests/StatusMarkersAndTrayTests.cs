using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using static RhinoCodeEditor.Tests.EditorWindow;

namespace RhinoCodeEditor.Tests;

public class StatusMarkersAndTrayTests
{
  // The projects panel's header dot marks the project while it differs from its storage, and not once it is saved.
  [Fact]
  public void ProjectsPanel_ModifiedMarker_FollowsUnsavedChanges()
  {
    var a = Open();
    try
    {
      var marked = OnUI(() =>
      {
        var projects = (MainProjectsVM)a.Model.Projects;
        var marker = new MainProjects { DataContext = projects }.Children.OfType<MarkerDot>().Single();
        var status = typeof(MainProjectsVM).GetProperty(nameof(IMainProjects.StoredStatus))!;
        status.SetValue(projects, StorageStatus.Stored);
        var whileModified = marker.IsModified;
        status.SetValue(projects, StorageStatus.UpToDate);
        return (whileModified, marker.IsModified);
      });

      Assert.Equal((true, false), marked);
    }
    finally
    {
      a.Close();
    }
  }
}
