// Stand-in for the host's native core: the host's main menu, which the core builds, is not here (the
// host example has no menus), so it is listed with no items.
namespace Toolbars.InteropWrappers
{
  static class RuiUtilities
  {
    /// <summary>Fills the menus with the host's main menu: none here.</summary>
    public static void GetRhinoMainMenus(ref MRuiCreateMenu menus)
    {
      if (menus == null)
        menus = new MRuiCreateMenu();
      menus.m_MenuItems.Clear();
    }
  }
}
