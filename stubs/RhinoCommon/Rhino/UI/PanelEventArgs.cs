// Stand-in for the host SDK: Rhino.UI.PanelEventArgs, sent when a panel is closed.
using System;

namespace Rhino.UI
{
  public class PanelEventArgs : EventArgs
  {
    internal PanelEventArgs(Guid panelId, uint documentSerialNumber)
    {
      PanelId = panelId;
      DocumentSerialNumber = documentSerialNumber;
    }

    public Guid PanelId { get; }
    public uint DocumentSerialNumber { get; }
    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
  }
}
