// Stand-in for the host SDK: Rhino.UI.ObjectPropertiesPageEventArgs, the selected objects a properties page is shown for.
using System;
using Rhino.DocObjects;

namespace Rhino.UI
{
  public class ObjectPropertiesPageEventArgs : EventArgs
  {
    internal ObjectPropertiesPageEventArgs(RhinoDoc doc, RhinoObject[] objects)
    {
      Document = doc;
      Objects = objects;
    }

    public RhinoDoc Document { get; }
    public uint DocRuntimeSerialNumber => Document?.RuntimeSerialNumber ?? 0;
    public RhinoObject[] Objects { get; }
  }
}
