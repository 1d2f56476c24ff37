// Stand-in for the host scripting core (Rhino.Runtime.Code): stands for a stored library (a folder of scripts) under a
// base location; written as its language and base, and read back by asking the language for the library there.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageStoredLibraryProxy : ILanguageLibrary, ISerializable
{
  protected Uri m_base = StorageExtensions.EmptyUri;
  protected LanguageSpec m_spec = LanguageSpec.Any;
  protected LanguageStoredLibrary m_library;

  protected LanguageStoredLibraryProxy() { }

  protected LanguageStoredLibraryProxy(Uri baseUri, LanguageSpec spec, LanguageStoredLibrary library)
  {
    m_base = baseUri.ToCollectionUri();
    m_spec = spec;
    m_library = library;
  }

  protected LanguageStoredLibraryProxy(LanguageStoredLibrary library) : this(library.Base, library.LanguageSpec, library) { }

  public ILanguageLibrary GetLibrary() => m_library;

  public LanguageSpec LanguageSpec => m_spec;
  public string Name => m_library?.Name ?? m_base.GetNameWithoutSeparator();
  public Uri Base => m_base;
  public bool Events { get => m_library?.Events ?? false; set { if (m_library is not null) m_library.Events = value; } }
  public LibraryEventFilter EventsFilter { get; set; }
  public event Action<ILibrary> Changed { add { if (m_library is not null) m_library.Changed += value; } remove { if (m_library is not null) m_library.Changed -= value; } }

  public IEnumerable<ICode> GetCodes() => m_library?.GetCodes() ?? Array.Empty<ICode>();
  public IEnumerable<ILibraryPath> GetPaths() => m_library?.GetPaths() ?? Array.Empty<ILibraryPath>();
  public IEnumerable<ILibraryPath> GetPaths(ILibraryPath path) => m_library?.GetPaths(path) ?? Array.Empty<ILibraryPath>();
  public IEnumerable<ICode> GetCodes(ILibraryPath path) => m_library?.GetCodes(path) ?? Array.Empty<ICode>();
  public ILibraryShelf Traverse() => m_library?.Traverse();
  public ILibraryShelf Traverse(ILibraryPath path) => m_library?.Traverse(path);
  public ILibraryShelf Traverse(ILibraryFilter filter) => m_library?.Traverse(filter);
  public ILibraryShelf Traverse(ILibraryPath path, ILibraryFilter filter) => m_library?.Traverse(path, filter);
  public ICode FindCode(ICode code) => m_library?.FindCode(code);
  public ICode FindCode(Guid id) => m_library?.FindCode(id);

  public virtual void Read(IReader reader)
  {
    if (reader.TryReadUri("base", out var uri)) m_base = uri;
    if (reader.TryReadString("language", out var text) && LanguageSpec.TryParse(text, out var spec)) m_spec = spec;
    // A relative base is resolved by the project (ToAbsolute) before the library is used.
    if (m_base.IsAbsoluteUri && RhinoCode.Languages.TryResolveLanguage(m_spec, out var language))
      m_library = language.CreateLibrary(m_base);
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteUri("base", m_base);
    writer.WriteString("language", m_spec.ToString());
  }
}
