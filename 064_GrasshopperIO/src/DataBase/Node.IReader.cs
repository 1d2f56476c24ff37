/*
 * Reads values back out of a node tree through the IReader contract. Scalar and array getters look
 * up an item by name in this node, and a named child becomes the reader for nested data. Storables
 * are rebuilt by finding their type, often from the Guid under the reserved identifier item, then
 * invoking a constructor that takes the reader. Type names are resolved through a chain of
 * fallbacks. Arrays of storables live in a child that holds a count and one child per element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Reflection;

namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    Name IReader.Name => Name;
    IReader IReader.FindReader(Name name)
    {
      if (name is null) throw new ArgumentNullException("name");
      // Returns null when this node has no children at all.
      return SafeNodes?[name];
    }

    T IReader.TryRead<T>(Name name, T valueIfMissing)
    {
      var item = FindItem(name);
      if (item is null)
        return valueIfMissing;

      // The raw item data must already be of type T. No conversion is attempted, so a value of
      // another type yields the fallback.
      var value = item.RawData;
      if (value is T t)
        return t;

      return valueIfMissing;
    }

    public bool Boolean(Name name)
    {
      return SafeItems[name].Value.GetBoolean;
    }
    public byte Integer8(Name name)
    {
      return SafeItems[name].Value.GetByte;
    }
    public int Integer32(Name name)
    {
      return SafeItems[name].Value.GetInteger32;
    }
    public long Integer64(Name name)
    {
      return SafeItems[name].Value.GetInteger64;
    }
    public BigInteger IntegerXx(Name name)
    {
      return SafeItems[name].Value.GetBigInteger;
    }
    public float Number32(Name name)
    {
      return SafeItems[name].Value.GetFloat32;
    }
    public double Number64(Name name)
    {
      return SafeItems[name].Value.GetFloat64;
    }
    public decimal Decimal128(Name name)
    {
      return SafeItems[name].Value.GetDecimal;
    }
    public Complex Complex128(Name name)
    {
      return SafeItems[name].Value.GetComplex;
    }
    public System.DateTime DateTime(Name name)
    {
      return SafeItems[name].Value.GetDateTime;
    }
    public System.TimeSpan TimeSpan(Name name)
    {
      return SafeItems[name].Value.GetTimeSpan;
    }
    public Guid Guid128(Name name)
    {
      return SafeItems[name].Value.GetGuid;
    }
    public string String(Name name)
    {
      return SafeItems[name].Value.GetString;
    }

    public AbsRelPaths FilePath(Name name)
    {
      return SafeItems[name].Value.GetFilePath;
    }
    public Version Version(Name name)
    {
      return SafeItems[name].Value.GetVersion;
    }
    public Type Type(Name name)
    {
      return Type(name, null, out Type fallback);
    }
    public Type Type(Name name, IEnumerable<Type> fallbackList, out Type fallback)
    {
      fallback = null;

      // Resolution order: the stored name as is; then, for names starting with Grasshopper., a
      // copy with 2 inserted at index 11; then the name cut at its first comma; finally a
      // case-insensitive match of the last dotted segment against the fallback list.
      var typename = TypeName(name);
      var itemtype = System.Type.GetType(typename, false);
      if (itemtype != null)
        return itemtype;

      if (typename.StartsWith("Grasshopper."))
      {
        // Index 11 is the dot, so Grasshopper.Foo becomes Grasshopper2.Foo.
        itemtype = System.Type.GetType(typename.Insert(11, "2"), false);
        if (itemtype != null)
          return itemtype;
      }

      var comma = typename.IndexOf(',');
      if (comma > 0)
      {
        var partial = typename.Substring(0, comma);
        itemtype = System.Type.GetType(partial, false);
        if (itemtype != null)
          return itemtype;

        if (fallbackList != null)
        {
          // For My.Namespace.Widget the short name is Widget. A fallback match goes only to the
          // out parameter, and the method still returns null.
          var shortname = partial;
          var split = partial.LastIndexOf('.');
          if (split > 0)
            shortname = partial.Substring(split + 1);

          foreach (var type in fallbackList)
          {
            if (string.Equals(type.Name, shortname, StringComparison.OrdinalIgnoreCase))
            {
              fallback = type;
              break;
            }
          }
        }
      }

      return null;
    }

    public string TypeName(Name name)
    {
      return SafeItems[name].Value.GetString;
    }
    public IStorable Storable(Name name)
    {
      // A null name reads from this node itself; otherwise the named child is used.
      IReader reader = this;
      if (name != null)
        reader = reader.FindReader(name);
      if (reader == null)
        throw new IOException(string.Format("Specified location is unknown: {0}", name));

      // Unlike the generic overload, the type comes only from the stored identifier Guid, so data
      // without that Guid cannot be read.
      var id = reader.FindItem(IdentifierLocation);
      if (id == null)
        throw new IOException(string.Format("Data without an [IoId] attribute cannot be read from: {0}", name));
      if (id.Type != DataType.Guid128)
        throw new IOException(string.Format("The IoId data for '{0}' is not of the correct type: {1}", name, id.Type));

      var type = IO.ResolveType(id.GetGuid);
      if (type == null)
        throw new IOException(string.Format("There is no known type associated with IoId: {0}", id.GetGuid));

      // Make sure we have a valid IStorable type.
      if (!IO.ValidateIStorable(type, out ConstructorInfo cnst, out string error))
        throw new IOException(string.Format("The data type '{0}' is not a valid {1} type: {2}", type, nameof(IStorable), error));

      // Create and return a new item of the required type.
      return (IStorable)cnst.Invoke(new object[] { reader });
    }
    public T Storable<T>(Name name) where T : IStorable
    {
      // Abstract types, and types lacking a constructor that takes a single IReader, are rejected
      // before invoking.
      T Construct(IReader rdr, Type tpe)
      {
        // Make sure we have a valid constructor.
        if (!IO.GetIStorableConstructor(tpe, out ConstructorInfo cnst))
          throw new IOException(string.Format("Type '{0}' cannot be restored because it lacks a constructor which takes a single {1} argument.", tpe, nameof(IReader)));

        if (tpe.IsAbstract)
          throw new IOException(string.Format("Type '{0}' is abstract and cannot be constructed.", tpe));

        return (T)cnst.Invoke(new object[] { rdr });
      }

      IReader reader = this;
      if (name != null)
        reader = reader.FindReader(name);
      // A missing child yields default(T) rather than an exception, unlike the non-generic
      // overload.
      if (reader == null)
        return default(T);

      var type = typeof(T);

      // If possible, use this type directly.
      // This is slightly faster than using the IO information.
      // Value types always use this branch.
      if (type.IsSealed || type.IsValueType)
        return Construct(reader, type);

      // This is not a sealed type, but we need to verify that the contents are compatible.
      var id = reader.FindItem(IdentifierLocation);
      // Without a Guid identifier, T itself is constructed.
      if (id == null || id.Type != DataType.Guid128)
        return Construct(reader, type);

      // Verify that the provided id matches the type.
      var contentId = id.GetGuid;
      // When the stored Guid belongs to T, T is used. Otherwise the Guid may name a derived type,
      // which is resolved and constructed; the cast in the helper fails if that type is not a T.
      if (IO.TryGetIoId(type, out Guid rauthoredId, false) && rauthoredId == contentId)
        return Construct(reader, type);

      // The type does not match, resolve a new one from the IoId guid.
      type = IO.ResolveType(contentId);
      if (type == null)
        throw new IOException(string.Format("There is no known type associated with identifier: {0}", id.GetGuid));
      return Construct(reader, type);
    }
    public T[] StorableArray<T>(Name name) where T : IStorable
    {
      var reader = ((IReader)this).FindReader(name);
      if (reader == null)
        return null;

      // Mirrors the writer's StorableArray: the count is in n and the elements are in children
      // named i with their index. A missing element child stays default, so three values with a
      // null in the middle come back as value, default, value.
      int count = reader.Integer32("n");
      var rc = new T[count];

      for (int i = 0; i < count; i++)
      {
        Name itemName = new Name("i", i);
        T item = default(T);
        if (reader.FindReader(itemName) != null)
          item = reader.Storable<T>(itemName);

        rc[i] = item;
      }

      return rc;
    }

    public bool[] BooleanArray(Name name)
    {
      // A null from the item lookup or from the array getter is replaced by an empty array.
      return SafeItems[name]?.Value.GetBooleanArray ?? new bool[0];
    }
    public byte[] Integer8Array(Name name)
    {
      return SafeItems[name]?.Value.GetByteArray ?? new byte[0];
    }
    public int[] Integer32Array(Name name)
    {
      return SafeItems[name]?.Value.GetInteger32Array ?? new int[0];
    }
    public long[] Integer64Array(Name name)
    {
      return SafeItems[name]?.Value.GetInteger64Array ?? new long[0];
    }
    public float[] Number32Array(Name name)
    {
      return SafeItems[name]?.Value.GetFloat32Array ?? new float[0];
    }
    public double[] Number64Array(Name name)
    {
      return SafeItems[name]?.Value.GetFloat64Array ?? new double[0];
    }
    public string[] StringArray(Name name)
    {
      return SafeItems[name]?.Value.GetStringArray ?? new string[0];
    }
    public Guid[] GuidArray(Name name)
    {
      return SafeItems[name]?.Value.GetGuidArray ?? new Guid[0];
    }
    bool IReader.SupportsArray<T>()
    {
      // The readable array types are exactly those the writer supports.
      return ((IWriter)this).SupportsArray<T>();
    }
    T[] IReader.GenericArray<T>(Name name)
    {
      var type = typeof(T);

      // The double cast through object lets the concrete array be returned as T[] once typeof(T)
      // is known to match.
      if (type == typeof(bool))
        return (T[])(object)BooleanArray(name);
      else if (type == typeof(byte))
        return (T[])(object)Integer8Array(name);
      else if (type == typeof(int))
        return (T[])(object)Integer32Array(name);
      else if (type == typeof(long))
        return (T[])(object)Integer64Array(name);
      else if (type == typeof(Guid))
        return (T[])(object)GuidArray(name);
      else if (type == typeof(float))
        return (T[])(object)Number32Array(name);
      else if (type == typeof(double))
        return (T[])(object)Number64Array(name);
      else if (type == typeof(string))
        return (T[])(object)StringArray(name);
      else
        throw new InvalidOperationException("GenericArray cannot be called for type " + type.FullName + ".");
    }
  }
}
