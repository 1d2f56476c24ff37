// Stand-in for the host scripting core (Rhino.Runtime.Code): the build settings of a project: where it is built and its tests are (relative to the project's folder unless absolute), and the chosen build, server and publish target; read and written with the project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectSettings : ISerializable
{
  public ProjectSettings() { }

  public ProjectSettings(ProjectPackageBuild buildTarget, ProjectPackageServer publishTarget)
  {
    PackageBuild = buildTarget;
    PackageServer = publishTarget;
  }

  public ProjectSettings(ProjectSettings settings)
  {
    BuildPath = settings.BuildPath;
    TestsPath = settings.TestsPath;
    PackageBuild = settings.PackageBuild;
    PackageServer = settings.PackageServer;
    PublishTarget = settings.PublishTarget;
  }

  public Uri BuildPath { get; set; } = new Uri("build", UriKind.Relative);
  public Uri TestsPath { get; set; } = new Uri("tests", UriKind.Relative);
  public ProjectPackageBuild PackageBuild { get; set; }
  public ProjectPackageServer PackageServer { get; set; }
  public ProjectPublishTarget PublishTarget { get; set; }

  public virtual void Read(IReader reader)
  {
    if (reader.TryReadUri("buildPath", out var buildPath)) BuildPath = buildPath;
    if (reader.TryReadUri("testsPath", out var testsPath)) TestsPath = testsPath;
    if (reader.TryRead<ProjectPackageBuild>("buildTarget", out var build)) PackageBuild = build;
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteUri("buildPath", BuildPath);
    writer.WriteUri("testsPath", TestsPath);
    if (PackageBuild is not null) writer.Write("buildTarget", PackageBuild);
  }
}
