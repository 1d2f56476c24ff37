// Stand-in for the host scripting core (Rhino.Runtime.Code): the resources of a project; adding and removing them raises Changed.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResources : IEnumerable<ProjectResource>
{
  readonly List<ProjectResource> m_resources = new List<ProjectResource>();

  public event Action<ProjectResources, ProjectResourcesChangedEventArgs> Changed;

  public ProjectResource Add(Uri uri)
  {
    var resource = new ProjectResource(uri);
    m_resources.Add(resource);
    Changed?.Invoke(this, new ProjectResourcesChangedEventArgs(new[] { new Change<ProjectResource>(ChangeKind.Add, resource) }));
    return resource;
  }

  public void Remove(ProjectResource resource)
  {
    if (m_resources.Remove(resource))
      Changed?.Invoke(this, new ProjectResourcesChangedEventArgs(new[] { new Change<ProjectResource>(ChangeKind.Remove, resource) }));
  }

  /// <summary>The resources that are assemblies, as references of a build.</summary>
  public IEnumerable<CompileReference> GetCompileReferences()
    => m_resources
      .Where(r => r.Uri.IsAbsoluteUri && r.Uri.IsFile && r.Uri.LocalPath.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
      .Select(r => CompileReference.FromPath(r.Uri.LocalPath))
      .ToArray();

  public IEnumerator<ProjectResource> GetEnumerator() => m_resources.ToList().GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
