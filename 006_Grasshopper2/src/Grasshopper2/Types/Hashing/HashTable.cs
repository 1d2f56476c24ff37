/*
 * Stores values in a Dictionary keyed by Hash and relies on Hash's Equals and GetHashCode. Every
 * keyed method rejects a null key with ArgumentNullException.
 */
using System;

using System.Collections.Generic;

namespace Grasshopper2.Types.Hashing;

  

/// <summary>

/// Represents a simple but fairly bullet-proof hash table.

/// </summary>

public class HashTable<T>

{

  private readonly Dictionary<Hash, T> _table = new Dictionary<Hash, T>();



  public int Count => _table.Count;



  public void Clear() => _table.Clear();
  /// <summary>
  /// Returns false and keeps the stored value when the key is already present, instead of throwing
  /// as Dictionary.Add would.
  /// </summary>
  public bool Add(Hash hash, T data)
  {
    if (hash == null) throw new ArgumentNullException(nameof(hash));

    if (_table.ContainsKey(hash))
      return false;

    _table.Add(hash, data);
    return true;
  }

  public void Overwrite(Hash hash, T data)
  {
    if (hash == null) throw new ArgumentNullException(nameof(hash));

    // Removing the key first lets the Add below replace an existing value without a duplicate-key
    // exception.
    if (_table.ContainsKey(hash))
      _table.Remove(hash);

    _table.Add(hash, data);
  }

  public bool Remove(Hash hash)
  {
    if (hash == null) throw new ArgumentNullException(nameof(hash));

    return _table.Remove(hash);
  }

  public bool Contains(Hash hash)
  {
    if (hash == null)
      throw new ArgumentNullException(nameof(hash));

    return _table.ContainsKey(hash);
  }

  public bool TryGetValue(Hash hash, out T value)
  {
    if (hash == null) throw new ArgumentNullException(nameof(hash));

    return _table.TryGetValue(hash, out value);
  }

}
