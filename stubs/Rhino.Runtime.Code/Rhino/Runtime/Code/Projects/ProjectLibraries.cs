// Stand-in for the host scripting core (Rhino.Runtime.Code): the libraries of a project; adding and removing them raises Changed (when events are on).

namespace Rhino.Runtime.Code.Projects;

public class ProjectLibraries : IEnumerable<ILanguageLibrary>
{
  readonly List<ILanguageLibrary> m_libraries = new List<ILanguageLibrary>();

  public bool Events { get; set; }
  public LibraryEventFilter EventsFilter { get; set; }

  public event Action<ProjectLibraries, ProjectLibrariesChangedEventArgs> Changed;

  public void Add(ILanguageLibrary library)
  {
    m_libraries.Add(library);
    Raise(ChangeKind.Add, library);
  }

  public void Remove(ILanguageLibrary library)
  {
    if (m_libraries.Remove(library))
      Raise(ChangeKind.Remove, library);
  }

  /// <summary>The library of the project that holds <paramref name="code"/>.</summary>
  public bool TryFindLibrary(ICode code, out ILanguageLibrary library)
  {
    library = m_libraries.FirstOrDefault(l => l.FindCode(code) is not null);
    return library is not null;
  }

  void Raise(ChangeKind kind, ILanguageLibrary library)
  {
    if (Events)
      Changed?.Invoke(this, new ProjectLibrariesChangedEventArgs(new[] { new Change<ILanguageLibrary>(kind, library) }));
  }

  public IEnumerator<ILanguageLibrary> GetEnumerator() => m_libraries.ToList().GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
