using System;
using System.Linq;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.Doc;
using Eto.Drawing;
using System.Runtime.CompilerServices;

using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using Size = System.Drawing.Size;
using SizeF = System.Drawing.SizeF;

using Grasshopper.Extensions;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Holds a key-value pair collection.
  /// </summary>
  [IoId("00000000-7C1B-45A3-BA6B-9EEA505E9A90")]
  public sealed class KeyedValues : IStorable
  {
    #region (de)serialization and internals

    /// <summary>
    /// Type codes are written into archives next to each value, so an existing code must never be
    /// renumbered or reused; the reader maps any code it does not know to a text placeholder.
    /// </summary>
    private const int NULL = 0;
    private const int BOOL = 1;
    private const int INT32 = 2;
    private const int NUM64 = 4;
    private const int TEXT = 10;
    private const int GUID = 11;
    private const int DATE = 12;
    private const int TIME = 13;

    private const int COLOR = 100;
    private const int POINT = 101;
    private const int POINTF = 102;
    private const int SIZE = 103;
    private const int SIZEF = 104;
    private const int REC = 105;
    private const int RECF = 106;

    private const int STOR = 200;

    /// <summary>
    /// Thread lock provider.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Shared lock that serializes transfers between any two instances.
    /// </summary>
    private static readonly object _transferLock = new object();

    /// <summary>
    /// An array of all stored keys. Array is always same length as value and type sequences.
    /// </summary>
    private string[] _keys = new string[0];

    /// <summary>
    /// An array of all stored values. Arrays is always same length as key and type sequences.
    /// </summary>
    private object[] _vals = new object[0];

    /// <summary>
    /// An array of all stored value types.
    /// </summary>
    private int[] _typs = new int[0];

    /// <summary>
    /// Pairs of (dependent object, key) recorded by the causal getters. A link is consumed when its
    /// key changes or is deleted, so a dependent must read the value again to stay subscribed.
    /// </summary>
    private readonly HashSet<Link> _causalLinks = new HashSet<Link>();

    #region causal links

    /// <summary>
    /// Identity of a causal link: the same object instance and the same key with ordinal casing.
    /// The hash is built from the instance id and the key, so links that are equal also hash
    /// equally.
    /// </summary>
    readonly struct Link : IEquatable<Link>
    {
      public readonly IDocumentObject Object;
      public readonly string Key;
      public readonly int Hash;

      public Link(IDocumentObject @object, string key)
      {
        this.Object = @object ?? throw new ArgumentNullException("object");
        this.Key = key ?? throw new ArgumentNullException("key");
        // Example: an object whose InstanceId formats as "abc" reading key "Wire" hashes the
        // string "abc:Wire".
        this.Hash = $"{@object.InstanceId}:{key}".GetHashCode();
      }

      public override int GetHashCode() => this.Hash;

      public override bool Equals(object obj)
      {
        return obj is Link other && ((IEquatable<Link>)this).Equals(other);
      }

      bool IEquatable<Link>.Equals(Link other)
      {
        // Reference equality, not InstanceId equality, so two distinct objects that share an id
        // still count as separate links.
        if (!ReferenceEquals(this.Object, other.Object))
          return false;

        return string.Equals(this.Key, other.Key, StringComparison.Ordinal);
      }
    }

    #endregion

    #endregion

    #region (de)serialization and constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyedValues"/> class, 
    /// </summary>
    public KeyedValues() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyedValues"/> class, 
    /// deserializing its contents from an archived state.
    /// </summary>
    /// <param name="reader">Archive source.</param>
    public KeyedValues(IReader reader)
    {
      // A count of zero leaves the empty arrays from the field initialisers in place.
      var count = reader.Integer32("Count");
      if (count == 0)
        return;

      _keys = new string[count];
      _vals = new object[count];
      _typs = new int[count];

      for (int i = 0; i < count; i++)
      {
        // Each entry is stored as three indexed fields, Key#i, Typ#i and Val#i, and Store writes
        // them under the same names.
        var keyname = new Name("Key", i);
        var valname = new Name("Val", i);
        var typname = new Name("Typ", i);
        var key = reader.String(keyname);
        var typ = reader.Integer32(typname);
        object val;

        // The type code chooses the reader call, so the switch must stay in step with the writer
        // switch in Store.
        switch (typ)
        {
          case NULL:
            val = null;
            break;
          case BOOL:
            val = reader.Boolean(valname);
            break;
          case INT32:
            val = reader.Integer32(valname);
            break;
          case NUM64:
            val = reader.Number64(valname);
            break;
          case TEXT:
            val = reader.String(valname);
            break;
          case GUID:
            val = reader.Guid128(valname);
            break;
          case DATE:
            val = reader.DateTime(valname);
            break;
          case TIME:
            val = reader.TimeSpan(valname);
            break;
          case COLOR:
            val = reader.EtoColor(valname);
            break;
          case SIZE:
            val = reader.EtoSize(valname);
            break;
          case SIZEF:
            val = reader.EtoSizeF(valname);
            break;
          case POINT:
            val = reader.EtoPoint(valname);
            break;
          case POINTF:
            val = reader.EtoPointF(valname);
            break;
          case REC:
            val = reader.EtoRectangle(valname);
            break;
          case RECF:
            val = reader.EtoRectangleF(valname);
            break;
          case STOR:
            val = reader.Storable(valname);
            break;
          default:
            // Unknown codes still yield an entry, so loading does not fail; the original payload
            // is dropped.
            typ = TEXT;
            val = "Unknown data type";
            break;
        }

        _keys[i] = key;
        _vals[i] = val;
        _typs[i] = typ;
      }

      // We have lost our index map ordering! Let's recover and re-sort the sequences..
      _keys = _keys.SortMap(out var map);
      _vals = map.Apply(_vals);
      _typs = map.Apply(_typs);
    }

    /// <summary>
    /// Serializes this instance to a binary archive.
    /// </summary>
    /// <param name="writer">Archive target.</param>
    public void Store(IWriter writer)
    {
      lock (_lock)
      {
        // A NULL type code is written with no value field, and the reader turns it back into null.
        int count = _keys.IsNullOrEmpty() ? 0 : _keys.Length;

        writer.Integer32("Count", count);

        // No automatic array serialization for polymorphic collections.
        for (int i = 0; i < count; i++)
        {
          var keyname = new Name("Key", i);
          var valname = new Name("Val", i);
          var typname = new Name("Typ", i);

          writer.String(keyname, _keys[i]);

          if (_typs[i] == NULL)
          {
            writer.Integer32(typname, NULL);
            continue;
          }

          // The value's runtime type chooses the code here, not _typs. A value that matches no
          // case gets neither a type nor a value field, and the reader then gets the default code
          // 0 back if the archive returns 0 for a missing field.
          switch (_vals[i])
          {
            case bool val:
              writer.Integer32(typname, BOOL);
              writer.Boolean(valname, val);
              break;
            case int val:
              writer.Integer32(typname, INT32);
              writer.Integer32(valname, val);
              break;
            // A float is widened and stored as NUM64, so it loads back as a double.
            case float val:
              writer.Integer32(typname, NUM64);
              writer.Number64(valname, val);
              break;
            case double val:
              writer.Integer32(typname, NUM64);
              writer.Number64(valname, val);
              break;
            case string val:
              writer.Integer32(typname, TEXT);
              writer.String(valname, val);
              break;
            case Guid val:
              writer.Integer32(typname, GUID);
              writer.Guid128(valname, val);
              break;
            case DateTime val:
              writer.Integer32(typname, DATE);
              writer.DateTime(valname, val);
              break;
            case TimeSpan val:
              writer.Integer32(typname, TIME);
              writer.TimeSpan(valname, val);
              break;
            case Eto.Drawing.Color val:
              writer.Integer32(typname, COLOR);
              writer.EtoColor(valname, val);
              break;
            case Eto.Drawing.Point val:
              writer.Integer32(typname, POINT);
              writer.EtoPoint(valname, val);
              break;
            case Eto.Drawing.PointF val:
              writer.Integer32(typname, POINTF);
              writer.EtoPointF(valname, val);
              break;
            case Eto.Drawing.Size val:
              writer.Integer32(typname, SIZE);
              writer.EtoSize(valname, val);
              break;
            case Eto.Drawing.SizeF val:
              writer.Integer32(typname, SIZEF);
              writer.EtoSizeF(valname, val);
              break;
            case Eto.Drawing.Rectangle val:
              writer.Integer32(typname, REC);
              writer.EtoRectangle(valname, val);
              break;
            case Eto.Drawing.RectangleF val:
              writer.Integer32(typname, RECF);
              writer.EtoRectangleF(valname, val);
              break;
            case IStorable val:
              writer.Integer32(typname, STOR);
              writer.Storable(valname, val);
              break;
            default:
              break;
          }
        }
      }
    }

    #endregion

    #region code

    /// <summary>
    /// Gets the number of extended properties that are attached to this instance.
    /// </summary>
    public int Count => _keys.Length;

    /// <summary>
    /// Gets all keys from the inner <see cref="KeyedValues"/> collection.
    /// </summary>
    internal string[] Keys => _keys.Duplicate();

    /// <summary>
    /// Obtains the index of a given key. The key has to be non-null and non-empty.
    /// </summary>
    /// <param name="key">Key to query for.</param>
    /// <returns>Index of the key, or a negative number if the key is not present.</returns>
    private int Index(string key)
    {
      // Array.BinarySearch returns the bitwise complement of the insertion point when the key is
      // missing, and InternalSet depends on that value.
      if (_keys == null || _keys.Length == 0)
        return -1;

      // Lookups are ordinal and ignore case, so "Size" and "size" address the same entry.
      return Array.BinarySearch(
          _keys, key, OrdinalIgnoreCaseStringComparer.Instance);
    }

    /// <summary>
    /// Retrieves a value of given type; function checks key, index and value-type 
    /// before performing an unguarded cast for maximum peformance.
    /// Reference types get the usual null check.
    /// </summary>
    private T InternalGet<T>(string key, T @default)
    {
      if (string.IsNullOrWhiteSpace(key))
        throw new ArgumentNullException("key");

      lock (_lock)
      {
        var index = Index(key);
        if (index >= 0)
        {
          // A stored value whose type differs from T returns the default, not an exception. For
          // example an int under a key read as double gives the default back.
          if (_vals[index] is T val)
            return val;
        }

        return @default;
      }
    }

    /// <summary>
    /// Retrieves a value of given type; function checks key, index and value-type 
    /// before performing an unguarded cast for maximum peformance.
    /// Reference types get the usual null check. Function additionally registers 
    /// a causal link, on the instance of this object, for this object.
    /// </summary>
    /// <param name="target">Object that links to this value.</param>
    private T InternalGetCausal<T>(string key, T @default, IDocumentObject target)
    {
      // The link is recorded even when the key is missing, so a later Set that creates the key
      // still expires the dependent.
      lock (_lock)
      {
        // Link's constructor throws on a null target or a null key, and that happens before the
        // key is checked for whitespace.
        _causalLinks.Add(new Link(target, key));

        return InternalGet(key, @default);
      }
    }

    /// <summary>
    /// Is a value assigned to a key?
    /// </summary>
    public bool IsDefined(string key)
    {
      if (string.IsNullOrWhiteSpace(key))
        throw new ArgumentNullException("key");

      lock (_lock)
      {
        return Index(key) >= 0;
      }
    }

    #region value accessors

    public bool Get(string key, bool @default) =>
        InternalGet(key, @default);

    public bool Get(string key, bool @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public int Get(string key, int @default) =>
        InternalGet(key, @default);

    public int Get(string key, int @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public double Get(string key, double @default) =>
        InternalGet(key, @default);

    public double Get(string key, double @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public string Get(string key, string @default) =>
        InternalGet(key, @default);

    public string Get(string key, string @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public System.Guid Get(string key, System.Guid @default) =>
        InternalGet(key, @default);

    public System.Guid Get(string key, System.Guid @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public System.DateTime Get(string key, System.DateTime @default) =>
        InternalGet(key, @default);

    public System.DateTime Get(string key, System.DateTime @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public System.TimeSpan Get(string key, System.TimeSpan @default) =>
        InternalGet(key, @default);

    public System.TimeSpan Get(string key, System.TimeSpan @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public Eto.Drawing.Color Get(string key, Eto.Drawing.Color @default) =>
        InternalGet(key, @default);

    public Eto.Drawing.Color Get(string key, Eto.Drawing.Color @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public Eto.Drawing.Point Get(string key, Eto.Drawing.Point @default) =>
        InternalGet(key, @default);

    public Eto.Drawing.Point Get(string key, Eto.Drawing.Point @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public Eto.Drawing.PointF Get(string key, Eto.Drawing.PointF @default) =>
        InternalGet(key, @default);

    public Eto.Drawing.PointF Get(string key, Eto.Drawing.PointF @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public Eto.Drawing.Size Get(string key, Eto.Drawing.Size @default) =>
        InternalGet(key, @default);

    public Eto.Drawing.Size Get(string key, Eto.Drawing.Size @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public Eto.Drawing.SizeF Get(string key, Eto.Drawing.SizeF @default) =>
        InternalGet(key, @default);

    public Eto.Drawing.SizeF Get(string key, Eto.Drawing.SizeF @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public Eto.Drawing.Rectangle Get(string key, Eto.Drawing.Rectangle @default) =>
        InternalGet(key, @default);

    public Eto.Drawing.Rectangle Get(string key, Eto.Drawing.Rectangle @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    public Eto.Drawing.RectangleF Get(string key, Eto.Drawing.RectangleF @default) =>
        InternalGet(key, @default);

    public Eto.Drawing.RectangleF Get(string key, Eto.Drawing.RectangleF @default, IDocumentObject @object) =>
        InternalGetCausal(key, @default, @object);

    /// <summary>
    /// The pattern test discards results that are not a T, for example a null stored value.
    /// </summary>
    public T Get<T>(string key, T @default) where T : IStorable =>
        InternalGet(key, @default) is T value ? value : @default;

    public T Get<T>(string key, T @default, IDocumentObject @object) where T : IStorable =>
        InternalGetCausal(key, @default, @object) is T value ? value : @default;

    #endregion

    #region key transfers

    /// <summary>
    /// Only keys this instance already holds and that match the pattern are copied. Keys that exist
    /// only in the other instance are never added.
    /// </summary>
    public void Transfer(KeyedValues other, string keyPattern)
    {
      lock (_transferLock)
      lock (_lock)
      {
        // Locks are taken in the order this, then other. The shared transfer lock keeps two calls
        // running the opposite way on the same pair from deadlocking each other.
        lock (other._lock)
        {
          for (int i = 0; i < _keys.Length; i++)
          {
            if (_keys[i].WildcardMatch(keyPattern))
            {
              int j = other.Index(_keys[i]);
              if (j >= 0)
                this.InternalSet(_keys[i], other._vals[j], other._typs[j]);
            }
          }
        }
      }
    }

    #endregion

    #region event handlers

    /// <summary>
    /// Occurs when a keyed value has changed or has been created-or-modified.
    /// The delete operation have their own event.
    /// </summary>
    /// <remarks>
    /// LEGACY  event  handler. Keeps  track  of  keys that  are  required  by 
    /// external objects; if a key changes, the depending object is expired.
    /// </remarks>
    public event EventHandler<KeyValueEventArgs> ValueChanged;

    /// <summary>
    /// Called on any value-changed event; may also potentially expire associated objects.
    /// </summary>
    /// <param name="key">Key of the changed value.</param>
    private void OnValueChanged(string key)
    {
      // Dependents are expired before the public event is raised. Both run inside the lock held by
      // the caller.
      CausalExpirations(key);
      ValueChanged?.Invoke(this, new KeyValueEventArgs(this, key));
    }

    /// <summary>
    /// Occurs when a keyed value has been removed from this key-value-collection.
    /// </summary>
    /// <remarks>
    /// LEGACY  event  handler. Keeps  track  of  keys that  are  required  by 
    /// external objects; if a key changes, the depending object is expired.
    /// </remarks>
    public event EventHandler<KeyValueEventArgs> ValueDeleted;

    /// <summary>
    /// Called on any value-deleted event; may also potentially expire associated objects.
    /// </summary>
    /// <param name="key">Key of the deleted value.</param>
    private void OnValueDeleted(string key)
    {
      CausalExpirations(key);
      ValueDeleted?.Invoke(this, new KeyValueEventArgs(this, key));
    }

    /// <summary>
    /// Expires document objects that depend on a keyed value that changes (or is deleted).
    /// </summary>
    private void CausalExpirations(string key)
    {
      // Matching links are collected first because removing entries from the HashSet during the
      // foreach would invalidate the enumerator.
      var links = new List<Link>();
      foreach (var link in _causalLinks)
      {
        // If the keyed value's key matches the link..
        if (string.Equals(key, link.Key, StringComparison.OrdinalIgnoreCase))
          links.Add(link);
      }

      foreach (var link in links)
      {
        _causalLinks.Remove(link);
        // An object that has no document loses its link and is not expired.
        link.Object.Document?.Solution.DelayedExpire(link.Object);
      }
    }

    #endregion

    /// <summary>
    /// Most general setter. Every setter calls this method, which takes the actual
    /// assigned value along with its type code. 
    /// 
    /// This function also raises any value-changed events.
    /// </summary>
    private void InternalSet(string key, object value, int type)
    {
      if (string.IsNullOrWhiteSpace(key))
        throw new ArgumentNullException("key");

      lock (_lock)
      {
        var index = Index(key);
        if (index < 0)
        {
          // ~index turns the negative BinarySearch result into the insertion point, which keeps
          // the keys sorted. For example a result of -3 inserts at index 2.
          _keys = _keys.Insert(~index, key);
          _vals = _vals.Insert(~index, value);
          _typs = _typs.Insert(~index, type);
          this.OnValueChanged(key);
        }
        else
        {
          // A different type code always counts as a change. When the codes match, storables
          // compare by reference, other values by Equals, and NULL is never a change.
          bool changed = _typs[index] != type;
          if (changed == false)
          {
            if (type == STOR)
              changed = !ReferenceEquals(_vals[index], value);
            else if (type != NULL)
              changed = !_vals[index].Equals(value);
          }
          if (changed)
          {
            _vals[index] = value;
            _typs[index] = type;
            this.OnValueChanged(key);
          }
        }
      }
    }

    #region value assignments

    public void Set(string key, bool value) =>
        InternalSet(key, value, BOOL);

    public void Set(string key, int value) =>
        InternalSet(key, value, INT32);

    public void Set(string key, double value) =>
        InternalSet(key, value, NUM64);

    /// <summary>
    /// A null string is stored as empty text, so TEXT entries never hold null.
    /// </summary>
    public void Set(string key, string value) =>
        InternalSet(key, value ?? string.Empty, TEXT);

    public void Set(string key, System.Guid value) =>
        InternalSet(key, value, GUID);

    public void Set(string key, System.DateTime value) =>
        InternalSet(key, value, DATE);

    public void Set(string key, System.TimeSpan value) =>
        InternalSet(key, value, TIME);

    public void Set(string key, Eto.Drawing.Color value) =>
        InternalSet(key, value, COLOR);

    public void Set(string key, Eto.Drawing.Point value) =>
        InternalSet(key, value, POINT);

    public void Set(string key, Eto.Drawing.PointF value) =>
        InternalSet(key, value, POINTF);

    public void Set(string key, Eto.Drawing.Size value) =>
        InternalSet(key, value, SIZE);

    public void Set(string key, Eto.Drawing.SizeF value) =>
        InternalSet(key, value, SIZEF);

    public void Set(string key, Eto.Drawing.Rectangle value) =>
        InternalSet(key, value, REC);

    public void Set(string key, Eto.Drawing.RectangleF value) =>
        InternalSet(key, value, RECF);

    public void Set(string key, IStorable value) =>
        InternalSet(key, value, STOR);

    #endregion

    #region deletions

    /// <summary>
    /// Deletes a value from the collection.
    /// </summary>
    /// <param name="key">Key to look for.</param>
    public void Delete(string key)
    {
      if (string.IsNullOrWhiteSpace(key))
        throw new ArgumentNullException("key");

      lock (_lock)
      {
        var index = Index(key);
        if (index >= 0)
        {
          _keys = _keys.RemoveAt(index);
          _vals = _vals.RemoveAt(index);
          _typs = _typs.RemoveAt(index);
          this.OnValueDeleted(key);
        }
      }
    }

    /// <summary>
    /// Deletes all values matching the specified key pattern.
    /// </summary>
    /// <param name="keyPattern">Pattern to delete.</param>
    /// <returns>The number of deleted items.</returns>
    public int DeleteWildcard(string keyPattern)
    {
      if (string.IsNullOrWhiteSpace(keyPattern))
        return 0;

      int ret = 0;
      lock (_lock)
      {
        if (_keys is not null)
        {
          // The loop runs backwards so removing entry i does not shift the indices still to be
          // visited.
          for (int i = _keys.Length - 1; i >= 0; i--)
          {
            if (_keys[i].WildcardMatch(keyPattern))
            {
              var removeKey = _keys[i];
              _keys = _keys.RemoveAt(i);
              _vals = _vals.RemoveAt(i);
              _typs = _typs.RemoveAt(i);
              ret++;
              // Handlers run while the arrays are part-way through the deletion loop and the lock
              // is held.
              this.OnValueDeleted(removeKey);
            }
          }
        }
      }
      return ret;
    }

    #endregion

    #endregion

    private sealed class OrdinalIgnoreCaseStringComparer : IComparer<string>
    {
      public static readonly OrdinalIgnoreCaseStringComparer Instance = new OrdinalIgnoreCaseStringComparer();

      int IComparer<string>.Compare(string x, string y) =>
          string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
    }
  }
}
