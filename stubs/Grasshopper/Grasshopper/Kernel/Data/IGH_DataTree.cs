// Stand-in for the older node editor's SDK: a data tree of a script (DataTree<T>): its paths and branches.
using System.Collections;
using System.Collections.Generic;

namespace Grasshopper.Kernel.Data
{
  public interface IGH_DataTree
  {
    int BranchCount { get; }
    IList<GH_Path> Paths { get; }
    IList Branch(GH_Path path);
  }
}
