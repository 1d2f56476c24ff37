// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSData, a byte buffer.
namespace Foundation
{
  public class NSData : NSObject
  {
    public nuint Length { get; }

    public static NSData FromString(string s) => throw ObjCRuntime.MacOnly.Error;
  }
}
