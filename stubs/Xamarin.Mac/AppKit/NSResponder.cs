// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSResponder, the base of views and
// windows in the responder chain.
using Foundation;

namespace AppKit
{
  public class NSResponder : NSObject
  {
    public NSResponder() { }
    protected NSResponder(ObjCRuntime.NativeHandle handle) : base(handle) { }

    public virtual NSMenu Menu { get; set; }
  }
}
