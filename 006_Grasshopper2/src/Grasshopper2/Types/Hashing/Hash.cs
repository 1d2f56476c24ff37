/*
 * Wraps a 256-bit SHA-256 digest as four longs and gives it value semantics. Static factories turn
 * bytes, strings, files, streams, numeric collections or mapped items into one byte array or
 * stream and hash it through CreateFromBytes or CreateFromStream. The private long-array
 * constructor enforces the four-long length. Bitwise operators combine two digests long by long.
 * Equality and ordering compare the longs in order. Store and the reader constructor round-trip
 * the array under a fixed key. _hash is readonly and is assigned only in constructors.
 */
using System;

using System.IO;

using System.Collections.Generic;

using System.Collections;

using System.Security.Cryptography;



using Grasshopper2.Extensions;

using Grasshopper2.Types.Conversion;



using GrasshopperIO;



namespace Grasshopper2.Types.Hashing;

  

/// <summary>

/// Immutable hash value.

/// </summary>

public class Hash : IComparable<Hash>, IEquatable<Hash>, IStorable

{

  #region Constants

  /// <summary>
  /// 256 bits give a ByteDepth of 32 and a LongDepth of 4, which is the array length every
  /// constructor checks.
  /// </summary>
  public const int BitDepth = 256;

  public const int ByteDepth = BitDepth / 8;

  private const int LongDepth = ByteDepth / 8;

  private const string IoHashKey = "A584BC1B0DF3";

  #endregion



  #region Construction
  #endregion



  #region I/O
  public void Store(IWriter writer)
  {
    // Writes the four longs under IoHashKey, so the reader constructor must read with the same
    // key.
    writer.Integer64Array(IoHashKey, _hash);
  }

  public Hash(IReader reader)
  {
    long[] hash = reader.Integer64Array(IoHashKey);
    // A stored array of any length other than four is rejected rather than padded or cut.
    if (hash.Length != LongDepth)
      throw new IOException("eh... hash is wrong. Can we salvage it somehow? Is that safe?");

    _hash = hash.Duplicate();
  }
  #endregion



  #region Operators
  public static bool operator ==(Hash a, Hash b)
  {
    // Casting to object compares references and keeps this operator from calling itself
    // recursively. The same reference, including both null, counts as equal, and exactly one null
    // counts as unequal.
    if (a as object == b as object) return true;
    if (a as object == null) return false;
    if (b as object == null) return false;
    // The loop length comes from a alone, which works because every constructor gives both arrays
    // four longs.
    for (int i = 0; i < a._hash.Length; i++)
    {
      if (a._hash[i] != b._hash[i]) return false;
    }
    return true;
  }

  public static bool operator !=(Hash a, Hash b)
  {
    // Mirrors ==, returning true at the first long that differs.
    if (a as object == b as object) return false;
    if (a as object == null) return true;
    if (b as object == null) return true;
    for (int i = 0; i < a._hash.Length; i++)
    {
      if (a._hash[i] != b._hash[i]) return true;
    }

    return false;
  }

  public static Hash operator &(Hash a, Hash b)
  {
    // These null checks go through the overloaded ==, whose object casts keep it from recursing.
    if (a == null) throw new ArgumentNullException(nameof(a));
    if (b == null) throw new ArgumentNullException(nameof(b));

    // Combining an instance with itself returns that instance, since x & x is x; | does the same
    // below.
    if (a as object == b as object) return a;

    long[] otherhash = new long[LongDepth];
    for (int i = 0; i < LongDepth; i++)
      otherhash[i] = a._hash[i] & b._hash[i];

    return new Hash(otherhash);
  }

  public static Hash operator |(Hash a, Hash b)
  {
    if (a == null) throw new ArgumentNullException(nameof(a));
    if (b == null) throw new ArgumentNullException(nameof(b));

    if (a as object == b as object) return a;

    long[] otherhash = new long[LongDepth];
    for (int i = 0; i < LongDepth; i++)
      otherhash[i] = a._hash[i] | b._hash[i];

    return new Hash(otherhash);
  }

