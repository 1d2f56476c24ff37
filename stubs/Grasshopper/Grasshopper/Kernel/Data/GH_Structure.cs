// Stand-in for the older node editor's SDK: a data tree, branches of items kept in path order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
  public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
  {
    private readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

    public int PathCount => m_data.Count;
    public int DataCount => m_data.Values.Sum(b => b.Count);
    public bool IsEmpty => DataCount == 0;
    public IList<GH_Path> Paths => m_data.Keys;
    public IList<List<T>> Branches => m_data.Values;
    public IList<IList> StructureProxy => m_data.Values.Cast<IList>().ToList();

    public List<T> get_Branch(GH_Path path) => m_data.TryGetValue(path, out var branch) ? branch : null;
    IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

    internal List<T> EnsurePath(GH_Path path)
    {
      if (!m_data.TryGetValue(path, out var branch))
        m_data.Add(path, branch = new List<T>());
      return branch;
    }

    public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

    public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

    public T get_FirstItem(bool skipNulls) => AllData(skipNulls).FirstOrDefault();

    public IEnumerable<T> AllData(bool skipNulls) => m_data.Values.SelectMany(b => b).Where(x => !skipNulls || x != null);
    IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();

    public void Clear() => m_data.Clear();
  }
}
