// Stand-in for the host scripting core (Rhino.Runtime.Code): the resources of a project; adding and removing them raises Changed.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResources : IEnumerable<ProjectResource>, ISerializable
{
  readonly List<ProjectResource> m_resources = new List<ProjectResource>();

  /// <summary>Adds the file at <paramref name="path"/>.</summary>
  public ProjectResource Add(string path) => Add(path.ToUri());

  /// <summary>Adds <paramref name="resource"/> as it is (its id kept).</summary>
  public void Add(ProjectResource resource) => m_resources.Add(resource);

  /// <summary>The resources that are assemblies.</summary>
  public IEnumerable<ProjectResource> GetResourceLibraries() => m_resources.Where(r => r.IsLibrary).ToArray();

  /// <summary>A copy whose resources in <paramref name="location"/> have locations relative to it.</summary>
  public ProjectResources ToRelativeResources(Uri location)
  {
    var resources = new ProjectResources();
    foreach (var r in m_resources)
      resources.Add(new ProjectResource(r.Id, r.Uri.IsAbsoluteUri && location.IsBaseOf(r.Uri) ? location.GetRelativeUri(r.Uri) : r.Uri));
    return resources;
  }

  /// <summary>A copy whose relative locations are resolved against <paramref name="location"/>.</summary>
  public ProjectResources ToAbsoluteResources(Uri location)
  {
    var resources = new ProjectResources();
    foreach (var r in m_resources)
      resources.Add(new ProjectResource(r.Id, r.Uri.IsAbsoluteUri ? r.Uri : new Uri(location, r.Uri)));
    return resources;
  }

  public void Read(IReader reader)
  {
    if (reader.ToArray<ProjectResource>().TryReadArray(out var resources))
    {
      m_resources.Clear();
      m_resources.AddRange(resources);
    }
  }

  public void Write(IWriter writer)
  {
    using var array = writer.ToArray<ProjectResource>();
    array.WriteArray(m_resources.ToArray());
  }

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
