// Stand-in for the host scripting core (Rhino.Runtime.Code): name, parent and path helpers for storage uris.

namespace Rhino.Runtime.Code.Storage;

public static class UriExtensions
{
  /// <summary>The last segment of the uri (unescaped, with its extension, without a trailing separator).</summary>
  public static string GetName(this Uri uri)
  {
    if (uri is null) return string.Empty;
    var name = uri.IsAbsoluteUri
      ? uri.Segments.Last().TrimEnd('/', '\\')
      : uri.OriginalString.TrimEnd('/', '\\').Split('/', '\\').Last();
    return Uri.UnescapeDataString(name);
  }

  /// <summary>The last segment of the uri without its extension.</summary>
  public static string GetEndpointTitle(this Uri uri)
    => uri is null ? null : System.IO.Path.GetFileNameWithoutExtension(uri.GetName());

  /// <summary>The extension of the last segment, with its dot (e.g. ".py"); empty when there is none.</summary>
  public static string GetExtension(this Uri uri)
    => uri is null ? string.Empty : System.IO.Path.GetExtension(uri.GetName());

  /// <summary>True when the uri has no segment below its root (e.g. "file:///" or "memory:///").</summary>
  public static bool IsRootUri(this Uri uri)
    => uri is not null && uri.IsAbsoluteUri && uri.AbsolutePath.Trim('/').Length == 0;

  /// <summary>The folder uri (ending in '/') that holds the uri; the uri itself when it is a root.</summary>
  public static Uri GetParentUri(this Uri uri)
  {
    if (uri is null || !uri.IsAbsoluteUri || uri.IsRootUri()) return uri;
    return uri.AbsolutePath.EndsWith("/") ? new Uri(uri, "..") : new Uri(uri, ".");
  }

  /// <summary>The uri of <paramref name="path"/> relative to this folder uri.</summary>
  public static Uri GetRelativeUri(this Uri baseUri, Uri path)
  {
    if (!path.IsAbsoluteUri) return path;
    var folder = baseUri.AbsoluteUri.EndsWith("/") ? baseUri : new Uri(baseUri.AbsoluteUri + "/");
    return folder.MakeRelativeUri(path);
  }

  /// <summary>The uri as a folder (ending in '/').</summary>
  public static Uri ToCollectionUri(this Uri uri)
    => uri.OriginalString.EndsWith("/") ? uri : new Uri(uri.OriginalString + "/", uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);

  /// <summary>The uri names a location (it is not null, empty or the empty storage uri).</summary>
  public static bool IsValidUri(this Uri uri)
    => uri is not null && uri.OriginalString.Length > 0 && uri != StorageExtensions.EmptyUri;

  /// <summary>The local path of a file uri; the uri text for other uris.</summary>
  public static string ToPath(this Uri uri)
  {
    if (uri is null) return string.Empty;
    return uri.IsAbsoluteUri && uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.OriginalString);
  }
}
