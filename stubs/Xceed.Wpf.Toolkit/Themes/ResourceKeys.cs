// Compile-only stand-in for Xceed.Wpf.Toolkit (not served; WPF cannot run here): Xceed.Wpf.Toolkit.Themes.ResourceKeys, the theme's brush keys.
using System.Windows;

namespace Xceed.Wpf.Toolkit.Themes
{
  public static class ResourceKeys
  {
    public static readonly ComponentResourceKey ControlNormalBorderKey = new ComponentResourceKey(typeof(ResourceKeys), "ControlNormalBorderKey");
    public static readonly ComponentResourceKey ControlMouseOverBorderKey = new ComponentResourceKey(typeof(ResourceKeys), "ControlMouseOverBorderKey");
    public static readonly ComponentResourceKey ControlSelectedBorderKey = new ComponentResourceKey(typeof(ResourceKeys), "ControlSelectedBorderKey");
  }
}
