// Compile-only stand-in for the macOS bindings (Xamarin.Mac): the event data of ObjCRuntime.Runtime's
// events (assembly registration, exceptions crossing between Objective-C and managed code).
using System.Reflection;

namespace ObjCRuntime
{
  public class AssemblyRegistrationEventArgs : EventArgs
  {
    public bool Register { get; set; }
    public AssemblyName AssemblyName { get; }
  }

  public enum MarshalObjectiveCExceptionMode { Default, UnwindManagedCode, ThrowManagedException, Abort, Disable }

  public enum MarshalManagedExceptionMode { Default, UnwindNativeCode, ThrowObjectiveCException, Abort, Disable }

  public class MarshalObjectiveCExceptionEventArgs
  {
    public Foundation.NSException Exception { get; set; }
    public MarshalObjectiveCExceptionMode ExceptionMode { get; set; }
  }

  public class MarshalManagedExceptionEventArgs
  {
    public Exception Exception { get; set; }
    public MarshalManagedExceptionMode ExceptionMode { get; set; }
  }
}
