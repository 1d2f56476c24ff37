// Stand-in for the host scripting core (Rhino.Runtime.Code): a folder of a project.

namespace Rhino.Runtime.Code.Projects;

public class ProjectPath : ILibraryPath
{
  public ProjectPath(Uri uri) { Uri = uri; }

  /// <summary>A folder of the project <paramref name="projectId"/>.</summary>
  public ProjectPath(Guid projectId, Uri uri, bool readOnly = false, bool readOnlyCollection = false) : this(uri)
  {
    ProjectId = projectId;
    IsReadOnly = readOnly;
    IsReadOnlyCollection = readOnlyCollection;
  }

  /// <summary>A folder of the project <paramref name="projectId"/> that holds codes of <paramref name="languageSpec"/>.</summary>
  public ProjectPath(Guid projectId, Uri uri, LanguageSpec languageSpec, bool readOnly = false, bool readOnlyCollection = false)
    : this(projectId, uri, readOnly, readOnlyCollection) => LanguageSpec = languageSpec;

  public Guid ProjectId { get; }
  public bool IsReadOnlyCollection { get; }

  public Uri Uri { get; }
  public bool IsRoot { get; protected set; }
  public bool IsReadOnly { get; protected set; }
  public LanguageSpec LanguageSpec { get; protected set; } = LanguageSpec.Any;
}
