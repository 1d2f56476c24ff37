// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSDate and the run-loop modes.
namespace Foundation
{
  public class NSDate : NSObject
  {
    public static NSDate DistantFuture => throw ObjCRuntime.MacOnly.Error;
    public static NSDate DistantPast => throw ObjCRuntime.MacOnly.Error;
  }

  public enum NSRunLoopMode
  {
    Default,
    Common,
    ConnectionReply,
    ModalPanel,
    EventTracking,
  }
}
