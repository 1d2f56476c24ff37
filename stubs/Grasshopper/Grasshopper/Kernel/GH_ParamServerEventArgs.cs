// Stand-in for the older node editor's SDK: tells which parameter of a component changed, and how.
using System;

namespace Grasshopper.Kernel
{
  public class GH_ParamServerEventArgs : EventArgs
  {
    public GH_ParamServerEventArgs(GH_ParameterSide side, int index, GH_ObjectChangedEventArgs original)
    {
      ParameterSide = side;
      ParameterIndex = index;
      OriginalArguments = original;
    }

    public GH_ParameterSide ParameterSide { get; }
    public int ParameterIndex { get; }
    public GH_ObjectChangedEventArgs OriginalArguments { get; }
  }
}
