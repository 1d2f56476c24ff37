/*
 * Caches a hash that mixes the name with item and child hashes, each weighted by a prime chosen by
 * position.
 */
namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    public override int GetHashCode()
    {
      if (_hash != default) return _hash;

      _hash = Name.GetHashCode();

      if (SafeItems != null)
      {
        for (var i = 0; i < SafeItems.Count; i++)
        {
          var j = SafeItems[i].GetHashCode();
          _hash = _hash ^ (j * Value.HashPrimes[i % 49]);
        }
      }

      if (SafeNodes != null)
      {
        for (var i = 0; i < SafeNodes.Count; i++)
        {
          var j = SafeNodes[i].GetHashCode();
          _hash = _hash ^ (j * Value.HashPrimes[i % 49]);
        }
      }

      // Zero marks an uncomputed cache, so a zero result becomes -17.
      if (_hash == default) _hash = -17;
      return _hash;
    }
    void WipeHash()
    {
      // A parent's hash computes its children's, so an empty cache here implies empty ancestor
      // caches and propagation can stop.
      if (_hash != default)
      {
        _hash = default;
        _wipeHash?.Invoke();
      }
    }
  }
}
