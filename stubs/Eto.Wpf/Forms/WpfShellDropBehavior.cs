// Compile-only stand-in for Eto.Wpf (not served; WPF cannot run here): Eto.Wpf.Forms.WpfShellDropBehavior, shell drag-and-drop images for a WPF element.
using System.Windows;

namespace Eto.Wpf.Forms
{
  public class WpfShellDropBehavior
  {
    public WpfShellDropBehavior(FrameworkElement control) { }
  }
}
