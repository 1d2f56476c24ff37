// Stand-in for the older node editor's SDK: tells what changed on a document object.
using System;

namespace Grasshopper.Kernel
{
  public class GH_ObjectChangedEventArgs : EventArgs
  {
    public GH_ObjectChangedEventArgs(GH_ObjectEventType type)
    {
      Type = type;
    }

    public GH_ObjectEventType Type { get; }
    /// <summary>The name of a custom change, and what the change carries.</summary>
    public string CustomType { get; set; }
    public object Tag { get; set; }
  }
}
