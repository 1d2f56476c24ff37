// Stand-in for the host scripting core (Rhino.Runtime.Code): a folder of a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectPath : ILibraryPath
{
  public ProjectPath(Uri uri) { Uri = uri; }

  /// <summary>A project folder of the id <paramref name="id"/> (the project's own id, or the id of a kind of folder).</summary>
  public ProjectPath(Guid id, Uri uri, bool readOnly = false, bool readOnlyCollection = false) : this(uri)
  {
    Id = id;
    IsReadOnly = readOnly;
    IsReadOnlyCollection = readOnlyCollection;
  }

  /// <summary>A project folder of the id <paramref name="id"/> that holds codes of <paramref name="languageSpec"/>.</summary>
  public ProjectPath(Guid id, Uri uri, LanguageSpec languageSpec, bool readOnly = false, bool readOnlyCollection = false)
    : this(id, uri, readOnly, readOnlyCollection) => LanguageSpec = languageSpec;

  public Guid Id { get; }
  public bool IsReadOnlyCollection { get; }

  public Uri Uri { get; }
  public bool IsRoot { get; protected set; }
  public bool IsReadOnly { get; protected set; }
  public LanguageSpec LanguageSpec { get; protected set; } = LanguageSpec.Any;
}
