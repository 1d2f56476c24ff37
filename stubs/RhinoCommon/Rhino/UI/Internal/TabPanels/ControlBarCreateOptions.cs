// Stand-in for the host SDK: Rhino.UI.Internal.TabPanels.ControlBarCreateOptions, what the host hands the
// platform layer (IPanelsService.CreateDockBar) to create a panel's dock bar.
using System;
using System.Drawing;
using Rhino.UI.Internal.RuiIo;

namespace Rhino.UI.Internal.TabPanels
{
  public class ControlBarCreateOptions
  {
    public Guid Id { get; set; }
    public Guid PlugInId { get; set; }
    public string LocalizedCaption { get; set; }
    public object Content { get; set; }
    public bool Sidebar { get; set; }
    public bool Visible { get; set; }
    public Point FloatPoint { get; set; }
    public Size FloatSize { get; set; }
    public Size DockedSize { get; set; }
    public ControlBarDockLocation ControlLocation { get; set; }
    public uint ControlStyle { get; set; }
    public RuiDockBarInfo PlacementInfo { get; set; }
    public uint RuntimeSerialNumber { get; set; }
  }
}
