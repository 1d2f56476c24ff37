// Stand-in for the older node editor's SDK: an object type the component server knows.
using System;

namespace Grasshopper.Kernel
{
  public class GH_ObjectProxy : IGH_ObjectProxy
  {
    public GH_ObjectProxy(Guid guid, Type type)
    {
      Guid = guid;
      Type = type;
    }

    public Guid Guid { get; }
    public Type Type { get; }
  }
}
