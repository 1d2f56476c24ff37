// Compile-only stand-in for the macOS bindings (Xamarin.Mac): AppKit.NSEdgeInsets. It keeps its values.
namespace AppKit
{
  public struct NSEdgeInsets
  {
    public nfloat Top { get; set; }
    public nfloat Left { get; set; }
    public nfloat Bottom { get; set; }
    public nfloat Right { get; set; }
  }
}
