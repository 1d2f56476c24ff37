// Stand-in for the older node editor's SDK: a data tree, branches of items kept in path order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
  public class GH_Structure<T> : IGH_Structure, GH_IO.GH_ISerializable, IEnumerable where T : IGH_Goo
  {
    private readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

    public int PathCount => m_data.Count;
    public int DataCount => m_data.Values.Sum(b => b.Count);
    public bool IsEmpty => DataCount == 0;
    public IList<GH_Path> Paths => m_data.Keys;
    public IList<List<T>> Branches => m_data.Values;
    public IList<IList> StructureProxy => m_data.Values.Cast<IList>().ToList();

    public List<T> get_Branch(GH_Path path) => m_data.TryGetValue(path, out var branch) ? branch : null;
    public GH_Path get_Path(int index) => m_data.Keys[index];
    public List<T> get_DataList(int index) => m_data.Values[index];
    public List<T> get_Branch(int index) => m_data.Values[index];
    public List<T> get_DataList(GH_Path path) => get_Branch(path);
    IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);
    IList IGH_Structure.get_Branch(int index) => get_Branch(index);

    public List<T> EnsurePath(GH_Path path)
    {
      if (!m_data.TryGetValue(path, out var branch))
        m_data.Add(path, branch = new List<T>());
      return branch;
    }

    public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

    /// <summary>Puts the item at the index of the branch, padding the branch with nulls up to it.</summary>
    public void Insert(T data, GH_Path path, int index)
    {
      var branch = EnsurePath(path);
      while (branch.Count < index)
        branch.Add(default);
      branch.Insert(index, data);
    }

    /// <summary>The items of all branches, in path order.</summary>
    IEnumerator IEnumerable.GetEnumerator() => m_data.Values.SelectMany(b => b).GetEnumerator();

    /// <summary>Appends to the last branch, or to a new branch {0} when there is none.</summary>
    public void Append(T data) => Append(data, m_data.Count > 0 ? m_data.Keys[m_data.Count - 1] : new GH_Path(0));

    public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

    public T get_FirstItem(bool skipNulls) => AllData(skipNulls).FirstOrDefault();

    public IEnumerable<T> AllData(bool skipNulls) => m_data.Values.SelectMany(b => b).Where(x => !skipNulls || x != null);
    IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();

    public void Clear() => m_data.Clear();

    /// <summary>Writes each branch (its path) and each item (its goo type and data) to its own chunk.</summary>
    public bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
      writer.SetInt32("PathCount", m_data.Count);
      for (int b = 0; b < m_data.Count; b++)
      {
        var chunk = writer.CreateChunk("Path", b);
        chunk.SetString("Path", m_data.Keys[b].ToString());
        var items = m_data.Values[b];
        chunk.SetInt32("Count", items.Count);
        for (int i = 0; i < items.Count; i++)
        {
          var item = chunk.CreateChunk("Item", i);
          item.SetString("TypeName", items[i]?.GetType().AssemblyQualifiedName ?? string.Empty);
          if (items[i] is not null && !items[i].Write(item)) return false;
        }
      }
      return true;
    }

    /// <summary>Reads what <see cref="Write"/> wrote; items of a type that cannot be made are read as null.</summary>
    public bool Read(GH_IO.Serialization.GH_IReader reader)
    {
      m_data.Clear();
      int paths = reader.GetInt32("PathCount");
      for (int b = 0; b < paths; b++)
      {
        var chunk = reader.FindChunk("Path", b);
        var branch = EnsurePath(GH_Path.Parse(chunk.GetString("Path")));
        int count = chunk.GetInt32("Count");
        for (int i = 0; i < count; i++)
        {
          var item = chunk.FindChunk("Item", i);
          var type = System.Type.GetType(item.GetString("TypeName"), false);
          var goo = type is null ? default : (T)System.Activator.CreateInstance(type);
          if (goo is not null && !goo.Read(item)) return false;
          branch.Add(goo);
        }
      }
      return true;
    }
  }
}
