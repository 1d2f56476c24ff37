using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Grasshopper2.Extensions;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using System;
using System.Linq;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Represents a collection of key/value pairs.
  /// </summary>
  [IoId("00000000-7c1b-45a3-ba6b-9eea505e9a90")]
  public sealed class KeyedValues : IStorable
  {
    /// <summary>
    /// Event raised when a key/value pair was changed.
    /// </summary>
    public event EventHandler<KeyValueEventArgs> ValueChanged;

    /// <summary>
    /// Event raised when a key/value pair was deleted.
    /// </summary>
    public event EventHandler<KeyValueEventArgs> ValueDeleted;

    private static long _nextId;
    private readonly long _id = System.Threading.Interlocked.Increment(ref _nextId);
    private readonly object _lock = new object();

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
    /// Initializes a new instance of the <see cref="KeyedValues"/> class.
    /// </summary>
    public KeyedValues()
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyedValues"/> class.
    /// </summary>
    /// <param name="reader"></param>
    public KeyedValues(IReader reader)
    {
      // A stored count of zero leaves the three empty arrays from the field initialisers in place,
      // so Count stays zero and Store writes zero.
      int count = reader.Integer32("Count");
      if (count == 0) return;

      _keys = new string[count];
      _values = new object[count];
      _types = new int[count];
      bool removal = false;

      for (int i = 0; i < count; i++)
      {
        Name keyName = new Name("Key", i);
        Name typeName = new Name("Typ", i);
        Name valueName = new Name("Val", i);

        string key = reader.String(keyName);
        int type = reader.Integer32(typeName);
        object value = ReadValue(reader, type, valueName);

        // Earlier slots are searched with an exact, case-sensitive comparison, so a later
        // duplicate overwrites the first occurrence's type and value while its own slot keeps a
        // null key. For example, keys "A", "B", "A" leave slot 0 holding the third value and slot
        // 2 empty.
        for (int j = i - 1; j >= 0; j--)
        {
          if (string.Equals(_keys[j], key, StringComparison.InvariantCulture))
          {
            _types[j] = type;
            _values[j] = value;
            removal = true;
            key = null;
            break;
          }
        }

        if (key != null)
        {
          _keys[i] = key;
          _types[i] = type;
          _values[i] = value;
        }
      }

      // Only slots left empty by a duplicate are removed. Going from the end backwards keeps the
      // indices still to be visited valid after each RemoveAt.
      if (removal)
      {
        for (int i = _keys.Length - 1; i >= 0; i--)
        {
          if (string.IsNullOrWhiteSpace(_keys[i]))
          {
            _keys = _keys.RemoveAt(i);
            _types = _types.RemoveAt(i);
            _values = _values.RemoveAt(i);
          }
        }
      }
    }
    /// <summary>
    /// The type code selects the reader call. An unknown code yields a text value instead of
    /// throwing, so one unreadable entry does not stop the rest of the store from loading.
    /// </summary>
    private static object ReadValue(IReader reader, int type, Name name)
    {
      switch (type)
      {
        case NULL:
          return null;

        case BOOL:
          return reader.Boolean(name);

        case INT32:
          return reader.Integer32(name);

        case NUM64:
          return reader.Number64(name);

        // System objects.
        case TEXT:
          return reader.String(name);

        case GUID:
          return reader.Guid128(name);

        case DATE:
          return reader.DateTime(name);

        case TIME:
          return reader.TimeSpan(name);

        // Eto objects.
        case COLOR:
          return reader.EtoColor(name);

        case SIZE:
          return reader.EtoSize(name);

        case SIZEF:
          return reader.EtoSizeF(name);

        case POINT:
          return reader.EtoPoint(name);

        case POINTF:
          return reader.EtoPointF(name);

        case REC:
          return reader.EtoRectangle(name);

        case RECF:
          return reader.EtoRectangleF(name);

        case STOR:
          return reader.Storable(name);

        default:
          return "Deserialisation error.";
      }
    }

    /// <summary>
    /// Attempts to read the value for a specific key from storage without guessing at its type.
    /// When the value is a storable it will be fully reconstructed. This is different to indirection, you will need
    /// to load the full value from the file in order to make use of it. This method is therefore only useful for
    /// small auxiliary data such as names, descriptions, or Eto's colour and font structures.
    /// </summary>
    /// <param name="reader">Storage reader.</param>
    /// <param name="key">Key of value to retrieve.</param>
    /// <param name="value">Value.</param>
    /// <returns>True when value was succesfully retrieved, False otherwise.</returns>
    internal static bool TryReadValue(IReader reader, string key, out object value)
    {
      value = null;
      // A reader without a Count item is treated as holding no store at all, and this returns
      // false instead of throwing.
      if (reader is null || !reader.HasItem("Count")) { return false; }

      int count = reader.Integer32("Count");
      for (int i = 0; i < count; i++)
      {
        Name nameKey = new Name("Key", i);
        // The first exact, case-sensitive key match wins. Instance lookups go through Index, which
        // is case-insensitive and picks the last match.
        if (reader.HasItem(nameKey) && string.Equals(reader.String(nameKey), key, StringComparison.InvariantCulture))
        {
          try
          {
            value = ReadValue(reader, reader.Integer32(new Name("Typ", i)), new Name("Val", i));
            // An entry stored with the NULL type code reads back as null and is reported as not
            // found.
            return value != null;
          }
          catch (Exception e)
          {
            // Read failures are logged and turned into false, so callers only need to check the
            // return value.
            Diagnostics.Logger.Add(e, $"{nameof(KeyedValues)}.{nameof(TryReadValue)}({key})");
            return false;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Replaces or adds a key/value entry on a GrasshopperIO data node that holds a serialized
    /// <see cref="KeyedValues"/> payload, without deserializing anything else stored in the node.
    /// Supported value types: <see cref="PointF"/> and <see cref="RectangleF"/>.
    /// </summary>
    /// <param name="node">A KeyedValues node. For a file viewer GuiData node, pass the node returned by GuiData.GuiData().</param>
    /// <param name="key">Key to set.</param>
    /// <param name="value">Value to store. Supported types: PointF, RectangleF.</param>
    internal static void PatchValue(Node node, string key, object value)
    {
      if (node is null) throw new ArgumentNullException(nameof(node));

      // A node without Count is treated as empty, and the patched entry then becomes slot 0.
      int count = node.HasItem("Count") ? node.Integer32("Count") : 0;

      // Locate by key (first match wins).
      int idx = -1;
      for (int i = 0; i < count; i++)
      {
        Name nameKey = new Name("Key", i);
        if (node.HasItem(nameKey) && string.Equals(node.String(nameKey), key, StringComparison.InvariantCulture))
        {
          idx = i;
          break;
        }
      }

      if (idx < 0)
      {
        // Not present — append a new entry.
        idx = count;
        node.String(new Name("Key", idx), key);
        // Count is removed before it is written again, so the node never holds two Count items.
        node.RemoveItem("Count");
        node.Integer32("Count", count + 1);
      }

      Name nameTyp = new Name("Typ", idx);
      Name nameVal = new Name("Val", idx);

      // Remove any existing value (item or subnode) at this slot before writing.
      node.RemoveItem(nameTyp);
      node.RemoveItem(nameVal);
      node.RemoveNode(nameVal);

      // Any other value type throws only after the key and Count have already been written, so a
      // new slot can be left with a key but no type or value.
      switch (value)
      {
        case PointF pt:
          node.Integer32(nameTyp, POINTF);
          node.EtoPointF(nameVal, pt);
          break;
        case RectangleF rc:
          node.Integer32(nameTyp, RECF);
          node.EtoRectangleF(nameVal, rc);
          break;
        default:
          throw new NotSupportedException(
              $"{nameof(PatchValue)} does not support values of type '{value?.GetType().ToString() ?? "null"}'.");
      }
    }

    /// <summary>
    /// Writes this data to storage.
    /// </summary>
    /// <param name="writer"></param>
    public void Store(IWriter writer)
    {
      lock (_lock)
      {
        // Store runs under the lock so the three parallel arrays are read as one consistent
        // snapshot.
        int count = _keys.IsNullOrEmpty() ? 0 : _keys.Length;
        writer.Integer32("Count", count);
        for (int i = 0; i < count; i++)
        {
          Name nameKey = new Name("Key", i);
          Name nameVal = new Name("Val", i);
          Name nameTyp = new Name("Typ", i);

          // Type code zero is written without a value item. Any other value is written as the type
          // code that matches its runtime type, not its stored code. A float is written as NUM64
          // and so reads back as a double.
          writer.String(nameKey, _keys[i]);

          // Data must be stored in either item or sub-node format.
          if (_types[i] == 0 || _values[i] is null)
            writer.Integer32(nameTyp, NULL);
          else
          {
            switch (_values[i])
            {
              // System objects.
              case bool x: writer.Integer32(nameTyp, BOOL); writer.Boolean(nameVal, x); break;
              case int x: writer.Integer32(nameTyp, INT32); writer.Integer32(nameVal, x); break;
              case float x: writer.Integer32(nameTyp, NUM64); writer.Number64(nameVal, x); break;
              case double x: writer.Integer32(nameTyp, NUM64); writer.Number64(nameVal, x); break;
              case string x: writer.Integer32(nameTyp, TEXT); writer.String(nameVal, x); break;
              case Guid x: writer.Integer32(nameTyp, GUID); writer.Guid128(nameVal, x); break;
              case DateTime x: writer.Integer32(nameTyp, DATE); writer.DateTime(nameVal, x); break;
              case TimeSpan x: writer.Integer32(nameTyp, TIME); writer.TimeSpan(nameVal, x); break;

              // Eto objects.
              case global::Eto.Drawing.Color x: writer.Integer32(nameTyp, COLOR); writer.EtoColor(nameVal, x); break;
              case global::Eto.Drawing.Point x: writer.Integer32(nameTyp, POINT); writer.EtoPoint(nameVal, x); break;
              case global::Eto.Drawing.PointF x: writer.Integer32(nameTyp, POINTF); writer.EtoPointF(nameVal, x); break;
              case global::Eto.Drawing.Size x: writer.Integer32(nameTyp, SIZE); writer.EtoSize(nameVal, x); break;
              case global::Eto.Drawing.SizeF x: writer.Integer32(nameTyp, SIZEF); writer.EtoSizeF(nameVal, x); break;
              case global::Eto.Drawing.Rectangle x: writer.Integer32(nameTyp, REC); writer.EtoRectangle(nameVal, x); break;
              case global::Eto.Drawing.RectangleF x: writer.Integer32(nameTyp, RECF); writer.EtoRectangleF(nameVal, x); break;

              // Storable.
              case IStorable x: writer.Integer32(nameTyp, STOR); writer.Storable(nameVal, x); break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets the number of key/value pairs in this storage instance.
    /// </summary>
    public int Count => _keys.Length;

    /// <summary>
    /// Callers get a copy, so changing the returned array does not touch the store.
    /// </summary>
    internal string[] Keys => _keys.Duplicate();
    private string[] _keys = Array.Empty<string>();
    private int[] _types = Array.Empty<int>();
    private object[] _values = Array.Empty<object>();

    /// <summary>
    /// Locate the zero-based index of a key/value pair. This method is case-insensitive.
    /// </summary>
    /// <param name="key">Key to search for.</param>
    /// <returns>The key index, or -1 if the pair could not be located.</returns>
    private int Index(string key)
    {
      // Searching from the end returns the last of any keys that differ only in case, using an
      // invariant-culture, case-insensitive comparison.
      if (!_keys.IsNullOrEmpty())
        for (int i = _keys.Length - 1; i >= 0; i--)
          if (string.Equals(_keys[i], key, StringComparison.InvariantCultureIgnoreCase))
            return i;

      return -1;
    }

    /// <summary>
    /// A stored value of a different runtime type returns the default, just as a missing key does.
    /// For example, Get("k", 0) on a double entry returns 0.
    /// </summary>
    private T InternalGet<T>(string key, T @default)
    {
      if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
      lock (_lock)
      {
        int index = Index(key);
        if (index >= 0)
          if (_values[index] is T result)
            return result;
      }
      return @default;
    }

    /// <summary>
    /// Verifies that this storage instance contains a key/value pair for the specified input key.
    /// </summary>
    /// <param name="key">Key to verify.</param>
    /// <returns>True when this storage instance contains the specified key, otherwise false.</returns>
    public bool IsDefined(string key)
    {
      if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));

      lock (_lock) { return Index(key) >= 0; }
    }

    /// <summary>
    /// Retrieve a Boolean value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public bool Get(string key, bool @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve an integer value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public int Get(string key, int @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a floating-point value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public double Get(string key, double @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a text value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public string Get(string key, string @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a UUID value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public Guid Get(string key, Guid @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a date and time value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public DateTime Get(string key, DateTime @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a time span value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public TimeSpan Get(string key, TimeSpan @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a colour value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public Color Get(string key, Color @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a point value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public Point Get(string key, Point @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a point value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public PointF Get(string key, PointF @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a size value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public Size Get(string key, Size @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a size value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public SizeF Get(string key, SizeF @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a rectangle value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public Rectangle Get(string key, Rectangle @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a rectangle value associated with a given key.
    /// </summary>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public RectangleF Get(string key, RectangleF @default) => InternalGet(key, @default);

    /// <summary>
    /// Retrieve a storable value associated with a given key.
    /// </summary>
    /// <typeparam name="T">Type of storable value to retrieve.</typeparam>
    /// <param name="key">Case-insensitive key to locate.</param>
    /// <param name="default">Value to return if key could not be located.</param>
    /// <returns>The value, or if the key could not be located the default.</returns>
    public T Get<T>(string key, T @default) where T : IStorable
    {
      // Matching a key whose value is not a T, or is null, still returns the default.
      if (InternalGet(key, @default) is T result)
        return result;
      return @default;
    }

    /// <summary>
    /// Transfer a set of values from another store to this store.
    /// </summary>
    /// <param name="other">The other store.</param>
    /// <param name="keyPattern">Wildcard expression of keys to transfer.</param>
    public void Transfer(KeyedValues other, string keyPattern)
    {
      LockBoth(other, () => TransferInternal(other, keyPattern));
    }

    /// <summary>
    /// Makes every matching key in <c>this</c> agree with <c>other</c>: keys present in <c>other</c> are set to the
    /// matching value, and keys absent from <c>other</c> are removed. Unlike
    /// <see cref="Transfer(KeyedValues, string)"/>, which leaves keys that <c>other</c> lacks untouched, use this
    /// when the matching keys in <c>this</c> must mirror <c>other</c> exactly — for example when restoring a
    /// snapshot described by a wildcard pattern.
    /// </summary>
    internal void Restore(KeyedValues other, string keyPattern)
    {
      // Both locks are held for the whole operation, so neither store is seen half-updated. An
      // entry dropped here raises ValueDeleted while those locks are held.
      LockBoth(other, () =>
      {
        // Drop matching keys that the other store no longer defines (iterate downwards).
        for (int i = _keys.Length - 1; i >= 0; i--)
        {
          if (_keys[i].WildcardMatch(keyPattern) && other.Index(_keys[i]) < 0)
          {
            string gone = _keys[i];
            _keys = _keys.RemoveAt(i);
            _values = _values.RemoveAt(i);
            _types = _types.RemoveAt(i);
            OnValueDeleted(gone);
          }
        }

        // Take every matching key that the other store defines.
        for (int i = 0; i < other._keys.Length; i++)
        {
          if (other._keys[i].WildcardMatch(keyPattern))
            InternalSet(other._keys[i], other._values[i], other._types[i]);
        }
      });
    }

    /// <summary>
    /// Runs <paramref name="action"/> while holding both stores' locks. Stores are locked in a canonical order
    /// (by instance id) so concurrent two-store operations — e.g. <c>a.Transfer(b)</c> against <c>b.Transfer(a)</c>
    /// — cannot deadlock. Nothing is done when both stores are the same instance.
    /// </summary>
    private void LockBoth(KeyedValues other, Action action)
    {
      // With the same instance on both sides nothing runs, so transferring or restoring a store
      // from itself does nothing.
      if (ReferenceEquals(this, other))
        return;

      // Lock the instance with the smaller id first.
      object first = _id < other._id ? _lock : other._lock;
      object second = _id < other._id ? other._lock : _lock;

      lock (first)
      lock (second)
      {
        action();
      }
    }

    /// <summary>
    /// Only keys already present in this store are considered. Keys that exist only in the other
    /// store are never added here.
    /// </summary>
    private void TransferInternal(KeyedValues other, string keyPattern)
    {
      for (int i = 0; i < _keys.Length; i++)
      {
        if (_keys[i].WildcardMatch(keyPattern))
        {
          int other_i = other.Index(_keys[i]);
          if (other_i >= 0)
            InternalSet(_keys[i], other._values[other_i], other._types[other_i]);
        }
      }
    }

    /// <summary>
    /// Renames <paramref name="oldKey"/> to <paramref name="newKey"/>, preserving the key's value and type.
    /// </summary>
    /// <param name="oldKey">Existing key (complete match, case-insensitive).</param>
    /// <param name="newKey">New key name.</param>
    /// <returns>True if the rename succeeded; false when <paramref name="oldKey"/> was not found or already collides with <paramref name="newKey"/>.</returns>
    public bool Rename(string oldKey, string newKey)
    {
      if (string.IsNullOrWhiteSpace(oldKey)) throw new ArgumentNullException(nameof(oldKey));
      if (string.IsNullOrWhiteSpace(newKey)) throw new ArgumentNullException(nameof(newKey));
      // The check is case-sensitive, so renaming a key to a copy of itself with different casing
      // goes on to remove and re-append it.
      if (string.Equals(oldKey, newKey, StringComparison.Ordinal)) return false;

      lock (_lock)
      {
        int oldIndex = Index(oldKey);
        if (oldIndex < 0) return false;

        // Bail out when newKey already exists (case-insensitive) as another entry.
        int newIndex = Index(newKey);
        // Index is case-insensitive, so a newKey that differs from oldKey only in case finds the
        // same slot and the rename is allowed.
        if (newIndex >= 0 && newIndex != oldIndex) return false;

        object val = _values[oldIndex];
        int typ = _types[oldIndex];

        // A renamed entry moves to the end of the arrays. Listeners see a delete of the old key
        // followed by a change of the new key.
        _keys = _keys.RemoveAt(oldIndex);
        _values = _values.RemoveAt(oldIndex);
        _types = _types.RemoveAt(oldIndex);
        OnValueDeleted(oldKey);

        _keys = _keys.Append(newKey);
        _values = _values.Append(val);
        _types = _types.Append(typ);

        OnValueChanged(newKey);
        return true;
      }
    }

    /// <summary>
    /// Handlers are invoked while the store's lock is still held.
    /// </summary>
    private void OnValueChanged(string key)
    { ValueChanged?.Invoke(this, new KeyValueEventArgs(this, key)); }

    private void OnValueDeleted(string key)
    { ValueDeleted?.Invoke(this, new KeyValueEventArgs(this, key)); }

    /// <summary>
    /// A new key is appended. An existing key is updated only if its type or value actually
    /// differs, so setting the same value again raises no event.
    /// </summary>
    private void InternalSet(string key, object value, int type)
    {
      if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
      lock (_lock)
      {
        int index = Index(key);

        if (index < 0)
        {
          // Item did not exist.
          _keys = _keys.Append(key);
          _values = _values.Append(value);
          _types = _types.Append(type);
          OnValueChanged(key);
        }
        else
        {
          // The value type may have changed.
          bool modified = _types[index] != type;

          // Check reference value.
          if (!modified && type != NULL)
          {
            // A storable is compared by reference; other types use Equals. Setting the same object
            // again after changing it internally therefore raises no event.
            if (type == STOR)
              modified = _values[index] != value;
            else
              modified = !_values[index].Equals(value);
          }

          if (modified)
          {
            _values[index] = value;
            _types[index] = type;

            OnValueChanged(key);
          }
        }
      }
    }

    /// <summary>
    /// Stores a Boolean value using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, bool value) => InternalSet(key, value, BOOL);

    /// <summary>
    /// Stores an integer value using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, int value) => InternalSet(key, value, INT32);

    /// <summary>
    /// Stores a floating-point value using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, double value) => InternalSet(key, value, NUM64);

    /// <summary>
    /// Stores a string value using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, string value) => InternalSet(key, value ?? "", TEXT);

    /// <summary>
    /// Stores a unique identifier using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, Guid value) => InternalSet(key, value, GUID);

    /// <summary>
    /// Stores a date and time using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, DateTime value) => InternalSet(key, value, DATE);

    /// <summary>
    /// Stores a time span using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, TimeSpan value) => InternalSet(key, value, TIME);

    /// <summary>
    /// Stores a colour using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, Color value) => InternalSet(key, value, COLOR);

    /// <summary>
    /// Stores a point using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, Point value) => InternalSet(key, value, POINT);

    /// <summary>
    /// Stores a point using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, PointF value) => InternalSet(key, value, POINTF);

    /// <summary>
    /// Stores a size using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, Size value) => InternalSet(key, value, SIZE);

    /// <summary>
    /// Stores a size using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, SizeF value) => InternalSet(key, value, SIZEF);

    /// <summary>
    /// Stores a rectangle using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, Rectangle value) => InternalSet(key, value, REC);

    /// <summary>
    /// Stores a rectangle using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, RectangleF value) => InternalSet(key, value, RECF);

    /// <summary>
    /// Stores a storable using a given key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to create or modify the value associated with this key. Key case is preserved.</param>
    /// <param name="value">Value to associate with the given key.</param>
    public void Set(string key, IStorable value) => InternalSet(key, value, STOR);

    /// <summary>
    /// Deletes a key/value pair using its case-insensitive key.
    /// </summary>
    /// <param name="key">Non-null or whitespace key to locate.</param>
    public void Delete(string key)
    {
      if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));

      lock (_lock)
      {
        int index = Index(key);
        if (index >= 0)
        {
          _keys = _keys.RemoveAt(index);
          _values = _values.RemoveAt(index);
          _types = _types.RemoveAt(index);
          OnValueDeleted(key);
        }
      }
    }

    /// <summary>
    /// Deletes a key/value pair using its case-insensitive wildcard key. Slow since there can be no hashing used.
    /// </summary>
    /// <param name="keyPattern">Non-null or whitespace key add locate.</param>
    public int DeleteWildcard(string keyPattern)
    {
      // An empty or whitespace-only pattern deletes nothing and returns zero instead of throwing.
      if (string.IsNullOrWhiteSpace(keyPattern)) return 0;

      int count = 0;

      lock (_lock)
      {
        if (_keys != null)
        {
          // Deletion runs downwards so the remaining indices stay valid. Each removed key raises
          // its own ValueDeleted event.
          for (int i = _keys.Length - 1; i >= 0; i--)
          {
            if (_keys[i].WildcardMatch(keyPattern))
            {
              string key = _keys[i];
              _keys = _keys.RemoveAt(i);
              _values = _values.RemoveAt(i);
              _types = _types.RemoveAt(i);
              count++;
              OnValueDeleted(key);
            }
          }
        }
      }

      return count;
    }
  }

  public sealed class KeyValueEventArgs : EventArgs
  {
    public KeyValueEventArgs(KeyedValues store, string key)
    {
      // Both the store and a non-blank key are required, so handlers never receive an event
      // without a key.
      if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
      Store = store ?? throw new ArgumentNullException(nameof(store));
      Key = key;
    }

    /// <summary>
    /// Gets the store that was altered.
    /// </summary>
    public KeyedValues Store { get; }

    /// <summary>
    /// Gets the key that was changed.
    /// </summary>
    public string Key { get; }
  }
}