  public static Hash operator ^(Hash a, Hash b)
  {
    if (a == null) throw new ArgumentNullException(nameof(a));
    if (b == null) throw new ArgumentNullException(nameof(b));

    // x ^ x clears every bit, so a new instance with four zero longs is returned; it is not Empty,
    // and its IsEmpty is false.
    if (a as object == b as object)
      return new Hash(new long[LongDepth]);

    long[] otherhash = new long[LongDepth];
    for (int i = 0; i < LongDepth; i++)
      otherhash[i] = a._hash[i] ^ b._hash[i];

    return new Hash(otherhash);
  }

  public static Hash operator ~(Hash a)
  {
    if (a == null) throw new ArgumentNullException(nameof(a));

    long[] otherhash = a._hash.Duplicate();
    for (int i = 0; i < otherhash.Length; i++)
      otherhash[i] = ~otherhash[i];

    return new Hash(otherhash);
  }
  #endregion



  #region Methods
  #region Creation
  public static Hash CreateFromBytes(byte[] bytes)
  {
    if (bytes == null) throw new ArgumentNullException(nameof(bytes));

    // ComputeHash yields the digest bytes, which ToLongArray must turn into exactly four longs or
    // the private constructor throws.
    SHA256 hash = SHA256.Create();
    byte[] fbyte = hash.ComputeHash(bytes);

    hash.Dispose();

    return new Hash(fbyte.ToLongArray());
  }

  public static Hash CreateFromFile(string path)
  {
    if (path == null) throw new ArgumentNullException(nameof(path));
    // The existence check comes first, so a missing file is reported with its path in the message.
    if (!File.Exists(path)) throw new FileNotFoundException("File does not exist: " + path);

    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
    {
      return CreateFromStream(fs);
    }
  }

  public static Hash CreateFromStream(Stream stream)
  {
    if (stream == null) throw new ArgumentNullException(nameof(stream));

    byte[] result;

    using (SHA256 hash = SHA256.Create())
    {
      hash.Initialize();

      // ComputeHash reads the stream from its current position to its end; the stream is not
      // closed here and stays owned by the caller.
      result = hash.ComputeHash(stream);
    }

    return new Hash(result.ToLongArray());
  }

  public static Hash CreateFromString(string data)
  {
    if (data == null) throw new ArgumentNullException(nameof(data));
    // UTF-8 produces the same bytes for the same text on every platform, so string hashes are
    // stable.
    return CreateFromBytes(System.Text.Encoding.UTF8.GetBytes(data));
  }

  public static Hash CreateFromObjects(params object[] elements)
  {
    return CreateFromBytes(elements.ToHashByteArray());
  }

  public static Hash CreateFromCollection(IEnumerable<byte> data)
  {
    if (data == null) throw new ArgumentNullException(nameof(data));

    return CreateFromBytes(data.ToArrayUnsafe());
  }

  public static Hash CreateFromCollection(IEnumerable<int> data)
  {
    if (data == null) throw new ArgumentNullException(nameof(data));

    // BitConverter uses the machine's byte order, so these numeric hashes match only between
    // platforms of the same endianness. The capacity is only a size guess of four bytes per
    // estimated element.
    var bytes = new List<byte>(data.CountOrDefault(1024) * 4);
    foreach (int element in data)
      bytes.AddRange(BitConverter.GetBytes(element));
    return CreateFromBytes(bytes.ToArray());
  }

  public static Hash CreateFromCollection(IEnumerable<long> data)
  {
    if (data == null) throw new ArgumentNullException(nameof(data));

    var bytes = new List<byte>(data.CountOrDefault(1024) * 8);
    foreach (long element in data)
      bytes.AddRange(BitConverter.GetBytes(element));

    return CreateFromBytes(bytes.ToArray());
  }

  public static Hash CreateFromCollection(IEnumerable<float> data)
  {
    if (data == null) throw new ArgumentNullException(nameof(data));

    var bytes = new List<byte>(data.CountOrDefault(1024) * 4);
    foreach (float element in data)
      bytes.AddRange(BitConverter.GetBytes(element));

    return CreateFromBytes(bytes.ToArray());
  }

  public static Hash CreateFromCollection(IEnumerable<double> data)
  {
    if (data == null) throw new ArgumentNullException(nameof(data));

    var bytes = new List<byte>(data.CountOrDefault(1024) * 8);
    foreach (double element in data)
      bytes.AddRange(BitConverter.GetBytes(element));

    return CreateFromBytes(bytes.ToArray());
  }

