// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.EtoWindow, the NSWindow that
// Eto.Mac's dialogs are, with the window that owns it.
using AppKit;

namespace Eto.Mac.Forms
{
  public class EtoWindow : NSWindow
  {
    public NSWindow OwnerWindow { get; set; }
  }
}
