// Stand-in for the host SDK: Rhino.DocumentEventArgs, sent with document events.
using System;

namespace Rhino
{
  public class DocumentEventArgs : EventArgs
  {
    internal DocumentEventArgs(RhinoDoc doc)
    {
      Document = doc;
    }

    public RhinoDoc Document { get; }
    public uint DocumentSerialNumber => Document?.RuntimeSerialNumber ?? 0;
  }
}
