// Compile-only stand-in for Eto.Mac (Eto's macOS platform): the error every member that needs AppKit
// throws. macOS is not here.
namespace Eto.Mac
{
  internal static class MacOnly
  {
    public static PlatformNotSupportedException Error => new PlatformNotSupportedException("macOS only: Eto.Mac is a compile-only stand-in here.");
  }
}
