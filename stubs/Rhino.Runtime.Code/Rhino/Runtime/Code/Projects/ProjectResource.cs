// Stand-in for the host scripting core (Rhino.Runtime.Code): a resource file of a project (an assembly or a data file), by its uri.

namespace Rhino.Runtime.Code.Projects;

public class ProjectResource : ISerializable
{
  [DataConstructor]
  ProjectResource() { }

  public ProjectResource(Uri uri) : this(Guid.NewGuid(), uri) { }

  public ProjectResource(Guid id, Uri uri)
  {
    Id = id;
    Uri = uri;
    Title = uri.GetNameWithoutSeparator();
  }

  public Guid Id { get; private set; }
  public Uri Uri { get; private set; }
  public string Title { get; private set; }

  /// <summary>The resource is an assembly the project's codes reference.</summary>
  public bool IsLibrary => Title.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);

  public void Read(IReader reader)
  {
    Id = reader.ReadGuid("id");
    reader.TryReadUri("uri", out var uri);
    Uri = uri;
    Title = uri.GetNameWithoutSeparator();
  }

  public void Write(IWriter writer)
  {
    writer.WriteGuid("id", Id);
    writer.WriteUri("uri", Uri);
  }
}
