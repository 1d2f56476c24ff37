// Compile-only stand-in for Eto.Wpf (not served; WPF cannot run here): Eto.Wpf.Forms.Controls.ScrollableHandler, the WPF handler of Eto's Scrollable.
using Eto.Forms;

namespace Eto.Wpf.Forms.Controls
{
  public class ScrollableHandler
  {
    public BorderType Border { get; set; }
  }
}
