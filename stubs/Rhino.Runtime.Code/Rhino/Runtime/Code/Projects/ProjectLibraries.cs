// Stand-in for the host scripting core (Rhino.Runtime.Code): the libraries of a project; adding and removing them raises Changed (when events are on). Read and written with the project by the project's own kind of libraries.

namespace Rhino.Runtime.Code.Projects;

public class ProjectLibraries : IEnumerable<ILanguageLibrary>, ISerializable
{
  protected HashSet<ILanguageLibrary> m_libraries = new HashSet<ILanguageLibrary>();

  public ProjectLibraries() { }

  protected ProjectLibraries(IEnumerable<ILanguageLibrary> libraries) { m_libraries = new HashSet<ILanguageLibrary>(libraries); }

  public int Count => m_libraries.Count;

  public virtual void Read(IReader reader) { }
  public virtual void Write(IWriter writer) { }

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
