// Stand-in for the older node editor's SDK: the untyped view of a data tree.
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
  public interface IGH_Structure
  {
    int PathCount { get; }
    bool IsEmpty { get; }
    IList<GH_Path> Paths { get; }
    IList<IList> StructureProxy { get; }
    IList get_Branch(GH_Path path);
    IList get_Branch(int index);
    GH_Path get_Path(int index);
    void Clear();
    IEnumerable<IGH_Goo> AllData(bool skipNulls);
  }
}
