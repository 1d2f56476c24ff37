// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.ColorDialogHandler, the handler of
// Eto's ColorDialog over the shared NSColorPanel. Showing the panel needs AppKit.
using AppKit;
using Eto.Drawing;
using Eto.Forms;
using Foundation;

namespace Eto.Mac.Forms
{
  public class ColorDialogHandler : WidgetHandler<NSColorPanel, ColorDialog, ColorDialog.ICallback>, ColorDialog.IHandler
  {
    public Color Color { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public bool AllowAlpha { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public bool SupportsAllowAlpha => throw MacOnly.Error;

    public virtual DialogResult ShowDialog(Window parent) => throw MacOnly.Error;

    protected virtual void OnWillClose(NSNotification notification) => throw MacOnly.Error;
    protected virtual void OnDidResignKey(NSNotification notification) => throw MacOnly.Error;
  }
}
