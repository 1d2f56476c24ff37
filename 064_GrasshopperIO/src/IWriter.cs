/*
 * Write side of the name-keyed node and item tree. CreateWriter returns a writer for a named
 * child, AddItem and AddNode attach entries that are already built, and each typed method stores
 * one value or array under a Name. Every typed method shares its name with an IReader accessor, so
 * reading code can mirror the writing code.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using GrasshopperIO.DataBase;

namespace GrasshopperIO
{
  /// <summary>
  /// Writer interface for serializing node/item data to binary format.
  /// </summary>
  public interface IWriter
  {
    Name Name { get; }
    IWriter CreateWriter(Name name);

    void AddItem(Item entry);
    void AddNode(Node node);

    void Boolean(Name name, bool value);

    void Integer8(Name name, byte value);
    void Integer32(Name name, int value);
    void Integer64(Name name, long value);
    void IntegerXx(Name name, BigInteger value);

    void Number32(Name name, float value);
    void Number64(Name name, double value);

    void Decimal128(Name name, decimal value);

    void Complex128(Name name, System.Numerics.Complex value);

    void DateTime(Name name, DateTime value);
    void TimeSpan(Name name, TimeSpan value);

    void Guid128(Name name, Guid value);

    void String(Name name, String value);
    /// <summary>
    /// The two FilePath overloads take either a bare FileSystemPath or an AbsRelPaths value, which
    /// is the type IReader.FilePath returns.
    /// </summary>
    void FilePath(Name name, FileSystemPath absolutePath);
    void FilePath(Name name, AbsRelPaths value);

    void Version(Name name, Version value);

    void Type(Name name, Type type);

    void Storable(Name name, IStorable value);

    /// <summary>
    /// Sequence form of Storable; the reading side returns it as a T[] from StorableArray.
    /// </summary>
    void StorableArray<T>(Name name, IEnumerable<T> storableValues) where T : IStorable;
    
    #region Array data methods

    /// <summary>
    /// Because these methods take params, values can be passed inline, and a call with no values
    /// passes a zero-length array.
    /// </summary>
    void BooleanArray(Name name, params bool[] value);

    void Integer8Array(Name name, params byte[] value);
    void Integer32Array(Name name, params int[] value);
    void Integer64Array(Name name, params long[] value);

    void Number32Array(Name name, params float[] value);
    void Number64Array(Name name, params double[] value);

    void StringArray(Name name, params string[] value);

    void GuidArray(Name name, params Guid[] value);

    /// <summary>
    /// GenericArray sits beside SupportsArray, which takes the element type T as its only input.
    /// </summary>
    bool SupportsArray<T>();
    void GenericArray<T>(Name name, T[] array);

    #endregion
  }
}
