using System;
namespace ConstraintsUI.ConstraintsSDK
{
  /// <summary>
  /// Implemented by all wrappers of native classes. Provides the native
  /// pointer and the lifetime state used to interface with the native class.
  /// </summary>
  interface CppBase : IDisposable
  {
    /// <summary>
    /// Pointer to the native instance wrapped by this object.
    /// </summary>
    IntPtr CppPtr
    {
      get;
      set;
    }

    /// <summary>
    /// Whether this wrapper owns the native instance and may delete it.
    /// </summary>
    bool CanDelete
    {
      get;
      set;
    }

    bool Disposed
    {
      get;
      set;
    }

  }
}
