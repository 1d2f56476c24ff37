// Stand-in for the host scripting core (Rhino.Runtime.Code): what a project says about itself: id, name, version, authors and publishing details; read and written with the project.
using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Projects;

public class ProjectIdentity : ISerializable
{
  protected ImageSet m_image = SvgSet.Empty;

  public Guid UniqueId { get; set; } = Guid.NewGuid();
  public string Name { get; set; } = string.Empty;
  public string Description { get; set; } = string.Empty;
  public ProjectVersion Version { get; set; } = ProjectVersion.Default;
  public PublisherIdentity Publisher { get; set; } = PublisherIdentity.Empty;
  public string[] Tags { get; set; } = Array.Empty<string>();

  /// <summary>The project's web page; an empty uri when it has none.</summary>
  public Uri Url { get; set; } = new Uri(string.Empty, UriKind.Relative);
  public string Copyright { get; set; } = string.Empty;
  public string License { get; set; } = string.Empty;

  public ImageSet Image
  {
    get => m_image;
    set
    {
      m_image = value ?? SvgSet.Empty;
      OnImageSet();
    }
  }

  /// <summary>Called after <see cref="Image"/> is set.</summary>
  protected virtual void OnImageSet() { }

  protected virtual void ReadImage(IReader reader, string name) { }

  protected virtual void WriteImage(IWriter writer, string name) { }

  public virtual void Read(IReader reader)
  {
    if (reader.TryReadGuid("id", out var id)) UniqueId = id;
    if (reader.TryReadString("name", out var name)) Name = name;
    if (reader.TryReadString("description", out var description)) Description = description;
    if (reader.TryRead<ProjectVersion>("version", out var version)) Version = version;
    if (reader.TryRead<PublisherIdentity>("publisher", out var publisher)) Publisher = publisher;
    if (reader.TryReadString("tags", out var tags)) Tags = tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
    if (reader.TryReadUri("url", out var url)) Url = url;
    if (reader.TryReadString("copyright", out var copyright)) Copyright = copyright;
    if (reader.TryReadString("license", out var license)) License = license;
    ReadImage(reader, "image");
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteGuid("id", UniqueId);
    writer.WriteString("name", Name);
    writer.WriteString("description", Description);
    writer.Write("version", Version);
    writer.Write("publisher", Publisher);
    writer.WriteString("tags", string.Join(",", Tags));
    writer.WriteUri("url", Url);
    writer.WriteString("copyright", Copyright);
    writer.WriteString("license", License);
    WriteImage(writer, "image");
  }
}
