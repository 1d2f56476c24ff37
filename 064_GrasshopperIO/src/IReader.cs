/*
 * Read side of a name-keyed tree of nodes and items. Each typed accessor fetches one value or
 * array by Name. FindReader descends into a child node, and HasItem, HasNode and HasItemOrNode let
 * callers test for presence before reading. The Storable methods return IStorable objects, and
 * GenericArray sits beside SupportsArray so callers can check an element type first.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using GrasshopperIO.DataBase;

namespace GrasshopperIO
{
  /// <summary>
  /// Reader interface for deserializing node/item data from binary format.
  /// </summary>
  public interface IReader
  {
    Name Name { get; }

    IReader FindReader(Name name);

    bool HasItem(Name name);
    /// <summary>
    /// This overload also takes the DataType under which the item must be stored.
    /// </summary>
    bool HasItem(Name name, DataType storageType);

    bool HasNode(Name name);

    bool HasItemOrNode(Name name);

    Value FindItem(Name name);

    /// <summary>
    /// The second argument supplies the value meant for the case where name is absent.
    /// </summary>
    T TryRead<T>(Name name, T valueIfMissing);

    bool Boolean(Name name);

    byte Integer8(Name name);
    int Integer32(Name name);
    long Integer64(Name name);

    BigInteger IntegerXx(Name name);

    float Number32(Name name);
    double Number64(Name name);

    decimal Decimal128(Name name);

    System.Numerics.Complex Complex128(Name name);

    DateTime DateTime(Name name);

    TimeSpan TimeSpan(Name name);

    Guid Guid128(Name name);

    string String(Name name);

    AbsRelPaths FilePath(Name name);

    Version Version(Name name);

    Type Type(Name name);

    /// <summary>
    /// Takes candidate types and hands one back through the out parameter fallback.
    /// </summary>
    Type Type(Name name, IEnumerable<Type> fallbackList, out Type fallback);

    string TypeName(Name name);

    IStorable Storable(Name name);

    T Storable<T>(Name name) where T : IStorable;

    T[] StorableArray<T>(Name name) where T : IStorable;


    bool[] BooleanArray(Name name);

    byte[] Integer8Array(Name name);
    int[] Integer32Array(Name name);
    long[] Integer64Array(Name name);

    float[] Number32Array(Name name);
    double[] Number64Array(Name name);

    string[] StringArray(Name name);

    Guid[] GuidArray(Name name);

    bool SupportsArray<T>();
    T[] GenericArray<T>(Name name);
  }
}
