// Stand-in for the host scripting core (Rhino.Runtime.Code): one package build of a project: the host it is for and its title.
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Projects;

public class ProjectPackageBuild
{
  public ProjectPackageBuild(Host host, string title)
  {
    Host = host;
    Title = title;
  }

  protected ProjectPackageBuild() : this(Host.None, string.Empty) { }

  public Host Host { get; }
  public string Title { get; protected set; }

  public override string ToString() => Title;
}
