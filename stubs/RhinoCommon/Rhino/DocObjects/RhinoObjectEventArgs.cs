// Stand-in for the host SDK: Rhino.DocObjects.RhinoObjectEventArgs, sent when an object is added, deleted or undeleted.
using System;

namespace Rhino.DocObjects
{
  public class RhinoObjectEventArgs : EventArgs
  {
    internal RhinoObjectEventArgs(RhinoObject obj)
    {
      TheObject = obj;
    }

    public RhinoObject TheObject { get; }
    public Guid ObjectId => TheObject.Id;
  }
}
