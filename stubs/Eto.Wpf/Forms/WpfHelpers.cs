// Compile-only stand-in for Eto.Wpf (not served; WPF cannot run here): Eto.Forms.WpfHelpers, conversions between Eto and WPF windows and controls.
using System;
using System.Windows;

namespace Eto.Forms
{
  public static class WpfHelpers
  {
    public static FrameworkElement ToNative(this Control control, bool attach = false) => throw new PlatformNotSupportedException("Eto.Wpf stand-in: compile only.");

    public static Window ToEtoWindow(IntPtr windowHandle) => throw new PlatformNotSupportedException("Eto.Wpf stand-in: compile only.");
  }
}
