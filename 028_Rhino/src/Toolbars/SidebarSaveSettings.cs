using System;

namespace Toolbars
{
  /// <summary>Which toolbar group (of which file) a side bar (the first, or another) shows.</summary>
  class SidebarSaveSettings
  {
    readonly Guid m_dock_bar_id;
    readonly bool m_is_sidebar1;

    public SidebarSaveSettings(Guid dockBarId, Guid fileId, Guid groupId, bool isSidebar1)
    {
      m_dock_bar_id = dockBarId;
      GuidFile = fileId;
      GuidGroup = groupId;
      m_is_sidebar1 = isSidebar1;
    }

    public Guid GuidFile { get; set; }
    public Guid GuidGroup { get; set; }
  }
}
