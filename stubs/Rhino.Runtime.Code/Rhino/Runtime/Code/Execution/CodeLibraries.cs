// Stand-in for the host scripting core (Rhino.Runtime.Code): the language libraries a code uses.

namespace Rhino.Runtime.Code.Execution;

public sealed class CodeLibraries : IEnumerable<ILanguageLibrary>
{
  readonly List<ILanguageLibrary> m_libraries = new List<ILanguageLibrary>();

  public string BuildPath { get; set; } = string.Empty;

  /// <summary>A signature of the libraries' names (empty without libraries).</summary>
  public string Signature => m_libraries.ComputeSignature();

  public void Add(ILanguageLibrary library) => m_libraries.Add(library);

  public bool Remove(ILanguageLibrary library) => m_libraries.Remove(library);

  /// <summary>Replaces the libraries.</summary>
  public void Set(IEnumerable<ILanguageLibrary> libraries)
  {
    var list = libraries.ToArray();
    m_libraries.Clear();
    m_libraries.AddRange(list);
  }

  /// <summary>Builds the compiled libraries and answers their assemblies.</summary>
  public IEnumerable<CompileReference> Build(LibraryBuildContext context)
  {
    foreach (var library in m_libraries.OfType<ICompiledLanguageLibrary>())
      if (library.TryCompile(context, out var compiled, out _))
        yield return compiled;
  }

  public IEnumerator<ILanguageLibrary> GetEnumerator() => m_libraries.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
