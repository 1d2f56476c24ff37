// Stand-in for the host SDK: Rhino.UI.Internal.TabPanels.TabPanelDockBars, sizes of the host's panel dock bars (in pixels).
namespace Rhino.UI.Internal.TabPanels
{
  public static class TabPanelDockBars
  {
    public static int FloatingVerticalAllDecorations => 0;
    public static int FloatingHorizontalAllDecorations => 0;
  }
}
