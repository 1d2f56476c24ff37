/*
 * Wraps a native interrupter handle so that a CancellationToken can stop a native operation. The
 * handle is created by the constructor, a registered token's cancellation calls RequestInterrupt
 * on it, and NonConstPointer hands it to native calls. Dispose releases the token registration and
 * deletes the handle.
 */
using System;
using System.Threading;

//////////////////////////////////////////////////////////////////////////
// This is an OpenVDB class
namespace ShrinkWrap
{
  class Interrupter : IDisposable
  {
    CancellationTokenRegistration m_registration;
    IntPtr m_ptr = IntPtr.Zero;

    public Interrupter()
    {
      m_ptr = UnsafeNativeMethods.VDB_Interrupter_New();
    }

    /// <summary>
    /// Request interruption.
    /// </summary>
    public void RequestInterrupt()
    {
      UnsafeNativeMethods.VDB_Interrupter_Interrupt(m_ptr);
    }

    /// <summary>
    /// Returns null for CancellationToken.None, so callers must accept a null interrupter.
    /// Otherwise the registration is kept so that Dispose can unhook the callback.
    /// </summary>
    public static Interrupter CreateFromCancellationToken(CancellationToken cancelToken)
    {
      if (cancelToken != CancellationToken.None)
      {
        Interrupter interrupter = new Interrupter();
        interrupter.m_registration = cancelToken.Register(interrupter.RequestInterrupt);
        return interrupter;
      }
      return null;
    }

    public IntPtr NonConstPointer()
    {
      return m_ptr;
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    ~Interrupter()
    {
      Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_registration.Dispose();
      }
      // Zeroing the pointer after deletion stops a second Dispose from deleting the handle again.
      if (IntPtr.Zero != m_ptr)
      {
        UnsafeNativeMethods.VDB_Interrupter_Delete(m_ptr);
        m_ptr = IntPtr.Zero;
      }
    }
  }
}
