// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit's text objects (NSText, NSTextView,
// NSParagraphStyle, NSMutableParagraphStyle, NSTextTab).
using Foundation;
using ObjCRuntime;

namespace AppKit
{
  public class NSText : NSView
  {
  }

  public class NSTextView : NSText
  {
    public virtual NSParagraphStyle DefaultParagraphStyle { get; set; }

    public virtual void InsertText(NSObject insertString) => throw MacOnly.Error;
  }

  public class NSParagraphStyle : NSObject
  {
  }

  public class NSMutableParagraphStyle : NSParagraphStyle
  {
    public NSMutableParagraphStyle() { }

    public virtual NSTextTab[] TabStops { get; set; }
  }

  public class NSTextTab : NSObject
  {
    public NSTextTab(NSTextTabType type, nfloat location) { }
  }
}
