// Stand-in for the host scripting core (Rhino.Runtime.Code): a library read from a storage location.

namespace Rhino.Runtime.Code.Languages;

public abstract class LanguageStoredLibrary : LanguageLibrary
{
  protected LanguageStoredLibrary(LanguageSpec spec, Uri uri)
    : base(spec, uri, uri.GetNameWithoutSeparator()) { }

  public abstract LanguageSourceLibrary CreateSourceLibrary();
}
