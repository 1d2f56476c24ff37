/*
 * Supplies the tool bar button size that TabPanelDockBar sizes panels by, always 24 by 24 whatever
 * applyDpiScale says.
 */
namespace RhinoWindows.Runtime
{
  using Rhino.UI.Internal;
  using System.Drawing;

#pragma warning disable SA1649 // File name should match first type name

  internal static class RuiSettings
#pragma warning restore SA1649 // File name should match first type name
  {
    public static Size ToolBarButtonSize(bool applyDpiScale)
    {
      return new Size(24,24);
    }
  }
}
