// Stand-in for the host SDK: Rhino.DocObjects.RhinoObjectSelectionEventArgs, sent when objects are selected or deselected.
using System;

namespace Rhino.DocObjects
{
  public class RhinoObjectSelectionEventArgs : EventArgs
  {
    internal RhinoObjectSelectionEventArgs(RhinoDoc doc, bool selected, RhinoObject[] objects)
    {
      Document = doc;
      Selected = selected;
      RhinoObjects = objects;
    }

    public RhinoDoc Document { get; }
    public bool Selected { get; }
    public RhinoObject[] RhinoObjects { get; }
  }
}
