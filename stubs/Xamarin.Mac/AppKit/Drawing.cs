// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit's drawing objects (NSColor,
// NSColorList, NSImage, NSFont, NSBezierPath, NSShadow, NSAppearance). They need AppKit.
using System.IO;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public class NSAppearance : NSObject
  {
  }

  public class NSColor : NSObject
  {
    /// <summary>
    /// These colours and the drawing calls below throw MacOnly.Error here, where Xamarin.Mac
    /// returns AppKit's objects.
    /// </summary>
    public static NSColor Clear => throw MacOnly.Error;
    public static NSColor Shadow => throw MacOnly.Error;
    public static NSColor WindowBackground => throw MacOnly.Error;

    public static NSColor GetColor(string colorName, Func<NSAppearance, NSColor> dynamicProvider) => throw MacOnly.Error;

    public virtual void Set() => throw MacOnly.Error;
    public virtual void SetFill() => throw MacOnly.Error;
  }

  public class NSColorList : NSObject
  {
    public NSColorList(string name) { }

    public virtual bool IsEditable { get; }

    public virtual void InsertColor(NSColor color, string key, nint location) => throw MacOnly.Error;
  }

  public class NSImage : NSObject
  {
    public virtual bool Template { get; set; }

    public static NSImage FromStream(Stream stream) => throw MacOnly.Error;
    public static NSImage ImageNamed(NSImageName name) => throw MacOnly.Error;
  }

  public class NSFont : NSObject
  {
  }

  public class NSBezierPath : NSObject
  {
    public static void FillRect(CGRect rect) => throw MacOnly.Error;
  }

  public class NSShadow : NSObject
  {
    public virtual NSColor ShadowColor { get; set; }
    public virtual nfloat ShadowBlurRadius { get; set; }
  }
}
