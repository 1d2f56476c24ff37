// Stand-in for the host scripting core (Rhino.Runtime.Code): the build settings of a project: where it is built and its tests are, and the chosen build, server and publish target.

namespace Rhino.Runtime.Code.Projects;

public class ProjectSettings
{
  public Uri BuildPath { get; set; }
  public Uri TestsPath { get; set; }
  public ProjectPackageBuild PackageBuild { get; set; }
  public ProjectPackageServer PackageServer { get; set; }
  public ProjectPublishTarget PublishTarget { get; set; }
}
