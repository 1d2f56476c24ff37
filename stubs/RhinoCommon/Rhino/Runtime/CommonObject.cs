// Stand-in for the host SDK: Rhino.Runtime.CommonObject, the base of geometry and other objects
// that the host keeps natively; here a plain managed object. Plug-in wrappers of their own native
// classes (part 043) use its pointer plumbing: a const object finds its pointer through its parent
// (_InternalGetConstPointer), a non-const one owns its pointer, and asking a const object for its
// non-const pointer makes it own a duplicate (_InternalDuplicate).
using System;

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

    /// <summary>The object's data as JSON text.</summary>
    public string ToJSON(FileIO.SerializationOptions options) => JsonData();

    internal virtual string JsonData() => null;

    /// <summary>The host rebuilds an object from its native JSON archive; there is no native archive here, so none is read (null).</summary>
    public static CommonObject FromJSON(string json) => null;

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
