// Stand-in for the host scripting core (Rhino.Runtime.Code): a folder of a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectPath : ILibraryPath
{
  public ProjectPath(Uri uri) { Uri = uri; }

  public Uri Uri { get; }
  public bool IsRoot { get; protected set; }
  public bool IsReadOnly { get; protected set; }
  public LanguageSpec LanguageSpec { get; protected set; } = LanguageSpec.Any;
}
