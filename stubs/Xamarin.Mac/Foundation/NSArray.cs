// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSArray and NSMutableArray.
namespace Foundation
{
  public class NSArray : NSObject
  {
    public nuint Count { get; }

    public T GetItem<T>(nuint index) where T : NSObject => throw ObjCRuntime.MacOnly.Error;

    public static NSArray FromStrings(params string[] items) => throw ObjCRuntime.MacOnly.Error;
  }

  public class NSMutableArray : NSArray
  {
    /// <summary>
    /// Unlike Xamarin.Mac, which makes an empty mutable array, this constructor throws, because it
    /// chains to NSObject's constructor.
    /// </summary>
    public NSMutableArray(nuint capacity) { }

    public void Add(NSObject obj) => throw ObjCRuntime.MacOnly.Error;
  }
}
