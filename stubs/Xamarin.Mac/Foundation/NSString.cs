// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSString, an Objective-C string.
namespace Foundation
{
  public class NSString : NSObject
  {
    public NSString() { }
    public NSString(string str) { }

    public static implicit operator string(NSString str) => str?.ToString();
    public static explicit operator NSString(string str) => str == null ? null : new NSString(str);
  }
}
