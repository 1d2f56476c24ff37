// Stand-in for the host scripting core (Rhino.Runtime.Code): storage helpers for uris and paths.
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code.Storage;

public static class StorageExtensions
{
  public static Uri EmptyUri { get; } = new Uri("memory:///");

  /// <summary>The uri of an empty file (a code that has no file yet).</summary>
  public static Uri EmptyFileUri { get; } = new Uri("memory:///empty");

  /// <summary>The text of stored bytes (UTF-8, with or without a byte order mark).</summary>
  public static string GetCharacters(this byte[] bytes)
  {
    if (bytes is null || bytes.Length == 0) return string.Empty;
    using var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
    return reader.ReadToEnd();
  }

  /// <summary>The storage of a file uri.</summary>
  /// <summary>The storage at <paramref name="uri"/>; false when no site holds it.</summary>
  public static bool TryGetStorage(this Uri uri, out IStorage storage)
  {
    storage = uri is not null && uri.IsAbsoluteUri && uri.IsFile ? new FileStorage(uri.LocalPath) : null;
    return storage is not null;
  }

  public static IStorage GetStorage(this Uri uri)
  {
    if (uri is not null && uri.IsAbsoluteUri && uri.IsFile)
      return new FileStorage(uri.LocalPath);
    throw new StorageSiteException($"No storage site for {uri}", uri);
  }

  /// <summary>A uri from an absolute path or uri string; null when the string is neither.</summary>
  public static Uri ToUri(this string path)
  {
    if (string.IsNullOrWhiteSpace(path)) return null;
    if (System.IO.Path.IsPathRooted(path)) return new Uri(System.IO.Path.GetFullPath(path));
    return Uri.TryCreate(path, UriKind.Absolute, out var uri) ? uri : null;
  }

  /// <summary>A uri from a path or uri string, a relative one resolved against <paramref name="baseUri"/> (absolute
  /// only when there is no base); null when the string is neither.</summary>
  public static Uri ToUri(this string path, Uri baseUri) => path.ToUri(baseUri is null ? UriKind.Absolute : UriKind.RelativeOrAbsolute, baseUri);

  /// <summary>A uri of <paramref name="kind"/> from a path or uri string; relative uris resolve against <paramref name="baseUri"/> when given; null when the string is neither.</summary>
  public static Uri ToUri(this string path, UriKind kind, Uri baseUri = null)
  {
    if (path.ToUri() is { } absolute) return absolute;
    if (kind == UriKind.Absolute || !Uri.TryCreate(path, UriKind.Relative, out var relative)) return null;
    return baseUri is null ? relative : new Uri(baseUri, relative);
  }

  /// <summary>The last segment of the uri, without a trailing separator.</summary>
  public static string GetNameWithoutSeparator(this Uri uri)
    => uri.IsAbsoluteUri ? uri.Segments.Last().TrimEnd('/', '\\') : uri.OriginalString.TrimEnd('/', '\\');

  /// <summary>The Base64 form of the text's UTF-8 bytes.</summary>
  public static string ToBase64(this string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

  /// <summary>The Base64 form of the bytes.</summary>
  public static string ToBase64(this byte[] data) => Convert.ToBase64String(data ?? Array.Empty<byte>());

  /// <summary>A uri relative to the storage's folder resolved against it; an absolute uri as it is.</summary>
  public static Uri TryGetAbsolute(this IStorage storage, Uri uri)
    => uri is null || uri.IsAbsoluteUri ? uri : new Uri(storage.Uri.GetParentUri(), uri);

  public static string TrimStartingPathSeparator(this string path) => path.TrimStart('/', '\\');

  /// <summary>The path with '/' separators and one trailing '/'.</summary>
  public static string ToNormDirectoryPath(this string path) => path.Replace('\\', '/').TrimEnd('/') + "/";
}
