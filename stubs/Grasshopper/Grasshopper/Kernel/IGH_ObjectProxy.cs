// Stand-in for the older node editor's SDK: what the component server knows of an object type (its id and type).
using System;

namespace Grasshopper.Kernel
{
  public interface IGH_ObjectProxy
  {
    Guid Guid { get; }
    Type Type { get; }
  }
}
