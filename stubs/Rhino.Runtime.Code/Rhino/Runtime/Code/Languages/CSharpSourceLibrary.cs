// Stand-in for the host scripting core (Rhino.Runtime.Code): a C# library built from source codes.

namespace Rhino.Runtime.Code.Languages;

public abstract class CSharpSourceLibrary : LanguageSourceLibrary
{
  protected CSharpSourceLibrary(LanguageSpec spec, string name) : base(spec, name) { }

  protected CSharpSourceLibrary(LanguageSpec spec, ILanguageLibrary library) : base(spec, library) { }

  public virtual IEnumerable<CompileReference> GetReferences(LibraryBuildOptions options) => Array.Empty<CompileReference>();

  public virtual IEnumerable<CompileSource> GetSources(LibraryBuildOptions options)
    => GetCodes().Select(c => new CompileSource(c.Text, c.Uri));
}
