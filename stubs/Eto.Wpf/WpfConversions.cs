// Compile-only stand-in for Eto.Wpf (not served; WPF cannot run here): Eto.Wpf.WpfConversions, colour conversions between Eto and WPF.
using System.Windows.Media;

namespace Eto.Wpf
{
  public static class WpfConversions
  {
    public static Color ToWpf(this Eto.Drawing.Color value) => Color.FromArgb((byte)value.Ab, (byte)value.Rb, (byte)value.Gb, (byte)value.Bb);

    public static Brush ToWpfBrush(this Eto.Drawing.Color value) => new SolidColorBrush(value.ToWpf());

    public static Eto.Drawing.Color ToEto(this Color value) => Eto.Drawing.Color.FromArgb(value.R, value.G, value.B, value.A);
  }
}
