// Stand-in for the host scripting core (Rhino.Runtime.Code): stands for a source library (codes kept as text) under a
// name; written as its language, name and the codes' text.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageSourceLibraryProxy : ILanguageLibrary, ISerializable
{
  protected string m_name = string.Empty;
  protected LanguageSpec m_spec = LanguageSpec.Any;
  protected LanguageSourceLibrary m_library;

  protected LanguageSourceLibraryProxy() { }

  protected LanguageSourceLibraryProxy(string name, LanguageSpec spec, LanguageSourceLibrary library)
  {
    m_name = name;
    m_spec = spec;
    m_library = library;
  }

  protected LanguageSourceLibraryProxy(LanguageSourceLibrary library) : this(library.Name, library.LanguageSpec, library) { }

  public ILanguageLibrary GetLibrary() => m_library;

  public LanguageSpec LanguageSpec => m_spec;
  public string Name => m_name;
  public Uri Base => m_library?.Base ?? RhinoCode.Base;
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
    if (reader.TryReadString("name", out var name)) m_name = name;
    if (reader.TryReadString("language", out var text) && LanguageSpec.TryParse(text, out var spec)) m_spec = spec;
    if (RhinoCode.Languages.TryResolveLanguage(m_spec, out var language))
    {
      m_library = language.CreateLibrary(m_name);
      if (reader.TryGetReader("codes", out var codes))
        foreach (var key in codes.GetKeys())
          m_library.Add(language.CreateCode(codes.ReadString(key)));
    }
  }

  public virtual void Write(IWriter writer)
  {
    writer.WriteString("name", m_name);
    writer.WriteString("language", m_spec.ToString());
    using var codes = writer.GetWriter("codes");
    foreach (var code in GetCodes())
      codes.WriteString(code.Title, code.Text);
  }
}
