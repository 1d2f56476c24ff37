// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSSet<T>.
namespace Foundation
{
  public class NSSet<T> : NSObject where T : NSObject
  {
    public NSSet(params T[] objs) { }
  }
}
