// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSAttributedString (with the
// AppKit size of its drawn text) and NSFormatter.
using CoreGraphics;

namespace Foundation
{
  public class NSAttributedString : NSObject
  {
    public CGSize Size { get; }
  }

  public class NSFormatter : NSObject
  {
  }
}
