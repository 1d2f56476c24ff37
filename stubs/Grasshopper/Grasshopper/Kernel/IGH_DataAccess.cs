// Stand-in for the older node editor's SDK: what one solution step of a component reads from its
// inputs and writes to its outputs.
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
  public interface IGH_DataAccess
  {
    int Iteration { get; }
    bool GetData<T>(int index, ref T destination);
    bool GetDataList<T>(int index, List<T> list);
    bool SetData(int paramIndex, object data);
    bool SetDataList(int paramIndex, IEnumerable data);
    /// <summary>The whole data tree of a tree-access input.</summary>
    bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
    bool SetDataTree(int paramIndex, IGH_Structure tree);
    bool SetDataTree(int paramIndex, IGH_DataTree tree);
    void DisableGapLogic(int paramIndex);
    int Util_CountNullRefs<T>(List<T> L);
    List<T> Util_RemoveNullRefs<T>(List<T> L);
  }
}
