/*
 * Writes values into a node tree through the IWriter contract. Each scalar and array setter wraps
 * its value in an Item appended to this node, and CreateWriter appends a new child for nested
 * data. Storables write an identifier Guid when their type has one and then store themselves; that
 * Guid is what the reader's Storable methods look for. Null arrays and strings are stored as empty
 * values, while null versions and types are rejected.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    IWriter IWriter.CreateWriter(Name name)
    {
      if (name is null) throw new ArgumentNullException("name");
      // Every call creates and appends a new child node rather than returning an existing one.
      return EmitNode(name);
    }
    public void Boolean(Name name, bool value)
    {
      AddItem(new Item(name, value));
    }
    public void Integer8(Name name, byte value)
    {
      AddItem(new Item(name, value));
    }
    public void Integer32(Name name, int value)
    {
      AddItem(new Item(name, value));
    }
    public void Integer64(Name name, long value)
    {
      AddItem(new Item(name, value));
    }
    public void IntegerXx(Name name, BigInteger value)
    {
      AddItem(new Item(name, value));
    }
    public void Number32(Name name, float value)
    {
      AddItem(new Item(name, value));
    }
    public void Number64(Name name, double value)
    {
      AddItem(new Item(name, value));
    }
    public void Decimal128(Name name, decimal value)
    {
      AddItem(new Item(name, value));
    }
    public void Complex128(Name name, Complex value)
    {
      AddItem(new Item(name, value));
    }
    public void DateTime(Name name, System.DateTime value)
    {
      AddItem(new Item(name, value));
    }
    public void TimeSpan(Name name, System.TimeSpan value)
    {
      AddItem(new Item(name, value));
    }
    public void Guid128(Name name, Guid value)
    {
      AddItem(new Item(name, value));
    }
    public void String(Name name, string value)
    {
      // Null is stored as an empty string, so it reads back as empty rather than null.
      if (value == null)
        value = string.Empty;

      AddItem(new Item(name, value));
    }
    public void FilePath(Name name, FileSystemPath absolutePath)
    {
      // Only the absolute form is stored here; binary writing fills in the relative form against
      // the context directory.
      FilePath(name, new AbsRelPaths(absolutePath, null));
    }
    public void FilePath(Name name, AbsRelPaths value)
    {
      AddItem(new Item(name, value));
    }
    public void Version(Name name, Version value)
    {
      if (value == null) throw new ArgumentNullException("value");
      AddItem(new Item(name, value));
    }
    public void Type(Name name, Type value)
    {
      if (value == null) throw new ArgumentNullException("value");
      // Stored as the assembly-qualified name string, which Type(name) resolves back, with
      // fallbacks when the exact type cannot be loaded.
      AddItem(new Item(name, value.AssemblyQualifiedName));
    }
    public void Storable(Name name, IStorable value)
    {
      // Nothing is written if the value is null.
      if (value is null)
        return;

      IWriter writer = this;
      // A null name writes the value's items straight into this node instead of into a new child.
      if (name != null)
        writer = writer.CreateWriter(name);
      // Types without an IoId get no identifier, so only the generic reader can restore them,
      // constructing T itself.
      if (IO.TryGetIoId(value.GetType(), out Guid id, false))
        writer.Guid128(IdentifierLocation, id);
      value.Store(writer);
    }
    public void BooleanArray(Name name, bool[] value)
    {
      AddItem(new Item(name, value ?? new bool[0]));
    }
    public void Integer8Array(Name name, byte[] value)
    {
      AddItem(new Item(name, value ?? new byte[0]));
    }
    public void Integer32Array(Name name, int[] value)
    {
      AddItem(new Item(name, value ?? new int[0]));
    }
    public void Integer64Array(Name name, params long[] value)
    {
      AddItem(new Item(name, value ?? new long[0]));
    }
    public void Number32Array(Name name, float[] value)
    {
      AddItem(new Item(name, value ?? new float[0]));
    }
    public void Number64Array(Name name, double[] value)
    {
      AddItem(new Item(name, value ?? new double[0]));
    }
    public void StringArray(Name name, string[] value)
    {
      AddItem(new Item(name, value ?? new string[0]));
    }
    public void GuidArray(Name name, Guid[] value)
    {
      AddItem(new Item(name, value ?? new Guid[0]));
    }
    public void StorableArray<T>(Name name, IEnumerable<T> storableValues) where T : IStorable
    {
      var writer = ((IWriter)this).CreateWriter(name);
      int count = 0;

      // The counter advances for every element, including null or non-storable ones that write no
      // child, so indexes keep their positions and gaps read back as default.
      foreach (var item in storableValues)
      {
        IStorable store = item as IStorable;
        if (store != null)
          writer.Storable(new Name("i", count), store);
        count++;
      }

      // The count is written after the children, which works because items are looked up by name.
      writer.Integer32("n", count);
    }
    bool IWriter.SupportsArray<T>()
    {
      // These eight element types are the ones GenericArray can both write and read.
      var type = typeof(T);
      if (type == typeof(int))
        return true;
      else if (type == typeof(bool))
        return true;
      else if (type == typeof(byte))
        return true;
      else if (type == typeof(long))
        return true;
      else if (type == typeof(Guid))
        return true;
      else if (type == typeof(float))
        return true;
      else if (type == typeof(double))
        return true;
      else if (type == typeof(string))
        return true;

      return false;
    }
    void IWriter.GenericArray<T>(Name name, T[] array)
    {
      // Dispatch is on the runtime array type; an array of any other element type throws.
      if (array is bool[] b)
        ((IWriter)this).BooleanArray(name, b);
      else if (array is byte[] byt)
        ((IWriter)this).Integer8Array(name, byt);
      else if (array is int[] i)
        ((IWriter)this).Integer32Array(name, i);
      else if (array is long[] l)
        ((IWriter)this).Integer64Array(name, l);
      else if (array is Guid[] g)
        ((IWriter)this).GuidArray(name, g);
      else if (array is float[] f)
        ((IWriter)this).Number32Array(name, f);
      else if (array is double[] d)
        ((IWriter)this).Number64Array(name, d);
      else if (array is string[] s)
        ((IWriter)this).StringArray(name, s);
      else
        throw new InvalidOperationException("GenericArray cannot be called for type " + typeof(T).FullName + ".");
    }
  }
}
