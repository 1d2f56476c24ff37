// Stand-in for the older node editor's SDK: DataTree<T>, the tree a script reads and writes: branches of items by path.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
  public class DataTree<T> : IGH_DataTree
  {
    readonly SortedList<GH_Path, List<T>> m_branches = new SortedList<GH_Path, List<T>>();

    public int BranchCount => m_branches.Count;
    public int DataCount => m_branches.Values.Sum(b => b.Count);
    public IList<GH_Path> Paths => m_branches.Keys;
    public IEnumerable<T> AllData() => m_branches.Values.SelectMany(b => b);

    public GH_Path Path(int index) => m_branches.Keys[index];
    public List<T> Branch(int index) => m_branches.Values[index];
    public List<T> Branch(GH_Path path) => m_branches.TryGetValue(path, out var branch) ? branch : null;
    IList IGH_DataTree.Branch(GH_Path path) => Branch(path);

    public List<T> EnsurePath(GH_Path path)
    {
      if (!m_branches.TryGetValue(path, out var branch))
        m_branches.Add(path, branch = new List<T>());
      return branch;
    }

    public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
    public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
    public void Clear() => m_branches.Clear();
  }
}
