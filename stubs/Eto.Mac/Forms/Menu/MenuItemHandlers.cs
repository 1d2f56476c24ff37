// Compile-only stand-in for Eto.Mac (Eto's macOS platform): the handlers of Eto's ButtonMenuItem and
// SubMenuItem over NSMenuItem, with whether the item shows its image.
using AppKit;
using Eto.Forms;

namespace Eto.Mac.Forms.Menu
{
  public class ButtonMenuItemHandler : WidgetHandler<NSMenuItem, ButtonMenuItem, ButtonMenuItem.ICallback>
  {
    public bool ShowImage { get; set; }
  }

  public class SubMenuItemHandler : WidgetHandler<NSMenuItem, SubMenuItem, SubMenuItem.ICallback>
  {
    public bool ShowImage { get; set; }
  }
}
