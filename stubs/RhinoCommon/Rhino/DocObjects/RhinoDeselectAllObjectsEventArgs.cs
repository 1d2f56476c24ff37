// Stand-in for the host SDK: Rhino.DocObjects.RhinoDeselectAllObjectsEventArgs, sent when every object is deselected.
using System;

namespace Rhino.DocObjects
{
  public class RhinoDeselectAllObjectsEventArgs : EventArgs
  {
    internal RhinoDeselectAllObjectsEventArgs(RhinoDoc doc, int count)
    {
      Document = doc;
      ObjectCount = count;
    }

    public RhinoDoc Document { get; }
    public int ObjectCount { get; }
  }
}
