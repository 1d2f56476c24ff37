// Stand-in for the host SDK: Rhino.UI.Controls.ViewControl, an Eto control that hosts one of the host's
// native views, which a platform handler (IViewControlHandler) embeds; CRhinoView names that native view.
// There are no native views here and nothing creates one.
using System;
using Eto;

namespace Rhino.UI.Controls
{
  [Handler(typeof(IViewControlHandler))]
  public class ViewControl : Eto.Forms.Control
  {
    /// <summary>The platform handler that embeds a native view.</summary>
    public interface IViewControlHandler : Eto.Forms.Control.IHandler
    {
    }

    /// <summary>A native view of the host: its serial number and its native window.</summary>
    public class CRhinoView
    {
      public uint RuntimeSerialNumber { get; set; }
      public IntPtr Window { get; set; }
    }
  }
}
