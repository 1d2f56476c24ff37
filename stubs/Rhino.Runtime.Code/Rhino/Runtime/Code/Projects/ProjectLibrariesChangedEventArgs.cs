// Stand-in for the host scripting core (Rhino.Runtime.Code): the libraries added to or removed from a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectLibrariesChangedEventArgs : EventArgs
{
  public ProjectLibrariesChangedEventArgs(IEnumerable<Change<ILanguageLibrary>> changes) { Changes = changes.ToArray(); }

  public Change<ILanguageLibrary>[] Changes { get; }
}
