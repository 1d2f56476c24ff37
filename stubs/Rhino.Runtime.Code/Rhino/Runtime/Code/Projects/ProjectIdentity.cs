// Stand-in for the host scripting core (Rhino.Runtime.Code): what a project says about itself: id, name, version, authors and publishing details.
using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Projects;

public class ProjectIdentity
{
  public Guid UniqueId { get; set; } = Guid.NewGuid();
  public string Name { get; set; } = string.Empty;
  public string Description { get; set; } = string.Empty;
  public ProjectVersion Version { get; set; } = ProjectVersion.Default;
  public PublisherIdentity Publisher { get; set; } = PublisherIdentity.Empty;
  public string[] Tags { get; set; } = Array.Empty<string>();
  public Uri Url { get; set; }
  public string Copyright { get; set; } = string.Empty;
  public string License { get; set; } = string.Empty;
  public SvgSet Image { get; set; } = SvgSet.Empty;
}
