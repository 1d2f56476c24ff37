using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Numerics;
using System.Linq;
using System.Diagnostics;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Contains scalar or one-dimensional array data.
  /// </summary>
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1036: Override methods on comparable types", Justification = "<Pending>")]
  public sealed class Value: IEquatable<Value>
  {
    #region scalar operators

    /// <summary>
    /// Convert a System.Boolean to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Boolean value)
    {
      // Scalar operators pass false for isArray, and the matching array operators below pass true
      // with the same DataType. The type code alone never tells a scalar from an array.
      return new Value(DataType.Boolean, value, false);
    }

    /// <summary>
    /// Convert a System.Byte to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Byte value)
    {
      return new Value(DataType.Byte, value, false);
    }

    /// <summary>
    /// Convert a System.Int32 to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Int32 value)
    {
      return new Value(DataType.Integer32, value, false);
    }

    /// <summary>
    /// Convert a System.Int64 to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Int64 value)
    {
      return new Value(DataType.Integer64, value, false);
    }

    /// <summary>
    /// Convert a System.UInt32 to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(UInt32 value)
    {
      return new Value(DataType.UInteger32, value, false);
    }

    /// <summary>
    /// Convert a System.UInt64 to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(UInt64 value)
    {
      return new Value(DataType.UInteger64, value, false);
    }

    /// <summary>
    /// Convert a System.Guid to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Guid value)
    {
      return new Value(DataType.Guid128, value, false);
    }

    /// <summary>
    /// Convert a System.Numerics.BigInteger to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(BigInteger value)
    {
      return new Value(DataType.BigInteger, value, false);
    }

    /// <summary>
    /// Convert a System.DateTime to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(DateTime value)
    {
      return new Value(DataType.DateTime64, value, false);
    }

    /// <summary>
    /// Convert a System.TimeSpan to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(TimeSpan value)
    {
      // A TimeSpan is kept as a DateTime with the same tick count, so it reads back as
      // DataType.DateTime64 and GetTimeSpan turns it back. DateTime rejects negative ticks, so a
      // negative span throws ArgumentOutOfRangeException here.
      return new Value(DataType.DateTime64, new DateTime(value.Ticks), false);
    }

    /// <summary>
    /// Convert a System.Single to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Single value)
    {
      return new Value(DataType.Float32, value, false);
    }

    /// <summary>
    /// Convert a System.Double to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Double value)
    {
      return new Value(DataType.Float64, value, false);
    }

    /// <summary>
    /// Convert a System.Decimal to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Decimal value)
    {
      return new Value(DataType.Decimal96, value, false);
    }

    /// <summary>
    /// Convert a System.Numerics.Complex number to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Complex value)
    {
      return new Value(DataType.Complex128, value, false);
    }

    /// <summary>
    /// Convert a System.String to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(String value)
    {
      return new Value(DataType.String, value, false);
    }

    /// <summary>
    /// Converts a <see cref="DataBase.AbsRelPaths"/> parameter to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input parameter.</param>
    /// <returns>DataBase.Value representation of the input parameter.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(AbsRelPaths value)
    {
      return new Value(DataType.FilePath, value, false);
    }

    /// <summary>
    /// Convert a System.Version to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Version value)
    {
      return new Value(DataType.Version, value, false);
    }

    #endregion

    /// <summary>
    /// Attempts to serialize any object and stores the resulting serialized data inside a DataBase.Value container.
    /// </summary>
    /// <remarks>
    /// <para>Data can only be stored inside DataBase.Value containers if the source object is serializable.</para>
    /// </remarks>
    /// <param name="value">Object to serialize and store.</param>
    /// <returns>Value representing the serialized object.</returns>
    public static Value FromObject(object value)
    {
      // The object is stored as BinaryFormatter bytes under DataType.Serializable. Only
      // DeserializeObject turns it back into an object.
      if (null == value) throw new ArgumentNullException("value");
      byte[] raw_data = SerializableToByteArray(value);
      if (null == raw_data) throw new ArgumentException("This type cannot be serialised.");
      return new Value(DataType.Serializable, raw_data, false);
    }

    private static byte[] SerializableToByteArray(object obj)
    {
      var formatter = new BinaryFormatter();
#pragma warning disable SYSLIB0011
      using (var memStream = new MemoryStream())
      {
        formatter.Serialize(memStream, obj);
        // ToArray copies only the written length, not the buffer's full capacity.
        return memStream.ToArray();
      }
#pragma warning restore SYSLIB0011
    }

    #region vector operators

    /// <summary>
    /// Convert a System.Byte[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Byte[] value)
    {
      // Byte arrays share DataType.Byte with single bytes. Only the true isArray flag selects the
      // array write path.
      return new Value(DataType.Byte, value, true);
    }

    /// <summary>
    /// Convert a System.Boolean[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Boolean[] value)
    {
      return new Value(DataType.Boolean, value, true);
    }

    /// <summary>
    /// Convert a System.Int32[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Int32[] value)
    {
      return new Value(DataType.Integer32, value, true);
    }

    /// <summary>
    /// Convert a System.Int64[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Int64[] value)
    {
      return new Value(DataType.Integer64, value, true);
    }

    /// <summary>
    /// Convert a System.UInt32[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(UInt32[] value)
    {
      return new Value(DataType.UInteger32, value, true);
    }

    /// <summary>
    /// Convert a System.UInt64[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(UInt64[] value)
    {
      return new Value(DataType.UInteger64, value, true);
    }

    /// <summary>
    /// Convert a System.Guid[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Guid[] value)
    {
      return new Value(DataType.Guid128, value, true);
    }

    /// <summary>
    /// Convert a System.Numerics.BigInteger[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(BigInteger[] value)
    {
      return new Value(DataType.BigInteger, value, true);
    }

    /// <summary>
    /// Convert a System.DateTime[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(DateTime[] value)
    {
      return new Value(DataType.DateTime64, value, true);
    }

    /// <summary>
    /// Convert a System.TimeSpan[] to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(TimeSpan[] value)
    {
      // Each element is converted the same way as the scalar TimeSpan operator, so any negative
      // span throws before the Value is built.
      DateTime[] converted = new DateTime[value.Length];
      for (int i = 0; i < value.Length; i++)
        converted[i] = new DateTime(value[i].Ticks);

      return new Value(DataType.DateTime64, converted, true);
    }

    /// <summary>
    /// Convert a System.Single[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Single[] value)
    {
      return new Value(DataType.Float32, value, true);
    }

    /// <summary>
    /// Convert a System.Double[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Double[] value)
    {
      return new Value(DataType.Float64, value, true);
    }

    /// <summary>
    /// Convert a System.Decimal[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Decimal[] value)
    {
      return new Value(DataType.Decimal96, value, true);
    }

    /// <summary>
    /// Convert a System.Numerics.Complex[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Complex[] value)
    {
      return new Value(DataType.Complex128, value, true);
    }

    /// <summary>
    /// Convert a System.String[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(String[] value)
    {
      return new Value(DataType.String, value, true);
    }

    /// <summary>
    /// Converts a <see cref="DataBase.AbsRelPaths"/> array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input array.</param>
    /// <returns>DataBase.Value representation of the input parameter.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(AbsRelPaths[] value)
    {
      return new Value(DataType.FilePath, value, true);
    }

    /// <summary>
    /// Convert a System.Version[] array to a DataBase.Value item.
    /// </summary>
    /// <param name="value">Input System type.</param>
    /// <returns>DataBase.Value representation of the System type.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225: Operator overloads have named alternates", Justification = "<Pending>")]
    public static implicit operator Value(Version[] value)
    {
      return new Value(DataType.Version, value, true);
    }

    #endregion

    /// <summary>
    /// All operators and constructors go through here, so Validate always runs: RawData is never
    /// null, and when isArray is true it is a System.Array. The element type is not checked against
    /// type, so a mismatch only shows up as an InvalidCastException in the typed accessors.
    /// </summary>
    internal Value(DataType type, object data, bool isArray)
    {
      Type = type;
      RawData = data;
      IsArray = isArray;

      Validate();
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts a Boolean array.
    /// </summary>
    /// <param name="values">Boolean array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<bool> values)
      : this(DataType.Boolean, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Byte array.
    /// </summary>
    /// <param name="values">Byte array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<byte> values)
      : this(DataType.Byte, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Int32 array.
    /// </summary>
    /// <param name="values">Int32 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<Int32> values)
      : this(DataType.Integer32, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Int64 array.
    /// </summary>
    /// <param name="values">Int64 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<Int64> values)
      : this(DataType.Integer64, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an UInt32 array.
    /// </summary>
    /// <param name="values">UInt32 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<UInt32> values)
      : this(DataType.UInteger32, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an UInt64 array.
    /// </summary>
    /// <param name="values">UInt64 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<UInt64> values)
      : this(DataType.UInteger64, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Float32 array.
    /// </summary>
    /// <param name="values">Float32 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<Single> values)
      : this(DataType.Float32, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Float64 array.
    /// </summary>
    /// <param name="values">Float64 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<Double> values)
      : this(DataType.Float64, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Decimal96 array.
    /// </summary>
    /// <param name="values">Decimal96 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<Decimal> values)
      : this(DataType.Decimal96, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Complex128 array.
    /// </summary>
    /// <param name="values">Complex128 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<Complex> values)
      : this(DataType.Complex128, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Guid128 array.
    /// </summary>
    /// <param name="values">Guid128 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<Guid> values)
      : this(DataType.Guid128, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an Version array.
    /// </summary>
    /// <param name="values">Version array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<Version> values)
      : this(DataType.Version, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an DateTime64 array.
    /// </summary>
    /// <param name="values">DateTime64 array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<DateTime> values)
      : this(DataType.DateTime64, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an BigInteger array.
    /// </summary>
    /// <param name="values">BigInteger array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<BigInteger> values)
      : this(DataType.BigInteger, values.ToArray(), true)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Value"/> item that hosts an String array.
    /// </summary>
    /// <param name="values">String array or collection that will be stored inside the new <see cref="Value"/>.</param>
    public Value(IEnumerable<string> values)
      : this(DataType.String, values.ToArray(), true)
    {
    }

    private void Validate()
    {
      if (RawData == null)
        throw new ArgumentException("Data is null");
      if (IsArray && !(RawData is Array))
        throw new ArgumentException("Data is not a kind of array.");
    }

    private int ComputeValueHash(DataType type, object data)
    {
      if (null == data)
        return 0;
      if (type == DataType.Serializable)
        return ComputeHash((byte[])data);
      return data.GetHashCode();
    }
    private int ComputeArrayHash(DataType type, object data)
    {
      int hash = 3;
      Array array = (Array)data;
      for (int i = 0; i < array.Length; i++)
      {
        int hash_element = ComputeValueHash(type, array.GetValue(i));
        hash ^= (hash_element * HashPrimes[i % HashPrimes.Length]);
      }
      return hash;
    }
    /// <summary>
    /// Each byte is XORed into one of four byte lanes of an int, chosen by its index modulo 4,
    /// starting from the length. For example, {1, 2} gives 2 ^ 1 = 3, then 3 ^ (2 &lt;&lt; 8) =
    /// 515. Int32.GetHashCode returns the value itself, so those calls leave it unchanged.
    /// </summary>
    internal static int ComputeHash(byte[] data)
    {
      int hash = data.Length;
      for (int i = 0; i < data.Length; i++)
      {
        if (i % 4 == 0) hash = hash ^ (data[i]).GetHashCode();
        else if (i % 4 == 1) hash = hash ^ (data[i] << 8).GetHashCode();
        else if (i % 4 == 2) hash = hash ^ (data[i] << 16).GetHashCode();
        else hash = hash ^ (data[i] << 24).GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// Writes any <see cref="Value"/> object to a Binary Writer.
    /// </summary>
    /// <param name="writer">Writer to write to.</param>
    /// <param name="entry">Value object to write.</param>
    public static void Write(BinaryWriter writer, Value entry)
    {
      // Wire layout is an Int32 type code, negated for arrays, followed by the payload. Read uses
      // the sign of that code to choose the scalar or array path.
      if (entry.IsArray)
      {
        writer.Write(-((int)entry.Type));
        WriteValues(writer, entry.Type, entry.RawData);
      }
      else
      {
        writer.Write((int)entry.Type);
        WriteValue(writer, entry.Type, entry.RawData);
      }
    }
    private static void WriteValue(BinaryWriter writer, DataType type, object value)
    {
      switch (type)
      {
        case DataType.Boolean:
          writer.Write((bool)value);
          break;

        case DataType.Byte:
          writer.Write((byte)value);
          break;

        case DataType.Integer32:
          writer.Write((Int32)value);
          break;

        case DataType.Integer64:
          writer.Write((Int64)value);
          break;

        case DataType.UInteger32:
          writer.Write((UInt32)value);
          break;

        case DataType.UInteger64:
          writer.Write((UInt64)value);
          break;

        case DataType.Float32:
          writer.Write((Single)value);
          break;

        case DataType.Float64:
          writer.Write((Double)value);
          break;

        case DataType.Decimal96:
          writer.Write((Decimal)value);
          break;

        case DataType.Complex128:
          Complex number = (Complex)value;
          writer.Write(number.Real);
          writer.Write(number.Imaginary);
          break;

        case DataType.DateTime64:
          // Only the Ticks are written, so the DateTimeKind is lost and values read back with Kind
          // Unspecified.
          if (value is DateTime)
          {
            DateTime time = (DateTime)value;
            writer.Write(time.Ticks);
          }
          else if (value is TimeSpan)
          {
            TimeSpan span = (TimeSpan)value;
            writer.Write(span.Ticks);
          }
          break;

        case DataType.Guid128:
          Guid uuid = (Guid)value;
          // Guid.ToByteArray always yields 16 bytes, which matches the fixed ReadBytes(16) in
          // ReadValue and ReadValues.
          writer.Write(uuid.ToByteArray());
          break;

        case DataType.Version:
          // Build and Revision are -1 when a Version was made without them. Those -1 values are
          // written as they are, and ReadValue uses them to pick the shorter constructor.
          Version version = (Version)value;
          writer.Write(version.Major);
          writer.Write(version.Minor);
          writer.Write(version.Build);
          writer.Write(version.Revision);
          break;

        case DataType.String:
          // BinaryWriter writes a 7-bit-encoded length prefix and then UTF-8 bytes. A null string
          // would throw, but Validate already rejects a null RawData.
          writer.Write((String)value);
          break;

        // AbsRelPaths writes itself, and ReadValue rebuilds it through the
        // AbsRelPaths(BinaryReader) constructor. The two must stay in step.
        case DataType.FilePath:
          ((AbsRelPaths)value).Write(writer);
          break;

        case DataType.BigInteger:
          // BigInteger bytes are little-endian two's complement and vary in length, so a length
          // prefix goes first. For example, 255 becomes {0xFF, 0x00}, written as length 2 and then
          // the two bytes.
          var bytes = ((BigInteger)value).ToByteArray();
          writer.Write(bytes.Length);
          writer.Write(bytes);
          break;

        case DataType.Serializable:
          var data = (byte[])value;
          // The length prefix tells ReadValue how many serialised bytes belong to this entry.
          writer.Write(data.Length);
          writer.Write(data);
          break;

        default:
          throw new InvalidOperationException("Unrecognized type: " + type);
      }
    }
    private static void WriteValues(BinaryWriter writer, DataType type, object valueArray)
    {
      Array array = (Array)valueArray;
      // The element count is written before every array payload. The bulk Write(byte[]) in the
      // Byte case adds no length of its own, so ReadValues relies on this count.
      writer.Write(array.Length);

      switch (type)
      {
        case DataType.Boolean:
          foreach (var number in (Boolean[])array)
            writer.Write(number);
          break;

        case DataType.Byte:
          writer.Write((Byte[])array);
          break;

        case DataType.Integer32:
          foreach (var number in (Int32[])array)
            writer.Write(number);
          break;

        case DataType.Integer64:
          foreach (var number in (Int64[])array)
            writer.Write(number);
          break;

        case DataType.UInteger32:
          foreach (var number in (UInt32[])array)
            writer.Write(number);
          break;

        case DataType.UInteger64:
          foreach (var number in (UInt64[])array)
            writer.Write(number);
          break;

        case DataType.Float32:
          foreach (var number in (Single[])array)
            writer.Write(number);
          break;

        case DataType.Float64:
          foreach (var number in (Double[])array)
            writer.Write(number);
          break;

        case DataType.Decimal96:
          foreach (var number in (Decimal[])array)
            writer.Write(number);
          break;

        case DataType.Complex128:
          foreach (var number in (Complex[])array)
          {
            writer.Write(number.Real);
            writer.Write(number.Imaginary);
          }
          break;

        case DataType.DateTime64:
          foreach (var number in (DateTime[])array)
            writer.Write(number.Ticks);
          break;

        case DataType.Guid128:
          foreach (var number in (Guid[])array)
            writer.Write(number.ToByteArray());
          break;

        case DataType.Version:
          foreach (var number in (Version[])array)
          {
            writer.Write(number.Major);
            writer.Write(number.Minor);
            writer.Write(number.Build);
            writer.Write(number.Revision);
          }
          break;

        case DataType.String:
          foreach (var text in (String[])array)
            writer.Write(text != null ? text : string.Empty);
          break;

        case DataType.BigInteger:
          foreach (var number in (BigInteger[])array)
          {
            var bytes = number.ToByteArray();
            writer.Write(bytes.Length);
            writer.Write(bytes);
          }
          break;

        case DataType.Serializable:
          // Serialized objects are scalar only, and FromObject always passes isArray false.
          throw new InvalidOperationException("ISerializable objects cannot be stored inside arrays.");

        default:
          throw new InvalidOperationException("Unrecognized type: " + type);
      }
    }

    /// <summary>
    /// Reads any <see cref="Value"/> object from a Binary Reader.
    /// </summary>
    /// <param name="reader">Reader to read from.</param>
    /// <param name="entry">Value object to read into.</param>
    public static void Read(BinaryReader reader, out Value entry)
    {
      int code = reader.ReadInt32();
      // Math.Abs strips the array marker. A code of Int32.MinValue makes Math.Abs throw
      // OverflowException.
      var type = (DataType)Math.Abs(code);

      Object data;
      if (code < 0)
        data = ReadValues(reader, type);
      else
        data = ReadValue(reader, type);

      if (data == null)
        throw new IOException("No data could be read from entry.");

      // code < 0 restores the IsArray flag that Write encoded in the sign.
      entry = new Value(type, data, (code < 0));
    }
    private static object ReadValue(BinaryReader reader, DataType type)
    {
      switch (type)
      {
        case DataType.Boolean:
          return reader.ReadBoolean();

        case DataType.Byte:
          return reader.ReadByte();

        case DataType.Integer32:
          return reader.ReadInt32();

        case DataType.Integer64:
          return reader.ReadInt64();

        case DataType.UInteger32:
          return reader.ReadUInt32();

        case DataType.UInteger64:
          return reader.ReadUInt64();

        case DataType.Float32:
          return reader.ReadSingle();

        case DataType.Float64:
          return reader.ReadDouble();

        case DataType.Decimal96:
          return reader.ReadDecimal();

        case DataType.Complex128:
          double real = reader.ReadDouble();
          double imaginary = reader.ReadDouble();
          return new Complex(real, imaginary);

        case DataType.DateTime64:
          return new DateTime(reader.ReadInt64());

        case DataType.Guid128:
          // ReadBytes returns fewer than 16 bytes at end of stream, and the Guid constructor then
          // throws ArgumentException.
          return new Guid(reader.ReadBytes(16));

        case DataType.Version:
          int major = reader.ReadInt32();
          int minor = reader.ReadInt32();
          int build = reader.ReadInt32();
          int revision = reader.ReadInt32();
          // A negative build means only major.minor were set, and a negative revision means three
          // parts. Version's constructors reject negative components, so -1 is never passed on.
          return build < 0 ? new Version(major, minor) : revision < 0 ? new Version(major, minor, build) : new Version(major, minor, build, revision);

        case DataType.String:
          return reader.ReadString();

        case DataType.FilePath:
          return new AbsRelPaths(reader);

        case DataType.BigInteger:
          var length = reader.ReadInt32();
          var data = reader.ReadBytes(length);
          // The BigInteger constructor reads the same little-endian two's complement form that
          // ToByteArray produced.
          return new BigInteger(data);

        case DataType.Serializable:
          var size = reader.ReadInt32();
          // The bytes are kept raw and are deserialised only when DeserializeObject is called.
          return reader.ReadBytes(size);

        default:
          throw new InvalidOperationException("Unrecognized type: " + type);
      }
    }
    private static object ReadValues(BinaryReader reader, DataType type)
    {
      // Every array type starts with its count. A negative count makes the array allocation throw
      // OverflowException.
      int length = reader.ReadInt32();
      switch (type)
      {
        case DataType.Boolean:
          bool[] booleans = new bool[length];
          for (int i = 0; i < length; i++)
            booleans[i] = reader.ReadBoolean();
          return booleans;

        case DataType.Byte:
          byte[] bytes = new byte[length];
          for (int i = 0; i < length; i++)
            bytes[i] = reader.ReadByte();
          return bytes;

        case DataType.Integer32:
          int[] ints = new int[length];
          for (int i = 0; i < length; i++)
            ints[i] = reader.ReadInt32();
          return ints;

        case DataType.Integer64:
          long[] longs = new long[length];
          for (int i = 0; i < length; i++)
            longs[i] = reader.ReadInt64();
          return longs;

        case DataType.UInteger32:
          uint[] uints = new uint[length];
          for (int i = 0; i < length; i++)
            uints[i] = reader.ReadUInt32();
          return uints;

        case DataType.UInteger64:
          ulong[] ulongs = new ulong[length];
          for (int i = 0; i < length; i++)
            ulongs[i] = reader.ReadUInt64();
          return ulongs;

        case DataType.Float32:
          float[] floats = new float[length];
          for (int i = 0; i < length; i++)
            floats[i] = reader.ReadSingle();
          return floats;

        case DataType.Float64:
          double[] doubles = new double[length];
          for (int i = 0; i < length; i++)
            doubles[i] = reader.ReadDouble();
          return doubles;

        case DataType.Decimal96:
          decimal[] decimals = new decimal[length];
          for (int i = 0; i < length; i++)
            decimals[i] = reader.ReadDecimal();
          return decimals;

        case DataType.Complex128:
          Complex[] complex = new Complex[length];
          for (int i = 0; i < length; i++)
          {
            double real = reader.ReadDouble();
            double imaginary = reader.ReadDouble();
            complex[i] = new Complex(real, imaginary);
          }
          return complex;

        case DataType.DateTime64:
          DateTime[] dates = new DateTime[length];
          for (int i = 0; i < length; i++)
            dates[i] = new DateTime(reader.ReadInt64());
          return dates;

        case DataType.Guid128:
          Guid[] uuids = new Guid[length];
          for (int i = 0; i < length; i++)
            uuids[i] = new Guid(reader.ReadBytes(16));
          return uuids;

        case DataType.Version:
          Version[] versions = new Version[length];
          for (int i = 0; i < length; i++)
          {
            int major = reader.ReadInt32();
            int minor = reader.ReadInt32();
            int build = reader.ReadInt32();
            int revision = reader.ReadInt32();
            versions[i] = build < 0 ? new Version(major, minor) : revision < 0 ? new Version(major, minor, build) : new Version(major, minor, build, revision);
          }
          return versions;

        case DataType.String:
          string[] strings = new string[length];
          for (int i = 0; i < length; i++)
            strings[i] = reader.ReadString();
          return strings;

        case DataType.BigInteger:
          BigInteger[] bigints = new BigInteger[length];
          for (int i = 0; i < length; i++)
          {
            var data_length = reader.ReadInt32();
            var data = reader.ReadBytes(data_length);
            bigints[i] = new BigInteger(data);
          }
          return bigints;

        case DataType.Serializable:
          throw new InvalidOperationException("ISerializable objects cannot be stored inside arrays.");

        default:
          throw new InvalidOperationException("Unrecognized type: " + type);
      }
    }

    /// <summary>
    /// Type code of <see cref="RawData"/>.
    /// </summary>
    public DataType Type { get; }

    /// <summary>
    /// True if <see cref="RawData"/> contains an array. False if it contains a single item.
    /// </summary>
    public Boolean IsArray { get; }

    /// <summary>
    /// Returns the raw data structure. You have to pay attention that this might be an array.
    /// </summary>
    public object RawData { get; }

    /// <summary>
    /// Gets the number of items contained in this item. If the item is not array-type, Count will always be "1".
    /// </summary>
    public Int32 Count
    {
      get
      {
        // A scalar always counts as one item, even a string or a serialized byte block.
        if (IsArray)
          return ((Array)RawData).Length;
        return 1;
      }
    }

    /// <summary>
    /// Estimates the size of this data item.
    /// </summary>
    public Int32 SizeEstimate
    {
      get
      {
        // This approximates the bytes Write would produce: 4 for the type code, 4 more for an
        // array count, then the payload.
        var data_size = 4;   // Type indicator

        var type_size = TypeSize(Type);

        if (IsArray)
        {
          data_size += 4; // Array count indicator

          // A negative TypeSize marks a variable-size type, whose elements are summed one by one.
          // For example, the string array {"ab", "c"} gives 4 + 4 + (2*4 + 4) + (1*4 + 4) = 28.
          if (type_size < 0)
          {
            type_size = 0;
            switch (Type)
            {
              case DataType.String:
                foreach (string item in GetStringArray)
                  type_size += DataSize(item);
                break;
              case DataType.FilePath:
                foreach (var item in (AbsRelPaths[])RawData)
                  type_size += DataSize(item);
                break;
              case DataType.BigInteger:
                foreach (var item in GetBigIntegerArray)
                  type_size += DataSize(item);
                break;
            }
          }
          else
          {
            // Fixed-size types multiply out, so ten Int32 values give 4 + 4 + 10*4 = 48.
            type_size *= Count;
          }
        }
        else if (type_size <= 0)
        {
          switch (Type)
          {
            case DataType.String:
              type_size = DataSize(GetString);
              break;
            case DataType.FilePath:
              type_size = DataSize(GetFilePath);
              break;
            case DataType.BigInteger:
              type_size = DataSize(GetBigInteger);
              break;
          }
        }

        data_size += type_size;

        return data_size;
      }
    }

    /// <summary>
    /// These are per-element byte widths for SizeEstimate. -1 flags types whose size depends on the
    /// value.
    /// </summary>
    private static int TypeSize(DataType type)
    {
      switch (type)
      {
        case DataType.Boolean:
        case DataType.Byte:
          return 1;

        case DataType.Integer32:
        case DataType.UInteger32:
        case DataType.Float32:
          return 4;

        case DataType.Integer64:
        case DataType.UInteger64:
        case DataType.DateTime64:
        case DataType.Float64:
          return 8;

        case DataType.Decimal96:
          return 12;

        case DataType.Guid128:
        case DataType.Complex128:
        case DataType.Version:
          // Version is counted as four Int32 components, matching the four writes in WriteValue.
          return 16;

        default:
          return -1; // for variable size data.
      }
    }
    private static int DataSize(string data)
    {
      if (data == null)
        return 0;

      // Four bytes are budgeted per character plus four for the length prefix, so "abc" estimates
      // 3*4 + 4 = 16.
      return data.Length * 4 + sizeof(Int32);
    }
    private static int DataSize(AbsRelPaths data)
    {
      // A null part counts as zero through the null-conditional and the null check in
      // DataSize(string).
      return DataSize(data.Absolute?.ToString()) + DataSize(data.Relative?.ToString());
    }
    private static int DataSize(BigInteger data)
    {
      // Values within Int32 range count as 4 bytes and all others as a flat 100.
      if (data >= Int32.MinValue && data <= Int32.MaxValue)
        return 4;
      else
        return 100;

    }

    /// <summary>
    /// Calculate a hash value for this entry.
    /// </summary>
    public override int GetHashCode()
    {
      // Returning the same value for every instance keeps GetHashCode consistent with Equals.
      // Hash-based collections then rely entirely on Equals.
      return 0;
    }

    #region single value accessors

    /// <summary>
    /// Converts the raw data into a Boolean value. This data is only safe to access if the item type is Boolean.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean GetBoolean
    {
      get { return (bool)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Byte value. This data is only safe to access if the item type is Byte.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Byte GetByte
    {
      get { return (byte)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Int32 value. This data is only safe to access if the item type is Int32.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Int32 GetInteger32
    {
      get { return (Int32)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Int64 value. This data is only safe to access if the item type is Int64.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Int64 GetInteger64
    {
      get { return (Int64)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a UInt32 value. This data is only safe to access if the item type is UInt32.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public UInt32 GetUInteger32
    {
      get { return (UInt32)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a UInt64 value. This data is only safe to access if the item type is UInt64.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public UInt64 GetUInteger64
    {
      get { return (UInt64)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a BigInteger value. This data is only safe to access if the item type is BigInteger.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public BigInteger GetBigInteger
    {
      get { return (BigInteger)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Guid value. This data is only safe to access if the item type is Guid.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Guid GetGuid
    {
      get { return (Guid)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a DateTime value. This data is only safe to access if the item type is DateTime64.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public DateTime GetDateTime
    {
      get { return (DateTime)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a TimeSpan value. This data is only safe to access if the item type is DateTime64.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public TimeSpan GetTimeSpan
    {
      // This reverses the TimeSpan operators by reading the stored ticks. On any DateTime64 value
      // it gives the ticks since DateTime.MinValue.
      get { return TimeSpan.FromTicks(((DateTime)RawData).Ticks); }
    }

    /// <summary>
    /// Converts the raw data into a Single value. This data is only safe to access if the item type is Single.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Single GetFloat32
    {
      get { return (Single)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Double value. This data is only safe to access if the item type is Double.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Double GetFloat64
    {
      get { return (Double)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Decimal value. This data is only safe to access if the item type is Decimal.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Decimal GetDecimal
    {
      get { return (Decimal)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Complex value. This data is only safe to access if the item type is Complex.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Complex GetComplex
    {
      get { return (Complex)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a String value. This data is only safe to access if the item type is String.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public String GetString
    {
      get { return (String)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a <see cref="DataBase.AbsRelPaths"/> value. This data is only safe to access if the item type is FilePath.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public AbsRelPaths GetFilePath
    {
      get { return (AbsRelPaths)RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Version value. This data is only safe to access if the item type is Version.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Version GetVersion
    {
      get { return (Version)RawData; }
    }

    /// <summary>
    /// Deserialize the <see cref="RawData"/> contents of this item to an object of type `T`.
    /// </summary>
    /// <remarks>
    /// <para>If this item does not contain a Serializable type, or if the serialized object cannot be
    /// converted to an object of type `T`, then this method will throw.</para>
    /// </remarks>
    /// <typeparam name="T">Type of object you expect to recover.</typeparam>
    /// <returns>An object of type T if successful, else an exception.</returns>
    public T DeserializeObject<T>()
    {
      if (Type != DataType.Serializable)
        throw (new InvalidOperationException("Only entries that represent serialized objects support the DeserializeObject() method."));

      // The as-cast yields null rather than throwing when RawData is not a byte array.
      var rawdata = RawData as byte[];
      if (null == rawdata)
        throw (new InvalidOperationException("Stored data is not valid"));

#pragma warning disable SYSLIB0011
      using (var memstream = new MemoryStream(rawdata.Length))
      {
        var formatter = new BinaryFormatter();
        memstream.Write(rawdata, 0, rawdata.Length);
        // Write leaves the position at the end, so the stream is rewound before deserialising.
        memstream.Seek(0L, SeekOrigin.Begin);

        object item = formatter.Deserialize(memstream);
        // A result of another type, or a null result, fails this check and falls through to the
        // InvalidCastException below.
        if (item is T)
        {
          return (T)item;
        }
      }
#pragma warning restore SYSLIB0011

      throw new InvalidCastException(string.Format("Serialized data is not of type {0}", typeof(T)));
    }
    #endregion

    #region array accessors

    /// <summary>
    /// Converts the raw data into a Boolean array. This data is only safe to access if the item type is Boolean.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool[] GetBooleanArray
    {
      get { return (bool[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Byte array. This data is only safe to access if the item type is Byte.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Byte[] GetByteArray
    {
      get { return (byte[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Int32 array. This data is only safe to access if the item type is Int32.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Int32[] GetInteger32Array
    {
      get { return (Int32[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Int64 array. This data is only safe to access if the item type is Int64.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Int64[] GetInteger64Array
    {
      get { return (Int64[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a UInt32 array. This data is only safe to access if the item type is UInt32.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public UInt32[] GetUInteger32Array
    {
      get { return (UInt32[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a UInt64 array. This data is only safe to access if the item type is UInt64.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public UInt64[] GetUInteger64Array
    {
      get { return (UInt64[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a BigInteger array. This data is only safe to access if the item type is BigInteger.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public BigInteger[] GetBigIntegerArray
    {
      get { return (BigInteger[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Guid array. This data is only safe to access if the item type is Guid.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Guid[] GetGuidArray
    {
      get { return (Guid[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a DateTime array. This data is only safe to access if the item type is DateTime.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public DateTime[] GetDateTimeArray
    {
      get { return (DateTime[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Single array. This data is only safe to access if the item type is Single.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Single[] GetFloat32Array
    {
      get { return (Single[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Double array. This data is only safe to access if the item type is Double.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Double[] GetFloat64Array
    {
      get { return (Double[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Decimal array. This data is only safe to access if the item type is Decimal.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Decimal[] GetDecimalArray
    {
      get { return (Decimal[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Complex array. This data is only safe to access if the item type is Complex.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Complex[] GetComplexArray
    {
      get { return (Complex[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a String array. This data is only safe to access if the item type is String.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public String[] GetStringArray
    {
      get { return (String[])RawData; }
    }

    /// <summary>
    /// Converts the raw data into a Version array. This data is only safe to access if the item type is Version.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Version[] GetVersionArray
    {
      get { return (Version[])RawData; }
    }

    #endregion

    /// <summary>
    /// A friendly name for this type.
    /// </summary>
    /// <returns>Friendly name for this type.</returns>
    public override string ToString()
    {
      string text = Type.ToString();
      string body = string.Empty;
      if (IsArray)
      {
        text += string.Format("[{0}]", Count);
        // Only arrays of six or fewer items list their elements. Longer ones show just the type
        // and count, such as "Integer32[10]".
        if (Count <= 6)
        {
          var items = new string[Count];
          for (int i = 0; i < items.Length; i++)
            items[i] = FormatIndividualValue(((Array)RawData).GetValue(i));
          body = "{" + string.Join(", ", items) + "}";
        }
      }
      else
      {
        text += ": ";
        body = FormatIndividualValue(RawData);
      }

      return text + body;
    }

    private static string FormatIndividualValue(object value)
    {
      if (value == null)
        return "null";

      // "N" uses the current culture's group separator and two decimals, so 1234 shows as
      // "1,234.00" under en-US.
      if (value is int) return ((int)value).ToString("N");
      if (value is uint) return ((uint)value).ToString("N");
      if (value is long) return ((long)value).ToString("N");
      if (value is ulong) return ((ulong)value).ToString("N");
      if (value is BigInteger) return ((BigInteger)value).ToString("N");
      // Floats show three decimals and doubles show six.
      if (value is float) return ((float)value).ToString("N3");
      if (value is double) return ((double)value).ToString("N6");
      if (value is decimal) return ((decimal)value).ToString("N");
      if (value is Complex) return string.Format("({0:N3}, i{1:N3})", ((Complex)value).Real, ((Complex)value).Imaginary);
      if (value is DateTime) return ((DateTime)value).ToLongDateString() + " " + ((DateTime)value).ToLongTimeString();
      if (value is TimeSpan) return ((TimeSpan)value).ToString("c");

      var text = value as string;
      if (text != null)
      {
        // Whitespace is made visible: spaces become '·' and line breaks become '¶'. Two adjacent
        // breaks, such as a CRLF pair, collapse into one, so "a b\r\n" becomes "a·b¶".
        text = text.Replace(' ', '·');
        text = text.Replace('\n', '¶');
        text = text.Replace('\r', '¶');
        text = text.Replace("¶¶", "¶");

        // Text longer than 50 characters keeps its first 49 plus an ellipsis, so at most 50
        // characters sit inside the quotes.
        if (text.Length > 50)
          text = text.Substring(0, 49) + "…";

        return "\"" + text + "\"";
      }

      if (value is AbsRelPaths)
        return value.ToString();

      return value.ToString();
    }

    /// <summary>
    /// Check for equality to another object.
    /// </summary>
    /// <param name="obj">Object to compare to.</param>
    /// <returns>True if the object represents a <see cref="Value"/> object and the comparison succceeds, else false.</returns>
    public override bool Equals(object obj)
    {
      var value = obj as Value;
      // Any object that is not a Value, including null, is unequal.
      if (value == null) return false;
      return Equals(value);
    }

    /// <summary>
    /// Check for equality to another <see cref="Value"/> object.
    /// </summary>
    /// <param name="other">Other reference to compare to.</param>
    /// <returns>True if both Value objects are identical, else False.</returns>
    public bool Equals(Value other)
    {
      return AreIndentical(this, other);
    }

    /// <summary>
    /// Check for equality between 2 <see cref="Value"/> objects.
    /// </summary>
    /// <param name="a">First reference to compare</param>
    /// <param name="b">Second reference to compare</param>
    /// <returns>True if both Value objects are identical, or if their Type, IsArray and RawData are all equal.</returns>
    public static bool AreIndentical(Value a, Value b)
    {
      // ReferenceEquals covers both being null as well as the same instance.
      if (ReferenceEquals(a, b))
        return true;

      if (null == a || null == b)
        return false;

      if (a.Type != b.Type)
        return false;

      if (a.IsArray != b.IsArray)
        return false;

      if (a.IsArray) return AreArraysIdentical(a.Type, (Array)a.RawData, (Array)b.RawData);

      switch (a.Type)
      {
        case DataType.Boolean:
        case DataType.Byte:
        case DataType.Integer32:
        case DataType.UInteger32:
        case DataType.Integer64:
        case DataType.UInteger64:
        case DataType.DateTime64:
        case DataType.Guid128:
        case DataType.BigInteger:
        case DataType.Float32:
        case DataType.Float64:
        case DataType.Decimal96:
        case DataType.Complex128:
        case DataType.Version:
        case DataType.String:
        case DataType.FilePath:
          // Boxed Equals compares values for these types. For Float32 and Float64 this means NaN
          // equals NaN.
          return a.RawData.Equals(b.RawData);

        case DataType.Serializable:
          // Serializable data is stored as a byte array by FromObject and ReadValue. Byte[].Equals
          // would compare references, so the bytes are compared one by one.
          var rawA = a.GetByteArray;
          var rawB = b.GetByteArray;
          if (rawA.Length != rawB.Length)
            return false;
          for (int i = 0; i < rawA.Length; i++)
            if (rawA[i] != rawB[i])
              return false;
          return true;
      }

      throw new ArgumentOutOfRangeException(a.Type.ToString());
    }

    private static bool AreArraysIdentical(DataType type, Array arrayA, Array arrayB)
    {
      if (ReferenceEquals(arrayA, arrayB))
        return true;

      if (arrayA == null || arrayB == null)
        return false;

      // Lengths are checked here, so the untyped overload below can index both arrays with the
      // same bound.
      if (arrayA.Length != arrayB.Length)
        return false;

      switch (type)
      {
        case DataType.Boolean:
          return ((bool[])arrayA).SequenceEqual((bool[])arrayB);
        case DataType.Byte:
          return ((byte[])arrayA).SequenceEqual((byte[])arrayB);
        case DataType.Integer32:
          return ((Int32[])arrayA).SequenceEqual((Int32[])arrayB);
        case DataType.Integer64:
          return ((Int64[])arrayA).SequenceEqual((Int64[])arrayB);
        case DataType.UInteger32:
          return ((UInt32[])arrayA).SequenceEqual((UInt32[])arrayB);
        case DataType.UInteger64:
          return ((UInt64[])arrayA).SequenceEqual((UInt64[])arrayB);
        case DataType.DateTime64:
          return ((DateTime[])arrayA).SequenceEqual((DateTime[])arrayB);
        case DataType.BigInteger:
          return ((BigInteger[])arrayA).SequenceEqual((BigInteger[])arrayB);
        case DataType.Float32:
          return ((Single[])arrayA).SequenceEqual((Single[])arrayB);
        case DataType.Float64:
          return ((Double[])arrayA).SequenceEqual((Double[])arrayB);
        case DataType.Decimal96:
          return ((Decimal[])arrayA).SequenceEqual((Decimal[])arrayB);
        case DataType.Complex128:
          return ((Complex[])arrayA).SequenceEqual((Complex[])arrayB);
        case DataType.Guid128:
          return ((Guid[])arrayA).SequenceEqual((Guid[])arrayB);
        case DataType.String:
          return ((string[])arrayA).SequenceEqual((string[])arrayB);
        default:
          // Version, FilePath and other element types without a case here are compared element by
          // element through object.Equals.
          return AreArraysIdentical(arrayA, arrayB);
      }
    }

    private static bool AreArraysIdentical(Array arrayA, Array arrayB)
    {
      for (int i = 0; i < arrayA.Length; i++)
      {
        var ai = arrayA.GetValue(i);
        var bi = arrayB.GetValue(i);
        // The same reference, including both null, counts as equal without calling Equals.
        if (!ReferenceEquals(ai, bi))
        {
          if (null == ai || null == bi)
            return false;
          if (!ai.Equals(bi))
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// These multipliers are cycled by element index modulo the table length when element hashes of
    /// an array are combined.
    /// </summary>
    internal static readonly int[] HashPrimes = new Int32[]
    {
            211, 223, 227, 229, 233, 239, 241,
            251, 257, 263, 269, 271, 277, 281,
            283, 293, 307, 311, 313, 317, 331,
            337, 347, 349, 353, 359, 367, 373,
            379, 383, 389, 397, 401, 409, 419,
            421, 431, 433, 439, 443, 449, 457,
            461, 463, 467, 479, 487, 491, 499,
    };
  }
}
