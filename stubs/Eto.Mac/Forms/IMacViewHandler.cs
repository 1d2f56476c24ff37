// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.IMacViewHandler, what every
// AppKit view handler offers.
namespace Eto.Mac.Forms
{
  public interface IMacViewHandler
  {
    bool UseNSBoxBackgroundColor { get; set; }
  }
}
