/*
 * Holds one node of a tree of stored data: values (Entry objects) and child chunks, each keyed by
 * a Location, plus warning and error messages. Writers fill a chunk through the typed IWriter
 * methods, and CreateWriter or Storable add child chunks. Readers pull the data back out through
 * the matching IReader methods. ISerializable.Write and Read turn the whole subtree into a
 * depth-first binary stream and back. A cached hash backs equality checks and is reset through
 * WipeHash, which raises HashWiped so that each parent chunk resets its own hash as well.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Numerics;
using xxHashSharp;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// The debugger shows the Topology string, the nested layout of chunk locations, instead of the
  /// default type name.
  /// </summary>
  [DebuggerDisplay("{Topology}")]
  public sealed class Chunk : ISerializable, IWriter, IReader, IEquatable<Chunk>
  {
    /// <summary>
    /// Written as the first byte of every chunk, child chunks included. Read warns when it meets a
    /// higher number and throws on zero.
    /// </summary>
    public const byte IoVersionNumber = 1;
    public static readonly DateTime IoVersionSpec = new DateTime(2018, 06, 28);
    /// <summary>
    /// Initial location for chunks about to be deserialized, because the constructor rejects null.
    /// ReadVersion1 replaces it with the location stored in the stream.
    /// </summary>
    static readonly Location _blankLocation = new Location("{0}");

    /// <summary>
    /// Storable writes a type identifier Guid at this location. The non-generic Storable reader,
    /// Storable&lt;T&gt; and CollectTypeIdentifiers look for it here.
    /// </summary>
    internal static readonly Location IdentifierLocation = new Location("__ioid");

    /// <summary>
    /// Both collections are created lazily, and null means empty. ValueCount and ChunkCount report
    /// 0 for null, and Clear and ReadVersion1 set them back to null.
    /// </summary>
    LocationKeyedList<Entry> _values = null;
    LocationKeyedList<Chunk> _chunks = null;
    /// <summary>
    /// Zero means the hash has not been computed. GetHashCode never stores 0 as a real result, so
    /// the cache check stays unambiguous.
    /// </summary>
    int _hash;
    HashSet<string> _warnings;
    HashSet<string> _errors;

    #region Basic properties and constructors
    /// <summary>
    /// Initialize a new empty instance.
    /// </summary>
    public Chunk(Location location) : this(null, location) { }

    /// <summary>
    /// Initialize a new empty instance by serializing the specified content.
    /// </summary>
    public Chunk(Location location, IStorable content) : this(null, location)
    {
      (this as IWriter).Storable(null, content);
    }

    /// <summary>
    /// The archive may be null. It is only used to make file paths relative when writing, and it is
    /// passed on to child chunks made by CreateWriter and ReadVersion1.
    /// </summary>
    public Chunk(Archive archive, Location location)
    {
      Archive = archive;
      Location = location ?? throw new ArgumentNullException();
    }

    static void ThrowIfNull(Location location)
    {
      if (location is null)
        throw new ArgumentNullException(nameof(location));
    }
    static void ThrowIfNull(Entry entry)
    {
      if (entry is null)
        throw new ArgumentNullException(nameof(entry));
    }
    static void ThrowIfNull(Chunk chunk)
    {
      if (chunk is null)
        throw new ArgumentNullException(nameof(chunk));
    }

    /// <summary>
    /// Both Ensure methods must run before any insert, since the collections stay null until first
    /// needed. The 8 passed to the constructor goes to LocationKeyedList along with the key
    /// selector.
    /// </summary>
    void EnsureValueCollection()
    {
      if (_values is null)
        _values = new LocationKeyedList<Entry>(e => e.Location, 8);
    }
    void EnsureChunkCollection()
    {
      if (_chunks is null)
        _chunks = new LocationKeyedList<Chunk>(e => e.Location, 8);
    }

    /// <summary>
    /// Merges another chunk's values and chunks into this chunk.
    /// </summary>
    public void Merge(Chunk other, bool overwrite)
    {
      if (other is null) return;
      if (other.ValueCount > 0)
      {
        EnsureValueCollection();
        foreach (var item in other._values)
          _values.Add(item, overwrite);
      }
      // Child chunks are merged by location rather than added as they are. A missing child is
      // created empty and attached through AddChunk, which wires up hash propagation, and is then
      // filled recursively. For example, merging other {a{x}} into this {a{y}} merges x into the
      // existing a and creates no second a.
      if (other.ChunkCount > 0)
      {
        EnsureChunkCollection();
        foreach (var item in other._chunks)
        {
          var chnk = _chunks[item.Location];
          if (chnk is null)
          {
            chnk = new Chunk(item.Location);
            AddChunk(chnk);
          }
          chnk.Merge(item, overwrite);
        }
      }
      // Runs after all additions, so any cached hash, and through HashWiped each parent's hash, is
      // recomputed on the next GetHashCode.
      WipeHash();
    }

    public Archive Archive { get; }
    #endregion
    #region General methods
    /// <summary>
    /// Gets the <see cref="T:Location"/> of this chunk.
    /// </summary>
    public Location Location { get; private set; }
    /// <summary>
    /// Clears all values and all child chunks.
    /// </summary>
    public void Clear()
    {
      // Both collections are dropped back to null, so the counts read 0 and the enumerations
      // return empty arrays.
      if (_values != null)
      {
        _values.Clear();
        _values = null;
      }
      if (_chunks != null)
      {
        _chunks.Clear();
        _chunks = null;
      }
    }
    public override string ToString()
    {
      return string.Format("{0} (chunks:{1}, values:{2})", Location, ChunkCount, ValueCount);
    }

    /// <summary>
    /// Gets a hash code of this chunk.
    /// </summary>
    public override int GetHashCode()
    {
      // The hash covers only values, child chunks and location, not warnings or errors. The items
      // are fed to xxHash (seed 23) in list order, four bytes per item hash. Child hashes are
      // computed recursively, so computing this hash also fills every descendant's cache.
      if (_hash == 0)
      {
        var hasher = new xxHash();
        hasher.Init(23);
        var vs = _values;
        if (vs != null)
        {
          for (int i = 0; i < vs.Count; i++)
            hasher.Update(BitConverter.GetBytes(vs[i].GetHashCode()), 4);
        }
        var cs = _chunks;
        if (cs != null)
        {
          for (int i = 0; i < cs.Count; i++)
            hasher.Update(BitConverter.GetBytes(cs[i].GetHashCode()), 4);
        }
        _hash = (int)hasher.Digest();
        _hash = _hash ^ Location.GetHashCode();
        // A digest that happens to be 0 is mapped to -1. Otherwise the cache would look empty and
        // be recomputed on every call.
        if (_hash == 0)
          _hash = unchecked((int)0xffffffff); // constant dummy value
      }
      return _hash;
    }

    /// <summary>
    /// Determines the equality of this chunk and another object.
    /// </summary>
    public override bool Equals(object obj)
    {
      // Any object that is not a Chunk, null included, compares unequal.
      var chk = obj as Chunk;
      return !ReferenceEquals(chk, null) && Equals(chk);
    }

    /// <summary>
    /// Determines the equality of this chunk and another chunk.
    /// </summary>
    /// <remarks>
    /// Two chunks are equal when all their fields have indentical values
    /// AND contain child chunks and values of the same size AND their
    /// child chunks are equal.
    /// </remarks>
    public bool Equals(Chunk other)
    {
      return AreIndentical(this, other, EqualityLevel.Values, true);
    }

    /// <summary>
    /// Raised only by WipeHash. AddChunk subscribes the parent to each child, so a change deep in
    /// the tree clears every cached hash on the path up to the root.
    /// </summary>
    event EventHandler HashWiped;
    void WipeHash()
    {
      // Nothing is raised when no hash is cached. This is enough because a parent can only have a
      // cached hash if its GetHashCode also computed and cached the hash of every child.
      if (_hash != 0)
      {
        _hash = 0;
        HashWiped?.Invoke(this, EventArgs.Empty);
      }
    }
    #endregion
    #region Static methods
    /// <summary>
    /// Builds the nested location layout recursively. A chunk whose location prints as A, with
    /// children printing as B and as C holding D, gives "A{B, C{D}}". A chunk without children
    /// gives only its location.
    /// </summary>
    public string Topology
    {
      get
      {
        if (ChunkCount == 0)
          return Location.ToString();
        var chunktopology = new string[ChunkCount];
        for (int i = 0; i < ChunkCount; i++)
          chunktopology[i] = _chunks[i].Topology;
        return $"{Location}{{{string.Join(", ", chunktopology)}}}";
      }
    }

    /// <summary>
    /// At every level the locations, the child counts and the presence of each child location must
    /// match. At levels at or above Topology, value counts and the presence of each value location
    /// are also checked. At Values the value contents are compared as well. Recursion into matching
    /// children happens only when recursive is true.
    /// </summary>
    public static bool AreIndentical(Chunk a, Chunk b, EqualityLevel level, bool recursive)
    {
      if (Object.ReferenceEquals(a, b))
        return true;
      if (a is null || b is null)
        return false;
      // The hash only reflects full equality when values and the whole subtree are compared. At
      // weaker levels, or without recursion, differing hashes may still belong to chunks that
      // count as identical.
      if (level == EqualityLevel.Values && recursive)
      {
        // Using the hash as a quick reject test.
        if (a.GetHashCode() != b.GetHashCode())
        {
          return false;
        }
      }
      if (a.Location != b.Location)
        return false;
      if (a.ChunkCount != b.ChunkCount)
        return false;
      // Values are looked up in b by location rather than by position, so the same entries stored
      // in a different order still match here.
      if (level >= EqualityLevel.Topology)
      {
        if (a.ValueCount != b.ValueCount)
          return false;
        if (a.ValueCount > 0)
        {
          for (int i = 0; i < a.ValueCount; i++)
          {
            var av = a._values[i];
            var bv = b.FindValue(av.Location);
            if (level == EqualityLevel.Values)
            {
              if (!Value.AreIndentical(av.Value, bv))
                return false;
            }
            else
            {
              if (bv is null) return false;
            }
          }
        }
      }
      // Each child of a is found in b by location. Together with the equal child counts, this
      // means b has no extra child locations, as long as locations are unique within a chunk.
      if (a.ChunkCount > 0)
      {
        for (int i = 0; i < a.ChunkCount; i++)
        {
          var ac = a._chunks[i];
          var bc = b.FindChunk(ac.Location);
          if (bc is null)
            return false;
          if (recursive)
          {
            if (!AreIndentical(ac, bc, level, true))
              return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Collects every difference between the two trees into one list, starting with an empty Route
    /// that grows by one location per level. The matchers decide which child chunk of b pairs with
    /// a given child of a.
    /// </summary>
    public static Differences FindDifferences(Chunk a, Chunk b, EqualityLevel level, params ChunkMatcher[] matchers)
    {
      var list = new List<Difference>();
      FindDifferences(new Route(), a, b, level, list, matchers);
      return new Differences(list.ToArray());
    }

    /// <summary>
    /// Unlike AreIndentical, this walk does not stop at the first mismatch. It records missing or
    /// differing entries and chunks on both sides, each tagged with the route built from root plus
    /// the item's location.
    /// </summary>
    static void FindDifferences(Route root, Chunk a, Chunk b, EqualityLevel level,
      List<Difference> differences, ChunkMatcher[] matchers)
    {
      if (level >= EqualityLevel.Topology)
      {
        // b's entries are copied into a working list. Each entry of a removes its partner from
        // that list, so whatever remains afterwards exists only in b.
        var bs = new List<Entry>();
        if (b.ValueCount > 0)
          bs.AddRange(b._values);
        if (a.ValueCount > 0)
        {
          foreach (var av in a._values)
          {
            var bv = Extract(av.Location, bs);
            if (bv is null)
              differences.Add(Difference.CreateMissingEntryInB(root + av.Location, a, b, av));
            else
            {
              if (level >= EqualityLevel.Values)
              {
                if (!Entry.AreIndentical(av, bv))
                {
                  differences.Add(Difference.CreateDifferentEntry(root + av.Location, a, b, av, bv));
                }
              }
            }
          }
        }
        // Entries left over belong to b alone and are reported as missing in A.
        foreach (var bv in bs)
          differences.Add(Difference.CreateMissingEntryInA(root + bv.Location, a, b, bv));
      }
      if (level >= EqualityLevel.Layout)
      {
        // Child chunks follow the same pattern as values. Paired children are compared recursively
        // under the extended route, and unpaired ones on either side are reported as missing.
        var bs = new List<Chunk>();
        if (b.ChunkCount > 0)
          bs.AddRange(b._chunks);
        if (a.ChunkCount > 0)
        {
          foreach (var ac in a._chunks)
          {
            var bc = Extract(ac, bs, matchers);
            if (bc is null)
              differences.Add(Difference.CreateMissingChunkInB(root + ac.Location, ac));
            else
              FindDifferences(root + ac.Location, ac, bc, level, differences, matchers);
          }
        }
        foreach (var bc in bs)
          differences.Add(Difference.CreateMissingChunkInA(root + bc.Location, bc));
      }
    }

    /// <summary>
    /// Searches from the end, returns the last entry with the given location and removes it, so one
    /// entry of b can be paired only once.
    /// </summary>
    static Entry Extract(Location location, List<Entry> entries)
    {
      for (int i = entries.Count - 1; i >= 0; --i)
      {
        if (entries[i].Location == location)
        {
          var rc = entries[i];
          entries.RemoveAt(i);
          return rc;
        }
      }
      return null;
    }

    /// <summary>
    /// The matchers are tried in order and the first one that reports success decides the index.
    /// Without a success, or with no matchers, ChunkMatcher.FindDefault chooses.
    /// </summary>
    static Chunk Extract(Chunk chunk, List<Chunk> chunks, ChunkMatcher[] matchers)
    {
      int index = -1;
      bool found = false;

      if (matchers != null)
      {
        foreach (var matcher in matchers)
        {
          if (matcher.Find(chunk, chunks, out index))
          {
            found = true;
            break;
          }
        }
      }

      if (!found)
        ChunkMatcher.FindDefault(chunk, chunks, out index);

      // An index outside the list, such as -1 for no match, makes the caller report the chunk as
      // missing in B. A valid index removes the chosen chunk so it cannot be paired twice.
      if (index < 0 || index >= chunks.Count) return null;
      var rc = chunks[index];
      chunks.RemoveAt(index);
      return rc;
    }

    /// <summary>
    /// Gets all type identifiers stored anywhere in this chunk.
    /// </summary>
    public HashSet<Guid> AllTypeIdentifiers()
    {
      var rc = new HashSet<Guid>();
      CollectTypeIdentifiers(rc);
      return rc;
    }

    /// <summary>
    /// Walks the tree depth-first and adds the Guid stored at IdentifierLocation in each chunk that
    /// has one. Identifiers stored with a different storage type are ignored, and the set removes
    /// duplicates.
    /// </summary>
    internal void CollectTypeIdentifiers(HashSet<Guid> collection)
    {
      if (ValueCount > 0 &&
        _values.TryFind(IdentifierLocation, out Entry e))
      {
        if (e.Type == StorageType.Guid128)
          collection.Add(e.Value.GetGuid);
      }
      if (ChunkCount > 0)
      {
        foreach (var chnk in _chunks)
          chnk.CollectTypeIdentifiers(collection);
      }
    }
    #endregion

    #region Values
    /// <summary>
    /// Number of values contained in this <see cref="Chunk"/>.
    /// </summary>
    public int ValueCount
    {
      get
      {
        if (_values is null)
          return 0;
        return _values.Count;
      }
    }
    /// <summary>
    /// Gets the <see cref="Entry"/> instances contained in this <see cref="Chunk"/>.
    /// </summary>
    public IEnumerable<Entry> ValueEntries
    {
      // Returns an empty array instead of null, so callers can always enumerate.
      get
      {
        if (_values is null)
          return new Entry[0];
        return _values;
      }
    }
    /// <summary>
    /// Checks if the <see cref="Chunk"/> contains a specific data value.
    /// </summary>
    /// <param name="location">Location of the data value to find.</param>
    /// <returns>True if a data value exists at this location, false otherwise.</returns>
    public bool HasValue(Location location)
    {
      ThrowIfNull(location);
      if (_values is null) return false;
      return _values.Contains(location);
    }
    public bool HasValue(Location location, StorageType storageType)
    {
      ThrowIfNull(location);
      if (_values is null) return false;
      if (!_values.TryFind(location, out Entry ed))
        return false;
      return ed.Type == storageType;
    }
    public bool HasValueOrChunk(Location location)
    {
      return HasValue(location) || HasChunk(location);
    }
    /// <summary>
    /// Tries to find a storage unit by its <paramref name="location"/>.
    /// </summary>
    /// <param name="location">Entry location, for example a name.</param>
    public Value FindValue(Location location)
    {
      ThrowIfNull(location);
      // Yields null both when the chunk has no values at all and when no entry value is found for
      // the location.
      return _values?[location]?.Value;
    }
    /// <summary>
    /// Removes a value from this chunk.
    /// </summary>
    /// <param name="location">Entry location, for example a name.</param>
    public void RemoveValue(Location location)
    {
      ThrowIfNull(location);
      // The hash is reset only when Remove reports that something was actually removed.
      if (_values is object)
        if (_values.Remove(location))
          WipeHash();
    }
    /// <summary>
    /// Adds a <see cref="Value"/> to this <see cref="Chunk"/>. If another value
    /// with the same location criteria exists, an <see cref="ArgumentException"/> will be thrown.
    /// </summary>
    /// <param name="loc">Specified value location.</param>
    /// <param name="value">Actual valid <see cref="T:Value"/>.</param>
    public void AddValue(Location loc, Value value)
    {
      AddValue(new Entry(loc, value));
    }
    /// <summary>
    /// Adds a <see cref="Value"/> to this <see cref="Chunk"/>. If another value
    /// with the same location criteria exists, an
    /// <see cref="T:System.ArgumentException">ArgumentException</see>will be thrown.
    /// </summary>
    /// <param name="entry">Actual valid <see cref="T:Entry"/>.</param>
    public void AddValue(Entry entry)
    {
      ThrowIfNull(entry);
      // The collection is created on first use, and the hash reset afterwards propagates to the
      // parent chunks.
      EnsureValueCollection();
      _values.Add(entry);
      WipeHash();
    }
    #endregion
    #region Chunks
    /// <summary>
    /// Gets a count of all child chunks.
    /// </summary>
    public int ChunkCount
    {
      get
      {
        if (_chunks is null) return 0;
        return _chunks.Count;
      }
    }
    /// <summary>
    /// Gets all subchunks that belong to this <see cref="Chunk"/>.
    /// </summary>
    public IEnumerable<Chunk> Chunks
    {
      get
      {
        if (_chunks is null)
          return new Chunk[0];
        return _chunks;
      }
    }
    /// <summary>
    /// Checks if this <see cref="Chunk"/> contains a child chunk with the
    /// given location.
    /// </summary>
    /// <param name="location">The location (or name) of the child chunk.</param>
    public bool HasChunk(Location location)
    {
      ThrowIfNull(location);
      if (_chunks is null) return false;
      return _chunks.Contains(location);
    }
    /// <summary>
    /// Given a location, finds a child <see cref="Chunk"/> at that location.
    /// </summary>
    /// <param name="location">The location of the child chunk to find.</param>
    public Chunk FindChunk(Location location)
    {
      ThrowIfNull(location);
      return _chunks?[location];
    }
    /// <summary>
    /// Adds a child <see cref="Chunk"/>.
    /// </summary>
    public void AddChunk(Chunk chunk)
    {
      ThrowIfNull(chunk);
      EnsureChunkCollection();
      _chunks.Add(chunk);
      // Subscribing here links the child's hash resets to this chunk, so a value later added deep
      // inside the child also clears this chunk's cached hash.
      chunk.HashWiped += (_, __) => WipeHash();
      WipeHash();
    }
    /// <summary>
    /// Removes a child chunk at specified location, if one exists.
    /// </summary>
    public void RemoveChunk(Location location)
    {
      ThrowIfNull(location);
      if (_chunks is object)
        if (_chunks.Remove(location))
          WipeHash();
    }

    /// <summary>
    /// Selects a subchunk.
    /// </summary>
    /// <param name="path">
    /// The path of the subsequent chunk given as comma-separated list.
    /// Path must not be null or empty.
    /// </param>
    /// <example>
    /// var chunk = mychunk.Select("foo"); // Selects child chunk "foo".
    /// var chunk = mychunk.Select("foo, bar"); // Selects child chunk "foo", then selects child chunk "bar" from it.
    /// </example>
    /// <returns>The child chunk of this chunk if found, null if no child chunk matched the path criteria.</returns>
    public Chunk Select(string path)
    {
      // A chunk without children returns null at once, before the path is inspected. For "foo,
      // bar" the index is 3, so key is "foo" and the rest is " bar". The child foo is then asked
      // for " bar", which has no comma, and is trimmed to "bar".
      if (ChunkCount == 0) return null;
      var ndx = path.IndexOf(',');
      // Only a leading comma is detected as an empty name at this level. Later segments are
      // checked when the recursion reaches them.
      if (ndx == 0)
        throw new ArgumentException("Chunk path may not contain empty names.");
      var key = path;
      if (ndx > 0)
      {
        key = path.Substring(0, ndx);
        path = path.Substring(ndx + 1);
      }
      // The key is trimmed so that spaces after commas in the path are ignored.
      var fnd = FindChunk(key.Trim());
      if (fnd is null) return null;
      if (ndx > 0)
        return fnd.Select(path);
      return fnd;
    }
    #endregion
    #region Logging
    public void AddWarning(string message)
    {
      if (string.IsNullOrWhiteSpace(message))
        throw new ArgumentException("Warning must be an actual message");
      // Messages are kept in a set, so adding the same text twice records it only once. Messages
      // are not serialized and do not affect the hash or equality.
      if (_warnings is null)
        _warnings = new HashSet<string>();
      _warnings.Add(message);
    }
    public void AddError(string message)
    {
      if (string.IsNullOrWhiteSpace(message)) 
        throw new ArgumentException("Error must be an actual message");
      if (_errors is null)
        _errors = new HashSet<string>();
      _errors.Add(message);
    }
    public IEnumerable<string> Warnings
    {
      get
      {
        if (_warnings != null)
        {
          foreach (var w in _warnings)
            yield return w;
        }
      }
    }
    public IEnumerable<string> Errors
    {
      get
      {
        if (_errors != null)
        {
          foreach (var e in _errors)
            yield return e;
        }
      }
    }
    /// <summary>
    /// Yields this chunk's own warnings first and then, depth-first, those of each child in order.
    /// AllErrors below walks the tree the same way.
    /// </summary>
    public IEnumerable<string> AllWarnings
    {
      get
      {
        if (_warnings != null)
        {
          foreach (var w in _warnings)
            yield return w;
        }
        if (_chunks != null)
        {
          foreach (var item in _chunks)
          {
            foreach (var d in item.AllWarnings)
              yield return d;
          }
        }
      }
    }
    public IEnumerable<string> AllErrors
    {
      get
      {
        if (_errors != null)
        {
          foreach (var e in _errors)
            yield return e;
        }
        if (_chunks != null)
        {
          foreach (var item in _chunks)
          {
            foreach (var e in item.AllErrors)
              yield return e;
          }
        }
      }
    }
    #endregion

    Location IReader.Location => Location;

    #region File serialization
    /// <summary>
    /// Visits the tree in pre-order. chunkMethod can return false to skip a chunk together with its
    /// entries and its whole subtree. Otherwise its out token goes to the entry callback and to the
    /// children, so callers can thread per-level state down the tree. Without a chunkMethod, the
    /// incoming token is passed on unchanged.
    /// </summary>
    public void EnumerateAndExecute(
      object incomingToken = null,
      ChunkMethod chunkMethod = null,
      EntryMethod entryMethod = null)
    {
      object outgoingToken = incomingToken;
      if (chunkMethod != null && !chunkMethod(this, incomingToken, out outgoingToken))
        return;
      if (entryMethod != null)
      {
        if (_values != null)
        {
          foreach (var item in _values)
            entryMethod(item, outgoingToken);
        }
      }
      if (_chunks != null)
      {
        foreach (var item in _chunks)
          item.EnumerateAndExecute(outgoingToken, chunkMethod, entryMethod);
      }
    }

    void ISerializable.Write(BinaryWriter writer)
    {
      // Layout per chunk is the version byte, location name (length-prefixed string), location
      // index, value count, chunk count, then each entry, then each child chunk written
      // recursively in the same layout. The counts are written before the items because
      // ReadVersion1 uses them as loop bounds.
      writer.Write(IoVersionNumber);
      writer.Write(Location.Name);
      writer.Write(Location.Index);
      writer.Write(ValueCount);
      writer.Write(ChunkCount);
      if (_values != null)
      {
        foreach (var item in _values)
        {
          // A file path that has no relative part is written with one computed against the archive
          // location, when an archive location is known. A fresh Entry is written for this, and
          // the stored entry is left as it is.
          if (item.Type == StorageType.FilePath)
          {
            if (item.Value.GetFilePath.Relative == null)
            {
              if (Archive?.Location != null)
              {
                var path = item.Value.GetFilePath.WithRelative(new FileSystemPath(Archive.Location));
                var data = new Entry(item.Location, path);
                Entry.Write(writer, data);
                continue;
              }
            }
          }
          Entry.Write(writer, item);
        }
      }
      if (_chunks != null)
      {
        foreach (var item in _chunks)
          ((ISerializable)item).Write(writer);
      }
    }

    void ISerializable.Read(BinaryReader reader)
    {
      // Version 0 is rejected. Any version above IoVersionNumber first adds a warning and then
      // falls to the default branch, which still tries the version 1 layout.
      var version = reader.ReadByte();
      if (version > IoVersionNumber)
        AddWarning($"Data is using a newer format ({version} > {IoVersionNumber}) and may not deserialize correctly.");

      switch (version)
      {
        case 0:
          throw new StorableException("Data is marked as version zero, which is not a legal version number.");
        case 1:
          ReadVersion1(reader);
          break;
        default:
          ReadVersion1(reader);
          break;
      }
    }

    void ReadVersion1(BinaryReader reader)
    {
      // Replaces the initial location with the stored one and rebuilds both collections from the
      // stream. A count of zero leaves the matching collection null, so a chunk that was read back
      // looks the same as one that was never filled.
      var name = reader.ReadString();
      var ndx = reader.ReadInt32();
      Location = (new Location(name, ndx));
      var numValues = reader.ReadInt32();
      var numChunks = reader.ReadInt32();
      if (numValues > 0)
      {
        EnsureValueCollection();
        _values.Clear();
        for (int i = 0; i < numValues; i++)
        {
          Entry.Read(reader, out Entry value);
          // Entries that Entry.Read gives back as null are skipped, so ValueCount may end up lower
          // than the count stored in the stream.
          if (!(value is null))
            _values.Add(value);
        }
      }
      else
        _values = null;

      if (numChunks > 0)
      {
        EnsureChunkCollection();
        _chunks.Clear();
        for (int i = 0; i < numChunks; i++)
        {
          // Each child shares this chunk's archive and reads its own version byte, location and
          // contents. Children added here directly to the collection do not get the HashWiped
          // subscription that AddChunk sets up.
          var chunk = new Chunk(Archive, _blankLocation);
          ((ISerializable)chunk).Read(reader);
          _chunks.Add(chunk);
        }
      }
      else
        _chunks = null;
    }

    public byte[] ToByteArray()
    {
      using (var ms = new MemoryStream())
      {
        // The inner using disposes the writer, which flushes it and closes the MemoryStream.
        // MemoryStream.ToArray still works on a closed stream, so the bytes are returned intact.
        using (var writer = new BinaryWriter(ms, System.Text.Encoding.UTF8, false))
          ((ISerializable)this).Write(writer);
        return ms.ToArray();
      }
    }
    public static Chunk FromByteArray(byte[] data, Archive archive = null)
    {
      // An empty array is rejected as well, with the same exception type as null.
      if (data is null || data.Length == 0)
        throw new ArgumentNullException(nameof(data));
      using (var ms = new MemoryStream(data))
        return FromByteArray(ms, archive);
    }
    public static Chunk FromByteArray(Stream stream, Archive archive = null)
    {
      if (stream is null)
        throw new ArgumentNullException(nameof(stream));
      var rc = new Chunk(archive, _blankLocation);
      // Because leaveOpen is false, the caller's stream is closed when reading ends.
      using (var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, false))
        ((ISerializable)rc).Read(reader);
      return rc;
    }
    #endregion


    #region Write functions
    /// <summary>
    /// Child locations must be unique, so a second writer for the same location throws. The new
    /// child shares the archive and is attached through AddChunk, which hooks up hash propagation.
    /// </summary>
    IWriter IWriter.CreateWriter(Location location)
    {
      ThrowIfNull(location);
      if (HasChunk(location))
        throw new ArgumentException("This writer already contains a chunk with the location: " + location);
      var chunk = new Chunk(Archive, location);
      AddChunk(chunk);
      return chunk;
    }

    public void Boolean(Location location, bool value)
    {
      AddValue(new Entry(location, value));
    }
    public void Integer8(Location location, byte value)
    {
      AddValue(new Entry(location, value));
    }
    public void Integer32(Location location, int value)
    {
      AddValue(new Entry(location, value));
    }
    public void Integer64(Location location, long value)
    {
      AddValue(new Entry(location, value));
    }
    public void IntegerXx(Location location, BigInteger value)
    {
      AddValue(new Entry(location, value));
    }
    public void Number32(Location location, float value)
    {
      AddValue(new Entry(location, value));
    }
    public void Number64(Location location, double value)
    {
      AddValue(new Entry(location, value));
    }
    public void Decimal128(Location location, decimal value)
    {
      AddValue(new Entry(location, value));
    }
    public void Complex128(Location location, Complex value)
    {
      AddValue(new Entry(location, value));
    }
    public void DateTime(Location location, DateTime value)
    {
      AddValue(new Entry(location, value));
    }
    public void TimeSpan(Location location, System.TimeSpan value)
    {
      AddValue(new Entry(location, value));
    }
    public void Guid128(Location location, Guid value)
    {
      AddValue(new Entry(location, value));
    }
    public void String(Location location, string value)
    {
      // A null string is stored as empty, so reading it back gives "" rather than null.
      if (value == null) value = string.Empty;
      AddValue(new Entry(location, value));
    }
    public void FilePath(Location location, FileSystemPath absolutePath)
    {
      FilePath(location, new PathPair(absolutePath, null));
    }
    public void FilePath(Location location, PathPair value)
    {
      AddValue(new Entry(location, value));
    }
    public void Version(Location location, System.Version value)
    {
      if (value is null)
        throw new ArgumentNullException(nameof(value));
      AddValue(new Entry(location, value));
    }
    public void Type(Location location, Type value)
    {
      if (value is null)
        throw new ArgumentNullException(nameof(value));
      AddValue(new Entry(location, value.AssemblyQualifiedName));
    }
    public void Storable(Location location, IStorable value)
    {
      // A null object writes nothing at all. A null location writes the object's data straight
      // into this chunk, as the content constructor does, instead of into a new child.
      if (value is null) return;
      IWriter writer = this;
      if (location != null)
        writer = writer.CreateWriter(location);
      // The identifier is written before Store runs, so it sits in the same chunk as the object's
      // data. Readers use it to pick the concrete type to construct.
      if (IO.TryGetIoId(value.GetType(), out Guid id, false))
        writer.Guid128(IdentifierLocation, id);
      value.Store(writer);
    }

    public void BooleanArray(Location location, bool[] value)
    {
      AddValue(new Entry(location, value ?? new bool[0]));
    }
    public void Integer8Array(Location location, byte[] value)
    {
      AddValue(new Entry(location, value ?? new byte[0]));
    }
    public void Integer32Array(Location location, int[] value)
    {
      AddValue(new Entry(location, value ?? new int[0]));
    }
    public void Integer64Array(Location location, params long[] value)
    {
      AddValue(new Entry(location, value ?? new long[0]));
    }
    public void Number32Array(Location location, float[] value)
    {
      AddValue(new Entry(location, value ?? new float[0]));
    }
    public void Number64Array(Location location, double[] value)
    {
      AddValue(new Entry(location, value ?? new double[0]));
    }
    public void StringArray(Location location, string[] value)
    {
      AddValue(new Entry(location, value ?? new string[0]));
    }
    public void GuidArray(Location location, Guid[] value)
    {
      AddValue(new Entry(location, value ?? new Guid[0]));
    }
    /// <summary>
    /// Elements go into one child chunk, each under Location("i", index), followed by "n" holding
    /// the element count. Null elements are skipped but still use up an index. For example, [x,
    /// null, y] writes i0 and i2 with n = 3, and StorableArray&lt;T&gt; reads this back as three
    /// slots with the middle one left default.
    /// </summary>
    public void StorableArray<T>(Location location, IEnumerable<T> storableValues) where T : IStorable
    {
      var writer = ((IWriter)this).CreateWriter(location);
      int i = 0;
      foreach (var sv in storableValues)
      {
        if (sv is IStorable asv)
          writer.Storable(new Location("i", i), asv);
        ++i;
      }
      writer.Integer32("n", i);
    }

    /// <summary>
    /// Lists the eight element types that GenericArray handles, one per typed array writer.
    /// IReader.SupportsArray reuses this list, so reading and writing stay in step.
    /// </summary>
    bool IWriter.SupportsArray<T>()
    {
      if (typeof(T) == typeof(int)) return true;
      if (typeof(T) == typeof(bool)) return true;
      if (typeof(T) == typeof(byte)) return true;
      if (typeof(T) == typeof(long)) return true;
      if (typeof(T) == typeof(Guid)) return true;
      if (typeof(T) == typeof(float)) return true;
      if (typeof(T) == typeof(double)) return true;
      if (typeof(T) == typeof(string)) return true;
      return false;
    }

    /// <summary>
    /// Dispatches on the runtime array type to the typed writer. Any other element type throws,
    /// matching the false answer from SupportsArray.
    /// </summary>
    void IWriter.GenericArray<T>(Location location, T[] array)
    {
      if (array is bool[] bArray)
        (this as IWriter).BooleanArray(location, bArray);
      else if (array is byte[] b8Array)
        (this as IWriter).Integer8Array(location, b8Array);
      else if (array is int[] i32Array)
        (this as IWriter).Integer32Array(location, i32Array);
      else if (array is long[] i64Array)
        (this as IWriter).Integer64Array(location, i64Array);
      else if (array is Guid[] idArray)
        (this as IWriter).GuidArray(location, idArray);
      else if (array is float[] f32Array)
        (this as IWriter).Number32Array(location, f32Array);
      else if (array is double[] f64Array)
        (this as IWriter).Number64Array(location, f64Array);
      else if (array is string[] strArray)
        (this as IWriter).StringArray(location, strArray);
      else throw new InvalidOperationException("GenericArray cannot be called for type " + typeof(T).FullName + ".");
    }

    #endregion

    #region Read functions
    IReader IReader.FindReader(Location location)
    {
      if (location is null)
        throw new ArgumentNullException(nameof(location));
      return _chunks?[location];
    }

    /// <summary>
    /// Returns the stored raw data only if it already is of type T, with no conversion. An int
    /// stored at the location, read with T as long, gives valueIfMissing.
    /// </summary>
    T IReader.TryRead<T>(Location location, T valueIfMissing)
    {
      var val = FindValue(location);
      if (val != null && val.RawData is T tVal)
        return tVal;
      return valueIfMissing;
    }

    /// <summary>
    /// These readers index _values directly with no null check, so they need a chunk that holds
    /// values and a matching entry. They return the entry read through the matching typed getter of
    /// Value.
    /// </summary>
    public bool Boolean(Location location) => _values[location].Value.GetBoolean;
    public byte Integer8(Location location) => _values[location].Value.GetByte;
    public int Integer32(Location location) => _values[location].Value.GetInteger32;
    public long Integer64(Location location) => _values[location].Value.GetInteger64;
    public BigInteger IntegerXx(Location location) => _values[location].Value.GetBigInteger;
    public float Number32(Location location) => _values[location].Value.GetFloat32;
    public double Number64(Location location) => _values[location].Value.GetFloat64;
    public decimal Decimal128(Location location) => _values[location].Value.GetDecimal;
    public Complex Complex128(Location location) => _values[location].Value.GetComplex;
    public DateTime DateTime(Location location) => _values[location].Value.GetDateTime;
    public System.TimeSpan TimeSpan(Location location) => _values[location].Value.GetTimeSpan;
    public Guid Guid128(Location location) => _values[location].Value.GetGuid;
    public string String(Location location) => _values[location].Value.GetString;
    public PathPair FilePath(Location location) => _values[location].Value.GetFilePath;
    public System.Version Version(Location location) => _values[location].Value.GetVersion;

    public Type Type(Location location) => Type(location, null, out var _);

    /// <summary>
    /// Resolves a type name stored by the Type writer, trying three steps in turn. For "Ns.Foo,
    /// Asm, Version=2.0" it tries the full name, then "Ns.Foo", then compares the short name "Foo",
    /// ignoring case, with the names in fallbackList. A fallback match is given back through the
    /// out parameter while the method still returns null, so callers must check fallback whenever
    /// the result is null.
    /// </summary>
    public Type Type(Location location, IEnumerable<Type> fallbackList,
      out Type fallback)
    {
      fallback = null;
      string typeName = TypeName(location);
      var t = System.Type.GetType(typeName, false);
      if (t is object) return t;
      // This whole fallback thing is just in case a stored type string
      // has an assembly version that mismatches what was originally stored

      // So this first looks if there's a comma in the type name, i.e. if it
      // contains an assembly version.
      int ndx = typeName.IndexOf(',');
      if (ndx > 0)
      {
        // Now get the part before the comma...
        var typeWithoutVersion = typeName.Substring(0, ndx);
        // ...and see if it resolves without the assembly version given.
        t = System.Type.GetType(typeWithoutVersion, false);
        if (t is object) return t;

        if (fallbackList is object)
        {
          // Some type names as output by .NET are weird, so we do this to extract 
          // the final part of the type name (i.e. the actual name, which follows 
          // the last dot).
          var typeShortName = typeWithoutVersion;
          var dot = typeWithoutVersion.LastIndexOf('.');
          if (dot > 0)
            typeShortName = typeWithoutVersion.Substring(dot + 1);
          foreach (var item in fallbackList)
          {
            if (string.Equals(item.Name, typeShortName, StringComparison.OrdinalIgnoreCase))
            {
              fallback = item;
              return null;
            }
          }
        }
      }

      return null;
    }

    public string TypeName(Location location) => _values[location].Value.GetString;

    /// <summary>
    /// Unlike Storable&lt;T&gt;, this needs the stored identifier to pick the type, and it throws
    /// IOException on every failure: unknown location, missing or wrongly typed identifier, unknown
    /// type, or a type that fails validation. A null location reads from this chunk itself.
    /// </summary>
    public IStorable Storable(Location location)
    {
      IReader reader = this;
      if (location is object)
        reader = reader.FindReader(location);
      if (reader is null)
        throw new IOException($"Specified location is unknown: {location}");
      var id = reader.FindValue(IdentifierLocation);
      if (id is null)
        throw new IOException($"Data without an [IoId] attribute cannot be read from: {location}");
      if (id.Type != StorageType.Guid128) // implies id is not null
        throw new IOException($"The IoId data for '{location}' is not of the correct type: {id.Type}");
      var t = IO.ResolveType(id.GetGuid);
      if (t is null)
        throw new IOException($"There is no known type associated with IoId: {id.GetGuid}");
      if (!IO.ValidateIStorable(t, out var ctor, out var error))
        throw new IOException($"The data type '{t}' is not a valid IStorable type: {error}");
      return (IStorable)ctor.Invoke(new[] { reader }); // Call protected constructor
    }

    /// <summary>
    /// A missing child chunk gives default instead of an exception. The concrete type comes from
    /// the stored identifier only when T could be ambiguous. Construct looks up the IReader
    /// constructor first and then rejects abstract types, so both problems end in an IOException.
    /// </summary>
    public T Storable<T>(Location location) where T : IStorable
    {
      T Construct(IReader r, Type t)
      {
        if (!IO.GetIStorableConstructor(t, out var ctor))
          throw new IOException($"Type '{t}' cannot be restored because it lacks a constructor which takes a single IReader argument.");
        if (t.IsAbstract)
          throw new IOException($"Type '{t}' is abstract and cannot be constructed.");
        return (T)ctor.Invoke(new[] { r });
      }

      IReader reader = this;
      if (location is object)
        reader = reader.FindReader(location);
      if (reader is null)
        return default;
      var t = typeof(T);
      if (t.IsSealed || t.IsValueType) // No need to check id if it the type is sealed, you can't have ambiguity
        return Construct(reader, t);

      var id = reader.FindValue(IdentifierLocation);
      // Without a usable identifier the data is built as T itself.
      if (id is null || id.Type != StorageType.Guid128)
        return Construct(reader, t);
      var tid = id.GetGuid;

      // But if the type is not sealed, we may be about to instantiate the base type.
      // Here we check if the type is decorated with an unusual id, in which case
      // we resolve that type by using the guid instead of using 't':
      if (IO.TryGetIoId(t, out var tid2, false) && tid2 == tid)
        return Construct(reader, t);

      // The stored identifier belongs to a type other than T, such as a derived type, so that type
      // is resolved and constructed instead.
      t = IO.ResolveType(tid);
      if (t is null)
        throw new IOException($"There is no known type associated with identifier: {id.GetGuid}");
      return Construct(reader, t);
    }

    /// <summary>
    /// Mirrors the StorableArray writer: it reads "n" and fills index i from child "i"/i when that
    /// child exists. Missing children, such as skipped nulls, stay default. A missing array chunk
    /// returns null rather than an empty array.
    /// </summary>
    public T[] StorableArray<T>(Location location) where T : IStorable
    {
      var reader = (this as IReader).FindReader(location);
      if (reader is null) return null;
      var n = reader.Integer32("n");
      var rc = new T[n];
      for (int i = 0; i < n; i++)
      {
        var loc = new Location("i", i);
        T sv = default;
        if (reader.FindReader(loc) is object)
          sv = reader.Storable<T>(loc);
        rc[i] = sv;
      }
      return rc;
    }

    /// <summary>
    /// A null entry result falls back to an empty array, so these readers do not return null in
    /// that case.
    /// </summary>
    public bool[]   BooleanArray(Location location) => _values[location]?.Value.GetBooleanArray    ?? new bool[0];
    public byte[]     Integer8Array(Location location) => _values[location]?.Value.GetByteArray       ?? new byte[0];
    public int[]     Integer32Array(Location location) => _values[location]?.Value.GetInteger32Array ?? new int[0];
    public long[]    Integer64Array(Location location) => _values[location]?.Value.GetInteger64Array ?? new long[0];
    public float[]    Number32Array(Location location) => _values[location]?.Value.GetFloat32Array   ?? new float[0];
    public double[]   Number64Array(Location location) => _values[location]?.Value.GetFloat64Array   ?? new double[0];
    public string[]    StringArray(Location location) => _values[location]?.Value.GetStringArray    ?? new string[0];
    public Guid[]        GuidArray(Location location) => _values[location]?.Value.GetGuidArray      ?? new Guid[0];

    bool IReader.SupportsArray<T>()
    {
      return (this as IWriter).SupportsArray<T>();
    }

    T[] IReader.GenericArray<T>(Location location)
    {
      // The typed array is cast through object, because the compiler cannot convert a concrete
      // array type such as bool[] to T[] directly. The types checked match the list in
      // SupportsArray.
      if (typeof(T) == typeof(bool)) return (T[])(object)(this as IReader).BooleanArray(location);
      if (typeof(T) == typeof(byte)) return (T[])(object)(this as IReader).Integer8Array(location);
      if (typeof(T) == typeof(int)) return (T[])(object)(this as IReader).Integer32Array(location);
      if (typeof(T) == typeof(long)) return (T[])(object)(this as IReader).Integer64Array(location);
      if (typeof(T) == typeof(Guid)) return (T[])(object)(this as IReader).GuidArray(location);
      if (typeof(T) == typeof(float)) return (T[])(object)(this as IReader).Number32Array(location);
      if (typeof(T) == typeof(double)) return (T[])(object)(this as IReader).Number64Array(location);
      if (typeof(T) == typeof(string)) return (T[])(object)(this as IReader).StringArray(location);
      else throw new InvalidOperationException("GenericArray cannot be called for type " + typeof(T).FullName + ".");
    }
    #endregion
  }
}
