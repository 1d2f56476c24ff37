// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSNotification and
// NSNotificationCenter.
namespace Foundation
{
  public class NSNotification : NSObject
  {
  }

  public class NSNotificationCenter : NSObject
  {
    public static NSNotificationCenter DefaultCenter => throw ObjCRuntime.MacOnly.Error;

    public NSObject AddObserver(NSString aName, Action<NSNotification> notify) => throw ObjCRuntime.MacOnly.Error;
  }
}
