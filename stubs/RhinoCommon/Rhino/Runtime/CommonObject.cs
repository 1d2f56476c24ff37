// Stand-in for the host SDK: Rhino.Runtime.CommonObject, the base of geometry and other objects
// that the host keeps natively; here a plain managed object. Plug-in wrappers of their own native
// classes (part 043) use its pointer plumbing: a const object finds its pointer through its parent
// (_InternalGetConstPointer), a non-const one owns its pointer, and asking a const object for its
// non-const pointer makes it own a duplicate (_InternalDuplicate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Rhino.Runtime
{
  public abstract class CommonObject : IDisposable
  {
    protected CommonObject() { }

    /// <summary>True when the object holds usable data; subclasses refine it.</summary>
    public virtual bool IsValid => !Disposed;

    public bool IsValidWithLog(out string log)
    {
      log = IsValid ? string.Empty : "object is not valid";
      return IsValid;
    }

    public bool Disposed { get; private set; }

    /// <summary>The object's data as JSON text; null for objects with no data to write here.</summary>
    public string ToJSON(FileIO.SerializationOptions options) => JsonData();

    internal virtual string JsonData() => null;

    internal object m__parent;
    IntPtr m_ptr;

    internal void ConstructConstObject(object parentObject, int subobjectIndex) => m__parent = parentObject;
    internal void ConstructNonConstObject(IntPtr nativePointer) => m_ptr = nativePointer;
    internal void ApplyMemoryPressure() { }

    internal virtual IntPtr _InternalGetConstPointer() => IntPtr.Zero;
    internal virtual IntPtr _InternalDuplicate(out bool applymempressure)
    {
      applymempressure = false;
      return IntPtr.Zero;
    }

    /// <summary>The object's own pointer, else the one its parent gives (IntPtr.Zero for plain managed objects).</summary>
    public IntPtr ConstPointer() => m_ptr != IntPtr.Zero ? m_ptr : _InternalGetConstPointer();

    internal IntPtr NonConstPointer()
    {
      if (m_ptr == IntPtr.Zero && m__parent != null)
        m_ptr = _InternalDuplicate(out _);
      return m_ptr;
    }

    /// <summary>
    /// The object's data as JSON: its type and, field by field, the values it keeps (no native archive
    /// stands behind it here, so two objects holding the same data give the same text).
    /// </summary>
    public string ToJSON(FileIO.SerializationOptions options)
    {
      var text = new StringBuilder();
      text.Append("{\"type\":\"").Append(GetType().FullName).Append("\",\"data\":");
      WriteJson(text, this, new HashSet<object>(ReferenceEqualityComparer.Instance));
      return text.Append('}').ToString();
    }

    static void WriteJson(StringBuilder text, object value, HashSet<object> visited)
    {
      switch (value)
      {
        case null: text.Append("null"); return;
        case string s: text.Append('"').Append(s.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"'); return;
        case bool b: text.Append(b ? "true" : "false"); return;
        case Enum e: text.Append(Convert.ToInt64(e, CultureInfo.InvariantCulture)); return;
        case IntPtr _: text.Append('0'); return;
        case IFormattable f when value.GetType().IsPrimitive || value is decimal:
          text.Append('"').Append(f.ToString("R".Length == 1 && (value is double || value is float) ? "R" : null, CultureInfo.InvariantCulture)).Append('"');
          return;
        case Delegate _: text.Append("null"); return;
      }
      if (!value.GetType().IsValueType && !visited.Add(value))
      {
        text.Append("null");
        return;
      }
      if (value is IEnumerable items)
      {
        text.Append('[');
        var first = true;
        foreach (var item in items)
        {
          if (!first) text.Append(',');
          WriteJson(text, item, visited);
          first = false;
        }
        text.Append(']');
        return;
      }
      text.Append('{');
      var separate = false;
      for (var type = value.GetType(); type != null && type != typeof(CommonObject) && type != typeof(object); type = type.BaseType)
      {
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          if (separate) text.Append(',');
          text.Append('"').Append(type.Name).Append('.').Append(field.Name).Append("\":");
          WriteJson(text, field.GetValue(value), visited);
          separate = true;
        }
      }
      text.Append('}');
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      Disposed = true;
    }
  }
}
