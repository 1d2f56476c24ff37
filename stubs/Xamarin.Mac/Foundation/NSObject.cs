// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSObject, the base of every
// Objective-C object. Making one needs the Objective-C runtime, so every constructor throws.
using ObjCRuntime;

namespace Foundation
{
  public class NSObject : IDisposable
  {
    public NSObject() => throw MacOnly.Error;
    protected NSObject(NativeHandle handle) => throw MacOnly.Error;
    protected NSObject(NativeHandle handle, bool owns) => throw MacOnly.Error;

    public virtual NativeHandle Handle { get; }
    public virtual Class Class { get; }
    protected bool IsDirectBinding { get; set; }

    public static NSObject FromObject(object obj) => throw MacOnly.Error;

    public virtual void SetValueForKey(NSObject value, NSString key) => throw MacOnly.Error;
    public virtual NSObject ValueForKey(NSString key) => throw MacOnly.Error;
    public virtual bool RespondsToSelector(Selector sel) => throw MacOnly.Error;
    public virtual void PerformSelector(Selector selector, NSObject withObject, double afterDelay) => throw MacOnly.Error;
    public virtual NSObject MutableCopy() => throw MacOnly.Error;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
  }
}
