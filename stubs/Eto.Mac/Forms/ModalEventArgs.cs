// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.ModalEventArgs, a modal session of
// an Eto window (run as a modal window or as a sheet of another window). Running one needs AppKit.
using AppKit;
using Eto.Forms;

namespace Eto.Mac.Forms
{
  public class ModalEventArgs : EventArgs
  {
    public ModalEventArgs(Window window, NSWindow nativeWindow, bool isModal = false, bool isSheet = false)
    {
      NativeWindow = nativeWindow;
    }

    public NSWindow NativeWindow { get; }
    public bool CanRestart { get; set; }

    public void RunModal() => throw MacOnly.Error;
    public void RunSheet(NSWindow parentWindow) => throw MacOnly.Error;
    public void Restart(Action action) => throw MacOnly.Error;
    public void Stop() => throw MacOnly.Error;

    protected virtual bool RunSessionInternal() => throw MacOnly.Error;
  }
}
