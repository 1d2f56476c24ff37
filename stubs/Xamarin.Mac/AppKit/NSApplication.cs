// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSApplication, the application and
// its event loop.
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public class NSApplication : NSResponder
  {
    public static NSApplication SharedApplication => throw MacOnly.Error;
    public static NSString WillBecomeActiveNotification => throw MacOnly.Error;
    public static NSString DidResignActiveNotification => throw MacOnly.Error;

    /// <summary>
    /// Plain defaults in this stub; AppKit reads these from the running application.
    /// </summary>
    public virtual NSWindow KeyWindow { get; }
    public virtual NSEvent CurrentEvent { get; }
    public virtual bool Active { get; }

    public virtual NSEvent NextEvent(NSEventMask mask, NSDate expiration, NSRunLoopMode mode, bool deqFlag) => throw MacOnly.Error;
    public virtual void SendEvent(NSEvent theEvent) => throw MacOnly.Error;
    public virtual void StopModal() => throw MacOnly.Error;
  }
}
