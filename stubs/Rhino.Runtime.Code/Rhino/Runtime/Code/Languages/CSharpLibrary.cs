// Stand-in for the host scripting core (Rhino.Runtime.Code): a stored C# library: its codes are compiled with their references.

namespace Rhino.Runtime.Code.Languages;

public abstract class CSharpLibrary : LanguageStoredLibrary
{
  protected CSharpLibrary(LanguageSpec spec, Uri uri) : base(spec, uri) { }

  public virtual IEnumerable<CompileReference> GetReferences(LibraryBuildOptions options) => Array.Empty<CompileReference>();

  public virtual IEnumerable<CompileSource> GetSources(LibraryBuildOptions options)
    => GetCodes().Select(c => new CompileSource(c.Text, c.Uri));
}
