using System;
using System.Collections.Generic;

namespace Toolbars.InteropWrappers
{
  /// <summary>
  /// A menu of the host's main menu, or an item of one, as the core describes it: its text, ids and
  /// position, and its items (an item with a sub-menu opens it).
  /// </summary>
  class MRuiCreateMenu
  {
    public string m_sMenuString = string.Empty;
    public uint m_RuntimeMenuItemID;
    public int m_iMenuItemIndex = -1;
    public Guid m_idFile;
    public Guid m_idMenu;
    public Guid m_idMenuItem;
    public bool m_bIsSeporator;
    public MRuiCreateMenu m_SubMenu;
    public readonly List<MRuiCreateMenu> m_MenuItems = new List<MRuiCreateMenu>();
  }
}
