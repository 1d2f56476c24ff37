// Stand-in for the host SDK: Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs, sent when an object's attributes change.
using System;

namespace Rhino.DocObjects
{
  public class RhinoModifyObjectAttributesEventArgs : EventArgs
  {
    internal RhinoModifyObjectAttributesEventArgs(RhinoDoc doc, RhinoObject obj)
    {
      Document = doc;
      RhinoObject = obj;
    }

    public RhinoDoc Document { get; }
    public RhinoObject RhinoObject { get; }
  }
}
