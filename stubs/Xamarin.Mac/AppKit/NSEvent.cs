// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSEvent, an input event.
using Foundation;

namespace AppKit
{
  public class NSEvent : NSObject
  {
    public virtual NSWindow Window { get; }
  }
}
