// Stand-in for the host scripting core (Rhino.Runtime.Code): helpers of library paths.

namespace Rhino.Runtime.Code;

public static class LibraryPathExtensions
{
  /// <summary>The absolute uri of <paramref name="path"/>: as is when absolute, else under the library's base folder.</summary>
  public static Uri ToAbsolute(this ILibraryPath path, ILibrary library)
  {
    if (path.Uri.IsAbsoluteUri)
      return path.Uri;
    var baseUri = library.Base.AbsoluteUri.EndsWith("/") ? library.Base : new Uri(library.Base.AbsoluteUri + "/");
    return new Uri(baseUri, path.Uri);
  }
}
