// Stand-in for the host scripting core (Rhino.Runtime.Code): a resource file of a project (an assembly or a data file), by its uri.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResource
{
  public ProjectResource(Uri uri)
  {
    Uri = uri;
    Title = uri.GetNameWithoutSeparator();
  }

  public Uri Uri { get; }
  public string Title { get; }
}
