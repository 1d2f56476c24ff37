// Stand-in for the older node editor's SDK: a parameter that also keeps data of its own (set in code
// or typed by the user), which it uses when nothing is wired into it.
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
  public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
  {
    private readonly GH_Structure<T> m_persistent = new GH_Structure<T>();

    protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
      : base(name, nickname, description, category, subCategory, GH_ParamAccess.item) { }

    public GH_Structure<T> PersistentData => m_persistent;

    public override GH_ParamData DataType => SourceCount > 0 ? GH_ParamData.remote : m_persistent.IsEmpty ? GH_ParamData.@void : GH_ParamData.local;

    public void SetPersistentData(params object[] values)
    {
      m_persistent.Clear();
      m_persistent.AppendRange(values.Select(Cast), new GH_Path(0));
    }

    /// <summary>
    /// Writes the kept data as chunks of branches (with their paths) of items that write themselves.
    /// </summary>
    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      var data = writer.CreateChunk("PersistentData");
      for (int b = 0; b < m_persistent.PathCount; b++)
      {
        var path = m_persistent.Paths[b];
        var branch = data.CreateChunk("Branch", b);
        branch.SetString("Path", path.ToString());
        var items = m_persistent.get_Branch(path);
        for (int i = 0; i < items.Count; i++)
          if (items[i] is object)
            items[i].Write(branch.CreateChunk("Item", i));
      }
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      m_persistent.Clear();
      var data = reader.FindChunk("PersistentData");
      if (data is null)
        return true;
      foreach (var branch in data.Chunks)
      {
        var items = m_persistent.EnsurePath(GH_Path.Parse(branch.GetString("Path")));
        foreach (var chunk in branch.Chunks)
        {
          var item = InstantiateT();
          if (item is object && item.Read(chunk))
            items.Add(item);
        }
      }
      return true;
    }

    protected override void CollectVolatileData_Custom()
    {
      foreach (var path in m_persistent.Paths)
        m_data.AppendRange(m_persistent.get_Branch(path).Select(x => (T)x?.Duplicate()), path);
    }

    /// <summary>
    /// The editor asks the user for data here; the stand-in has no one to ask.
    /// </summary>
    protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
    protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
  }
}
