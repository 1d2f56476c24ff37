// Compile-only stand-in for the macOS bindings (Xamarin.Mac): ObjCRuntime.Class, an Objective-C class.
namespace ObjCRuntime
{
  public class Class
  {
    public string Name { get; }
  }
}
