/*
 * Loads AssetMesh data by name, either from the embedded resources of a given assembly or, with no
 * assembly, from a file path. Each result is cached until Clear, including null for a name that
 * was not found.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;

namespace Grasshopper2.Types.Shapes
{
  public sealed class AssetMeshCache
  {
    private readonly Assembly _assembly;
    private readonly ConcurrentDictionary<string, AssetMesh?> _cache = new();
    public AssetMeshCache() { }
    public AssetMeshCache(Assembly assembly) => _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
    public void Clear() => _cache.Clear();
    public AssetMesh? Load(string name)
    {
      if (_cache.TryGetValue(name, out var mesh))
      {
        return mesh;
      }

      mesh = LoadForReal(name);
      // If two threads load the same name at once, TryAdd keeps the first result stored, and later
      // reads return that one.
      _cache.TryAdd(name, mesh);
      return mesh;
    }

    private AssetMesh? LoadForReal(string uri)
    {
      if (_assembly != null)
      {
        string extension = string.Empty;
        // The .fm extension is added only when the name lacks it, compared case-insensitively.
        if (!uri.EndsWith(".fm", StringComparison.OrdinalIgnoreCase))
          extension = ".fm";
        uri = Folders.TryFindResourceUri(_assembly, uri + extension);
        if (string.IsNullOrEmpty(uri))
          return null;
        using var stream = Folders.GetResourceAsStream(_assembly, uri);
        using var reader = new BinaryReader(stream);
        return new AssetMesh(reader);
      }
      else
      {
        if (!File.Exists(uri))
          return null;
        using var stream = new FileStream(uri, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var reader = new BinaryReader(stream);
        return new AssetMesh(reader);
      }
    }
  }
}
