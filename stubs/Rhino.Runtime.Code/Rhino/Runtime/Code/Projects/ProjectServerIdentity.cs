// Stand-in for the host scripting core (Rhino.Runtime.Code): the identity of a project server.

namespace Rhino.Runtime.Code.Projects;

public class ProjectServerIdentity
{
  public ProjectServerIdentity(string name, string id)
  {
    Name = name ?? string.Empty;
    Id = id ?? string.Empty;
  }

  public string Name { get; }
  public string Id { get; }

  public override string ToString() => Id;
}
