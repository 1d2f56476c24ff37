// Stand-in for the older node editor's SDK: the data of one solution step of a component. Inputs
// are matched branch by branch and, for item inputs, item by item; an input that runs out repeats
// its last branch or item. Outputs of a step go to the step's branch path; list outputs of
// components that step through items get one sub-branch per item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
  internal sealed class GH_ComponentDataAccess : IGH_DataAccess
  {
    private readonly GH_Component m_component;
    private readonly int m_branch;
    private readonly int m_item;
    private readonly GH_Path m_path;
    private readonly bool m_itemDriven;
    private readonly bool[] m_set;
    private readonly bool[] m_noGaps;

    private GH_ComponentDataAccess(GH_Component component, int iteration, int branch, int item, GH_Path path, bool itemDriven)
    {
      m_component = component;
      Iteration = iteration;
      m_branch = branch;
      m_item = item;
      m_path = path;
      m_itemDriven = itemDriven;
      m_set = new bool[component.Params.Output.Count];
      m_noGaps = new bool[component.Params.Output.Count];
    }

    public int Iteration { get; }

    internal static IEnumerable<GH_ComponentDataAccess> Iterations(GH_Component component)
    {
      var drivers = component.Params.Input.Where(p => p.Access != GH_ParamAccess.tree).ToList();
      var items = drivers.Where(p => p.Access == GH_ParamAccess.item).ToList();
      int branches = Math.Max(1, drivers.Select(p => p.VolatileData.PathCount).DefaultIfEmpty(0).Max());
      // PrincipalParameterIndex is never read here, so the step paths always come from the first
      // item or list input with the most branches; in Grasshopper, an input marked as principal on
      // the component sets the outputs' tree layout instead.
      var pathSource = drivers.FirstOrDefault(p => p.VolatileData.PathCount == branches);
      int iteration = 0;
      for (int b = 0; b < branches; b++)
      {
        var path = pathSource is null ? new GH_Path(0) : pathSource.VolatileData.Paths[b];
        int count = Math.Max(1, items.Select(p => Branch(p, b)?.Count ?? 0).DefaultIfEmpty(0).Max());
        for (int i = 0; i < count; i++)
          yield return new GH_ComponentDataAccess(component, iteration++, b, i, path, items.Count > 0);
      }
    }

    private static IList Branch(IGH_Param param, int branch)
    {
      var data = param.VolatileData;
      if (data.PathCount == 0)
        return null;
      return data.get_Branch(data.Paths[Math.Min(branch, data.PathCount - 1)]);
    }

    private IList InputData(int index)
    {
      var param = m_component.Params.Input[index];
      if (param.Access == GH_ParamAccess.tree)
        return param.VolatileData.AllData(false).ToList();
      var branch = Branch(param, m_branch);
      if (branch is null || branch.Count == 0 || param.Access == GH_ParamAccess.list)
        return branch;
      return new[] { branch[Math.Min(m_item, branch.Count - 1)] };
    }

    public bool GetData<T>(int index, ref T destination)
    {
      var data = InputData(index);
      if (data is null || data.Count == 0 || !(data[0] is IGH_Goo goo))
        return false;
      if (!Convert(goo, out T value))
        return false;
      destination = value;
      return true;
    }

    public bool GetDataList<T>(int index, List<T> list)
    {
      var data = InputData(index);
      if (data is null || data.Count == 0)
        return false;
      foreach (IGH_Goo goo in data)
      {
        if (goo is null)
        {
          if (default(T) == null)
            list.Add(default);
        }
        else if (Convert(goo, out T value))
          list.Add(value);
      }
      return true;
    }

    /// <summary>
    /// Items of the asked type pass as they are; otherwise the item casts itself, a new item of the
    /// asked type casts from it, or it converts to a plain number, integer, boolean or text.
    /// </summary>
    private bool Convert<T>(IGH_Goo goo, out T value)
    {
      if (goo is T same)
      {
        value = same;
        return true;
      }
      value = default;
      if (goo.CastTo(ref value))
        return true;
      var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
      if (typeof(IGH_Goo).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) is object)
      {
        var target = (IGH_Goo)Activator.CreateInstance(type);
        if (target.CastFrom(goo))
        {
          value = (T)(object)target;
          return true;
        }
      }
      object plain = null;
      if (type == typeof(double) && GH_Convert.ToDouble(goo, out double d, GH_Conversion.Both)) plain = d;
      else if (type == typeof(int) && GH_Convert.ToInt32(goo, out int i, GH_Conversion.Both)) plain = i;
      else if (type == typeof(bool) && GH_Convert.ToBoolean(goo, out bool b, GH_Conversion.Both)) plain = b;
      else if (type == typeof(string)) plain = GH_Convert.ToString(goo);
      if (plain is object)
      {
        value = (T)plain;
        return true;
      }
      m_component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + goo.TypeName + " to " + type.Name);
      return false;
    }

    private GH_Path OutputPath(int index) =>
      m_itemDriven && m_component.Params.Output[index].Access != GH_ParamAccess.item ? m_path.AppendElement(m_item) : m_path;

    public bool SetData(int paramIndex, object data)
    {
      m_set[paramIndex] = true;
      return m_component.Params.Output[paramIndex].AddVolatileDataList(OutputPath(paramIndex), new[] { data });
    }

    public bool SetDataList(int paramIndex, IEnumerable data)
    {
      m_set[paramIndex] = true;
      return m_component.Params.Output[paramIndex].AddVolatileDataList(OutputPath(paramIndex), data ?? Enumerable.Empty<object>());
    }

    public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
    {
      tree = new GH_Structure<T>();
      var data = m_component.Params.Input[index].VolatileData;
      foreach (var path in data.Paths)
        tree.AppendRange(data.get_Branch(path).Cast<object>().OfType<T>(), path);
      return true;
    }

    public bool SetDataTree(int paramIndex, IGH_Structure tree)
    {
      m_set[paramIndex] = true;
      return m_component.Params.Output[paramIndex].AddVolatileDataTree(tree);
    }

    public bool SetDataTree(int paramIndex, IGH_DataTree tree)
    {
      m_set[paramIndex] = true;
      foreach (var path in tree.Paths)
        m_component.Params.Output[paramIndex].AddVolatileDataList(path, tree.Branch(path));
      return true;
    }

    public void DisableGapLogic(int paramIndex) => m_noGaps[paramIndex] = true;

    /// <summary>
    /// Outputs a step did not set still get a null item (item outputs) or an empty branch (list
    /// outputs), so output items keep lining up with the steps.
    /// </summary>
    internal void ApplyGapLogic()
    {
      for (int k = 0; k < m_set.Length && k < m_component.Params.Output.Count; k++)
      {
        if (m_set[k] || m_noGaps[k])
          continue;
        var output = m_component.Params.Output[k];
        output.AddVolatileDataList(OutputPath(k), output.Access == GH_ParamAccess.item ? new object[] { null } : new object[0]);
      }
    }

    public int Util_CountNullRefs<T>(List<T> L) => L.Count(x => x == null);

    public List<T> Util_RemoveNullRefs<T>(List<T> L) => L.Where(x => x != null).ToList();
  }
}
