// Compile-only stand-in for the macOS bindings (Xamarin.Mac): ObjCRuntime.Selector, an Objective-C
// selector; registering one needs the Objective-C runtime.
namespace ObjCRuntime
{
  public class Selector
  {
    public Selector(string name) => throw MacOnly.Error;

    public IntPtr Handle { get; }

    public static IntPtr GetHandle(string name) => throw MacOnly.Error;
  }
}
