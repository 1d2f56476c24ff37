// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Platform. It registers no handlers:
// the AppKit handlers need macOS.
namespace Eto.Mac
{
  public class Platform : Eto.Platform
  {
    public override string ID => "Mac64";

    public override bool IsDesktop => true;

    public override bool IsMac => true;
  }
}
