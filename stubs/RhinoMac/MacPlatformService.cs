// Compile-only stand-in for part 020's platform helpers (RhinoMac.MacPlatformService, not in the repository;
// compiled into RhinoMac): the macOS version, images as NSImage, colours archived in the user defaults.
// Images go through RhinoMac.View.ToNSImage; the rest needs macOS and throws PlatformNotSupportedException.
using System;
using System.Drawing;
using AppKit;
using Foundation;

namespace RhinoMac
{
  static class MacPlatformService
  {
    static PlatformNotSupportedException NotMac => new PlatformNotSupportedException("macOS only.");

    internal static string GetOperatingSystemVersion() => throw NotMac;
    internal static NSImage ToNSImage(Image image) => View.ToNSImage(image);
    internal static bool TryGetColor(NSData data, out Color color) => throw NotMac;
  }
}
