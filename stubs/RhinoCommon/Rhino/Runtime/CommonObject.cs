// Stand-in for the host SDK: Rhino.Runtime.CommonObject, the base of geometry and other objects
// that the host keeps natively; here a plain managed object.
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

    /// <summary>No native object stands behind this one: always IntPtr.Zero.</summary>
    public IntPtr ConstPointer() => IntPtr.Zero;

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
