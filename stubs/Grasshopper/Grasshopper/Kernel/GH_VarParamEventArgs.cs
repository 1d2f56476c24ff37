// Stand-in for the older node editor's SDK: names the parameter slot a variable-parameter component
// is asked about.
using System;

namespace Grasshopper.Kernel
{
  public class GH_VarParamEventArgs : EventArgs
  {
    public GH_VarParamEventArgs(GH_VarParamSide side, int index)
    {
      Side = side;
      Index = index;
    }

    public GH_VarParamSide Side { get; }
    public int Index { get; }
  }
}