  public static Hash CreateFromDelegate<T>(IEnumerable<T> data, Func<T, byte[]> mapping)
  {
    if (data == null) throw new ArgumentNullException(nameof(data));
    if (mapping == null) throw new ArgumentNullException(nameof(mapping));

    // Eight bytes per element is only a capacity guess. Each mapped array is appended whole and
    // back to back with no length marker, so only the concatenated bytes affect the result.
    var bytes = new List<byte>(data.CountOrDefault(1024) * 8);
    foreach (T element in data)
      bytes.AddRange(mapping(element));

    return CreateFromBytes(bytes.ToArray());
  }

  public static byte[] ToByteArray(params int[] values)
  {
    return values.ToByteArray();
  }

  public static byte[] ToByteArray(params long[] values)
  {
    return values.ToByteArray();
  }

  public static byte[] ToByteArray(params float[] values)
  {
    return values.ToByteArray();
  }

  public static byte[] ToByteArray(params double[] values)
  {
    return values.ToByteArray();
  }
  #endregion



  #region Conversions
  /// <summary>
  /// The default text form is HexString.
  /// </summary>
  public override string ToString() => ToString(HashFormat.HexString);

  public string ToString(HashFormat format) => BitsAndBytes.ByteArrayToString(ToByteArray(), format);

  public byte[] ToByteArray() => _hash.ToByteArray();

  public BitArray ToBitArray() => new BitArray(ToByteArray());

  public Guid ToGuid()
  {
    byte[] data = ToByteArray();

    // Array.Resize truncates a longer array to its first 16 bytes and zero-pads a shorter one, so
    // only the first half of a 32-byte digest reaches the Guid.
    if (data.Length != 16)
      Array.Resize(ref data, 16);

    return new Guid(data);
  }
  #endregion



  #region Inheritance
  /// <summary>
  /// True only for Empty, which uses the parameterless constructor; the other constructors leave
  /// this false.
  /// </summary>
  public bool IsEmpty { get; }



  public override bool Equals(object obj)
  {
    Hash other = obj as Hash;
    if (other == null) return false;
    return this == other;
  }

  public override int GetHashCode()
  {
    // Shifting right by ByteDepth, which is 32, keeps the upper 32 bits of the first long. Equal
    // hashes therefore always get equal codes.
    return (int)(_hash[0] >> ByteDepth); // Not even unique...
  }



  int IComparable<Hash>.CompareTo(Hash other)
  {
    // Null sorts before any hash. Otherwise the longs are compared in order as signed values and
    // the first difference decides; for example, a first long of -1 orders before one of 0.
    if (other == null) return 1;
    if (this as object == other as object) return 0;

    for (int i = 0; i < LongDepth; i++)
    {
      int compare = _hash[i].CompareTo(other._hash[i]);
      if (compare != 0) return compare;
    }

    return 0;
  }

  /// <summary>
  /// This explicit implementation is reached only through IEquatable&lt;Hash&gt;, and it gives the
  /// same answer as ==.
  /// </summary>
  bool IEquatable<Hash>.Equals(Hash other)
  {
    if (other == null) return false;
    if (this as object == other as object) return true;

    for (int i = 0; i < LongDepth; i++)
    {
      if (_hash[i] != other._hash[i]) return false;
    }

    return true;
  }
  #endregion
  #endregion



  #region Empty and Zero
  /// <summary>
  /// A shared sentinel built by the private parameterless constructor; IsEmpty tells it apart from
  /// computed hashes.
  /// </summary>
  public static readonly Hash Empty = new Hash();

  private Hash()
  {
    IsEmpty = true;
    // Keeps _hash at four longs, so operators and comparisons can work on Empty without null
    // checks.
    _hash = new long[LongDepth]; // Should not really be needed.
  }

  private Hash(long[] hash)
  {
    if (hash == null) throw new ArgumentNullException(nameof(hash));
    if (hash.Length != LongDepth) throw new ArgumentException($"A hash needs to be {LongDepth} longs.");

    // The array reference is stored as given, so the caller's array must not be changed
    // afterwards.
    _hash = hash;
    IsEmpty = false;
  }
  #endregion



  #region Data
  private readonly long[] _hash;
  #endregion
}
