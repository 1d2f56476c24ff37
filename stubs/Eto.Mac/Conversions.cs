// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.MacConversions, conversions between
// Eto's drawing types and AppKit's. They need AppKit.
using AppKit;
using Eto.Drawing;

namespace Eto.Mac
{
  public static class MacConversions
  {
    public static NSColor ToNSUI(this Color color) => throw MacOnly.Error;
    public static Color ToEto(this NSColor color) => throw MacOnly.Error;
    public static NSFont ToNS(this Font font) => throw MacOnly.Error;
    public static NSImage ToNS(this Image image) => throw MacOnly.Error;
  }
}
