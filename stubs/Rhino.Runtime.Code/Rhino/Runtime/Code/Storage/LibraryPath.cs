// Stand-in for the host scripting core (Rhino.Runtime.Code): a folder of a library, by its uri.

namespace Rhino.Runtime.Code.Storage;

public class LibraryPath : ILibraryPath
{
  public LibraryPath(Uri uri) : this(uri, false) { }

  public LibraryPath(Uri uri, bool isRoot)
  {
    Uri = uri;
    IsRoot = isRoot;
  }

  public Uri Uri { get; }
  public bool IsRoot { get; }
  public LanguageSpec LanguageSpec { get; protected set; } = LanguageSpec.Any;

  public override bool Equals(object obj) => obj is ILibraryPath other && Uri == other.Uri;
  public override int GetHashCode() => Uri?.GetHashCode() ?? 0;
  public override string ToString() => Uri?.ToString() ?? string.Empty;
}
