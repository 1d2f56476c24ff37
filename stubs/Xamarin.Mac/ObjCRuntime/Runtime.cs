// Compile-only stand-in for the macOS bindings (Xamarin.Mac): ObjCRuntime.Runtime, the bridge between
// managed and Objective-C objects. Its events are kept; looking up native objects needs the runtime.
namespace ObjCRuntime
{
  public static class Runtime
  {
    public static event AssemblyRegistrationHandler AssemblyRegistration;
    public static event MarshalObjectiveCExceptionHandler MarshalObjectiveCException;
    public static event MarshalManagedExceptionHandler MarshalManagedException;

    public static T GetNSObject<T>(IntPtr ptr) where T : Foundation.NSObject => throw MacOnly.Error;
  }

  public delegate void AssemblyRegistrationHandler(object sender, AssemblyRegistrationEventArgs args);
  public delegate void MarshalObjectiveCExceptionHandler(object sender, MarshalObjectiveCExceptionEventArgs args);
  public delegate void MarshalManagedExceptionHandler(object sender, MarshalManagedExceptionEventArgs args);
}
