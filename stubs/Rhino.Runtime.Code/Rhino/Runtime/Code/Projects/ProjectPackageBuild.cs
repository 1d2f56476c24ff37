// Stand-in for the host scripting core (Rhino.Runtime.Code): one package build of a project: its title, the host it
// is for, and the slug that names its build folder and package ("rh8", "rh8_1-mac").
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Projects;

public class ProjectPackageBuild : ISerializable
{
  public ProjectPackageBuild(string title, string appName, HostVersionSpec hostVersion, TargetOS os, TargetArchitecture arch, string slug)
  {
    Title = title ?? string.Empty;
    Host = new HostSpec(appName, hostVersion, os, arch);
    Slug = slug ?? string.Empty;
  }

  [DataConstructor]
  protected ProjectPackageBuild() : this(string.Empty, string.Empty, new HostVersionSpec(-1), TargetOS.Any, TargetArchitecture.Any, string.Empty) { }

  public HostSpec Host { get; private set; }
  public string Title { get; protected set; }
  public string Slug { get; private set; }

  public void Read(IReader reader)
  {
    if (reader.TryReadString("title", out var title)) Title = title;
    if (reader.TryRead<HostSpec>("host", out var host)) Host = host;
    if (reader.TryReadString("slug", out var slug)) Slug = slug;
  }

  public void Write(IWriter writer)
  {
    writer.WriteString("title", Title);
    writer.Write("host", Host);
    writer.WriteString("slug", Slug);
  }

  public override string ToString() => Title;
}
