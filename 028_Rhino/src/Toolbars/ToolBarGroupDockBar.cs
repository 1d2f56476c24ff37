using System;
using RhinoWindows.Controls;

namespace Toolbars
{
  /// <summary>A dock bar of the host's frame that shows a toolbar group.</summary>
  class ToolBarGroupDockBar : DockBar
  {
    public ToolBarGroupDockBar(Guid plugInId, Guid id, string caption) : base(plugInId, id, caption)
    {
    }

    public ToolBarGroupControl GroupControl { get; } = new ToolBarGroupControl();
  }
}
