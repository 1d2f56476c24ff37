// Stand-in for the host SDK: Rhino.DocObjects.RhinoReplaceObjectEventArgs, sent when an object is replaced.
using System;

namespace Rhino.DocObjects
{
  public class RhinoReplaceObjectEventArgs : EventArgs
  {
    internal RhinoReplaceObjectEventArgs(RhinoDoc doc, RhinoObject oldObject, RhinoObject newObject)
    {
      Document = doc;
      NewRhinoObject = newObject;
    }

    public RhinoDoc Document { get; }
    public Guid ObjectId => NewRhinoObject.Id;
    public RhinoObject NewRhinoObject { get; }
  }
}
