// Stand-in for the host scripting core (Rhino.Runtime.Code): common base of the language libraries: keeps the library's codes.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageLibrary : ILanguageLibrary
{
  readonly object m_lock = new object();
  readonly List<ICode> m_codes = new List<ICode>();

  protected LanguageLibrary(LanguageSpec spec, Uri @base, string name)
  {
    LanguageSpec = spec;
    Base = @base;
    Name = name;
  }

  public LanguageSpec LanguageSpec { get; }
  public Uri Base { get; }
  public string Name { get; }
  public LibraryEventFilter EventsFilter { get; set; }

  public IEnumerable<ICode> GetCodes() { lock (m_lock) return m_codes.ToArray(); }

  public void Add(ICode code)
  {
    lock (m_lock) m_codes.Add(code);
    OnLibraryChanged();
  }

  protected virtual void OnLibraryChanged() { }
}
