// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSMenu and NSMenuItem.
using Foundation;

namespace AppKit
{
  public class NSMenu : NSObject
  {
  }

  public class NSMenuItem : NSObject
  {
    public virtual NSImage Image { get; set; }
  }
}
