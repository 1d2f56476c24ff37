// Stand-in for the older node editor's SDK: a type hint of a script parameter: the C# type name the
// script sees the parameter as, and the cast of incoming data to that type.
using System;

namespace Grasshopper.Kernel.Parameters
{
  public interface IGH_TypeHint
  {
    Guid HintID { get; }
    string TypeName { get; }
    bool Cast(object data, out object target);
  }
}
