/*
 * Stores finished Asset values by key in a ConcurrentDictionary. TrySet always replaces any asset
 * already stored under that key.
 */
using System.Collections.Concurrent;

namespace Grasshopper2.Types.Shapes
{
  public sealed class AssetCache<TKey>
  {
    private readonly ConcurrentDictionary<TKey, Asset> _cache = new();
    public AssetCache() { }
    public void Clear() => _cache.Clear();
    public bool TryGet(TKey key, out Asset? result) => _cache.TryGetValue(key, out result);
    public void TrySet(TKey key, Asset asset) => _cache.AddOrUpdate(key, asset, (k, v) => asset);
  }
}
