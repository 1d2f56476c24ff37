/*
 * Stores preferences as a dictionary of serialized elements keyed by string. Each setter writes
 * its value to a memory stream through the subclass's CreateWriter, rewinds the stream and turns
 * it into an Element with ToElement. Each getter reads back from the stored Element and returns
 * false when the key is absent or the read fails. Read merges keys from a reader into the
 * dictionary without clearing it. Write emits every entry, sorted when a key comparer was given.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Rhino.Runtime.Code.Extensions;
using Rhino.Runtime.Code.Serialization;


namespace Rhino.Runtime.Code.Editor.Aspects
{

  public abstract class AspectPrefs : IAspectPrefs
  {

    /// <summary>
    /// Values are kept already serialized, and Dictionary's default comparer makes the keys ordinal
    /// and case-sensitive.
    /// </summary>
    protected Dictionary<string, Element> m_elements = new Dictionary<string, Element>();
    /// <summary>
    /// This only sets the order used by Write; when it is null, entries are written in dictionary
    /// enumeration order.
    /// </summary>
    protected IComparer<string> m_keyComparer;


    public AspectPrefs()
    { }

    public AspectPrefs(IComparer<string> keyComparer)
    {
      m_keyComparer = keyComparer;
    }

    #region Accessors

    public int Count => m_elements.Count;

    public IEnumerable<string> GetKeys()
    {
      return m_elements.Keys.AsEnumerable();
    }

    public bool TryGetReader(string key, out IReader reader)
    {
      reader = null;

      // A new reader is created over the stored element on each call, and it is not disposed here,
      // so the caller must dispose it.
      if (m_elements.TryGetValue(key, out Element e))
      {
        reader = e.ToReader();
        return true;
      }

      return false;
    }

    #endregion

    #region Primitive values

    public bool TryGetString(string key, out string value)
    {
      return TryGetPrimitive(key, out value);
    }

    public void SetString(string key, string value)
    {
      SetPrimitive(key, value);
    }

    public bool TryGetBoolean(string key, out bool? value)
    {
      return TryGetPrimitive(key, out value);
    }

    public void SetBoolean(string key, bool value)
    {
      SetPrimitive(key, value);
    }

    #endregion

    #region Data serializables

    public bool TryGet<T>(string key, out T value) where T : ISerializable
    {
      value = default(T);

      if (m_elements.TryGetValue(key, out Element e))
      {
        using (var reader = e.ToReader())
        using (var single = reader.ToSingle<T>())
        {
          // A key that exists but whose content cannot be read as T also returns false.
          if (single.TryRead(out value))
          {
            return true;
          }
        }
      }

      return false;
    }

    public void Set<T>(string key, T value) where T : ISerializable
    {
      using (var stream = new MemoryStream())
      {
        using (var writer = CreateWriter(stream))
        using (var single = writer.ToSingle<T>())
        {
          single.Write(value);
        }

        // The writer's using scope has already closed, and the stream is rewound so ToElement
        // reads from the first byte.
        stream.Position = 0;
        // This replaces any existing entry for the key, whatever type was stored there before.
        m_elements[key] = ToElement(stream);
      }
    }

    #endregion

    #region Enumerable serializables

    public bool TryGetArray<T>(string key, out T[] value) where T : ISerializable
    {
      value = null;

      if (m_elements.TryGetValue(key, out Element e))
      {
        using (var reader = e.ToReader())
        using (var stream = reader.ToArray<T>())
        {
          if (stream.TryReadArray(out value))
          {
            return true;
          }
        }
      }

      return false;
    }

    public void SetArray<T>(string key, T[] value) where T : ISerializable
    {
      using (var stream = new MemoryStream())
      {
        using (var writer = CreateWriter(stream))
        using (var list = writer.ToArray<T>())
        {
          list.WriteArray(value);
        }

        stream.Position = 0;
        m_elements[key] = ToElement(stream);
      }
    }

    #endregion

    public bool Unset(string key)
    {
      // Returns false when the key was not present.
      return m_elements.Remove(key);
    }

    #region Helpers

    protected bool TryGetPrimitive<T>(string key, out T value)
    {
      value = default(T);

      if (m_elements.TryGetValue(key, out Element e))
      {
        using (var reader = e.ToReader())
        using (var prim = reader.ToPrimitive<T>())
        {
          if (prim.TryRead(out value))
          {
            return true;
          }
        }
      }

      return false;
    }

    protected void SetPrimitive<T>(string key, T value)
    {
      using (var stream = new MemoryStream())
      {
        using (var writer = CreateWriter(stream))
        using (var prim = writer.ToPrimitive<T>())
        {
          prim.Write(value);
        }

        stream.Position = 0;
        m_elements[key] = ToElement(stream);
      }
    }

    protected abstract IWriter CreateWriter(Stream stream);

    protected abstract Element ToElement(Stream stream);

    #endregion

    #region ISerializable

    public virtual void Read(IReader reader)
    {
      foreach (var key in reader.GetKeys())
      {
        // Matching keys are replaced and keys missing from the reader are kept, so repeated reads
        // accumulate entries.
        m_elements[key] = reader.GetElement(key);
      }
    }

    public virtual void Write(IWriter writer)
    {
      var pairs = (IEnumerable<KeyValuePair<string, Element>>)m_elements;
      var comparer = m_keyComparer;

      if (comparer != null)
      {
        // OrderBy is stable, so keys the comparer treats as equal keep their dictionary order.
        pairs = pairs.OrderBy(p => p.Key, comparer);
      }

      foreach (var pair in pairs)
      {
        writer.WriteElement(pair.Key, pair.Value);
      }
    }

    #endregion
  }

}
