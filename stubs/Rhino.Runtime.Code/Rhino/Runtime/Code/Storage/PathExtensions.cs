// Stand-in for the host scripting core (Rhino.Runtime.Code): path helpers for strings.

namespace Rhino.Runtime.Code.Storage;

public static class PathExtensions
{
  /// <summary>The full path with '/' separators.</summary>
  public static string ToNormPath(this string path) => string.IsNullOrEmpty(path) ? path : System.IO.Path.GetFullPath(path).Replace('\\', '/');

  public static string ToNormPath(this Uri uri) => !uri.IsAbsoluteUri ? uri.OriginalString : uri.IsFile ? uri.LocalPath.ToNormPath() : uri.ToString();

  public static void EnsureDirectory(this string path) => System.IO.Directory.CreateDirectory(path);

  /// <summary>The path with environment variables and a leading "~" (the user's folder) expanded.</summary>
  public static string ExpandPath(this string path)
  {
    if (string.IsNullOrEmpty(path)) return path;
    path = Environment.ExpandEnvironmentVariables(path);
    return path == "~" || path.StartsWith("~/") || path.StartsWith("~\\")
      ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + path.Substring(1)
      : path;
  }

  /// <summary>The local path of a file uri, expanded (<see cref="ExpandPath(string)"/>); other uris as written.</summary>
  public static string ExpandPath(this Uri uri) => uri.IsAbsoluteUri && uri.IsFile ? uri.LocalPath.ExpandPath() : Uri.UnescapeDataString(uri.OriginalString).ExpandPath();

  /// <summary>The path without the separators it ends with.</summary>
  public static string TrimEndingPathSeparator(this string path) => path?.TrimEnd('/', '\\');

  /// <summary>Makes the file (empty) and its folder when they do not exist.</summary>
  public static void EnsureFile(this string path)
  {
    if (File.Exists(path)) return;
    var dir = System.IO.Path.GetDirectoryName(path);
    if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);
    File.WriteAllBytes(path, Array.Empty<byte>());
  }

  /// <summary>Deletes the files and folders in <paramref name="path"/>; with <paramref name="self"/> the folder too.</summary>
  public static void DeleteContents(this string path, bool self)
  {
    if (!System.IO.Directory.Exists(path)) return;
    if (self)
    {
      System.IO.Directory.Delete(path, true);
      return;
    }
    foreach (var dir in System.IO.Directory.GetDirectories(path)) System.IO.Directory.Delete(dir, true);
    foreach (var file in System.IO.Directory.GetFiles(path)) File.Delete(file);
  }

  public static bool WaitPathExists(this string path, TimeSpan timeout) => Wait(() => System.IO.Directory.Exists(path) || File.Exists(path), timeout);
  public static bool WaitPathNotExists(this string path, TimeSpan timeout) => Wait(() => !System.IO.Directory.Exists(path) && !File.Exists(path), timeout);

  static bool Wait(Func<bool> done, TimeSpan timeout)
  {
    var end = DateTime.UtcNow + timeout;
    while (!done())
    {
      if (DateTime.UtcNow > end) return false;
      Thread.Sleep(10);
    }
    return true;
  }
}
