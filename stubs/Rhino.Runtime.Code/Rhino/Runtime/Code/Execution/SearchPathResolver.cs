// Stand-in for the host scripting core (Rhino.Runtime.Code): resolves relative paths against a directory.

namespace Rhino.Runtime.Code.Execution;

public sealed class SearchPathResolver : IPathResolver
{
  readonly string m_directory;

  public SearchPathResolver(string directory) { m_directory = directory; }

  public bool TryGet(string path, out string resolvedPath)
  {
    resolvedPath = null;
    if (string.IsNullOrWhiteSpace(path)) return false;
    var full = System.IO.Path.IsPathRooted(path) || string.IsNullOrEmpty(m_directory) ? path : System.IO.Path.Combine(m_directory, path);
    if (!File.Exists(full) && !System.IO.Directory.Exists(full)) return false;
    resolvedPath = System.IO.Path.GetFullPath(full);
    return true;
  }

  /// <summary>This resolver, then <paramref name="other"/> for the paths this one does not find.</summary>
  public IPathResolver Else(IPathResolver other) => other is null ? this : new Chain(this, other);

  sealed class Chain : IPathResolver
  {
    readonly IPathResolver m_first, m_second;
    public Chain(IPathResolver first, IPathResolver second) { m_first = first; m_second = second; }
    public bool TryGet(string path, out string resolvedPath) => m_first.TryGet(path, out resolvedPath) || m_second.TryGet(path, out resolvedPath);
  }
}
