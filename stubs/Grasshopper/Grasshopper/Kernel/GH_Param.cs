// Stand-in for the older node editor's SDK: a parameter holding data items of one type. It collects
// its data from the parameters wired into it (converting each item to its own type) or, without
// wires, from whatever it keeps itself; it writes its wires (its sources' ids) into an archive.
using System;
using System.Collections;
using System.Collections.Generic;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
  public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ArchivedSources where T : class, IGH_Goo
  {
    protected GH_Structure<T> m_data = new GH_Structure<T>();
    private readonly List<IGH_Param> m_sources = new List<IGH_Param>();
    private readonly List<IGH_Param> m_recipients = new List<IGH_Param>();

    protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
      : base(name, nickname, description, category, subCategory)
    {
      Access = access;
    }

    public GH_ParamAccess Access { get; set; }
    public bool Optional { get; set; }
    public bool MutableNickName { get; set; } = true;
    public Type Type => typeof(T);
    public virtual GH_ParamKind Kind => m_owner is IGH_Component component
      ? (component.Params.Input.Contains(this) ? GH_ParamKind.input : GH_ParamKind.output)
      : GH_ParamKind.floating;
    public virtual bool Obsolete => false;

    public virtual GH_ParamData DataType => m_sources.Count > 0 ? GH_ParamData.remote : GH_ParamData.@void;

    public IList<IGH_Param> Sources => m_sources;

#if WINFORMS
    /// <summary>The parameter's own menu items: extracting a parameter, wire display, disconnecting wires.</summary>
    protected virtual void Menu_AppendExtractParameter(System.Windows.Forms.ToolStripDropDown menu) =>
      Menu_AppendItem(menu, "Extract parameter", null, SourceCount == 0);

    protected void Menu_AppendWireDisplay(System.Windows.Forms.ToolStripDropDown menu)
    {
      var wires = Menu_AppendItem(menu, "Wire Display");
      foreach (GH_ParamWireDisplay display in Enum.GetValues(typeof(GH_ParamWireDisplay)))
      {
        var style = display;
        Menu_AppendItem(wires.DropDown, style.ToString(), (s, e) => WireDisplay = style, true, WireDisplay == style);
      }
    }

    protected void Menu_AppendDisconnectWires(System.Windows.Forms.ToolStripDropDown menu) =>
      Menu_AppendItem(menu, "Disconnect", (s, e) => { foreach (var source in m_sources) source.Recipients.Remove(this); m_sources.Clear(); }, SourceCount > 0);
#endif

    /// <summary>How the wires into this parameter are drawn.</summary>
    public GH_ParamWireDisplay WireDisplay { get; set; } = GH_ParamWireDisplay.@default;

    /// <summary>Forgets the sources read from an archive that were not wired yet (a copy is not wired to the original's sources).</summary>
    public void ClearProxySources() => m_sourceIds.Clear();

    /// <summary>Whether this input sets the layout of its component's outputs.</summary>
    public GH_PrincipalState IsPrincipal => m_owner is GH_Component component && component.Params.Input.Contains(this)
      ? (component.PrincipalParameterIndex == component.Params.Input.IndexOf(this) ? GH_PrincipalState.IsPrincipal : GH_PrincipalState.IsNotPrincipal)
      : GH_PrincipalState.CannotBePrincipal;

    /// <summary>Makes this input the principal one of its component, or none; redraws and undo records belong to the editor.</summary>
    public void SetPrincipal(bool isPrincipal, bool redraw, bool recordUndo)
    {
      if (!(m_owner is GH_Component component) || !component.Params.Input.Contains(this))
        return;
      if (isPrincipal)
        component.PrincipalParameterIndex = component.Params.Input.IndexOf(this);
      else if (IsPrincipal == GH_PrincipalState.IsPrincipal)
        component.PrincipalParameterIndex = -1;
    }
    public int SourceCount => m_sources.Count;
    public IList<IGH_Param> Recipients => m_recipients;
    public void AddSource(IGH_Param source)
    {
      m_sources.Add(source);
      source.Recipients.Add(this);
    }

    /// <summary>The instance ids of the sources read from an archive; the document wires them once all its objects are read.</summary>
    List<Guid> IGH_ArchivedSources.SourceIds => m_sourceIds;
    private readonly List<Guid> m_sourceIds = new List<Guid>();

    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      writer.SetInt32("SourceCount", m_sources.Count);
      for (int i = 0; i < m_sources.Count; i++)
        writer.SetGuid("Source_" + i, m_sources[i].InstanceGuid);
      return true;
    }

    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      m_sourceIds.Clear();
      int count = 0;
      if (reader.TryGetInt32("SourceCount", ref count))
        for (int i = 0; i < count; i++)
          m_sourceIds.Add(reader.GetGuid("Source_" + i));
      return true;
    }

    public GH_Structure<T> VolatileData => m_data;
    IGH_Structure IGH_Param.VolatileData => m_data;
    public int VolatileDataCount => m_data.DataCount;

    public override void CreateAttributes() => m_attributes = new Attributes.GH_FloatingParamAttributes(this);

    public override void ClearData()
    {
      m_data.Clear();
      ClearRuntimeMessages();
    }

    public override void CollectData()
    {
      ClearData();
      if (m_sources.Count == 0)
        CollectVolatileData_Custom();
      else
        foreach (var source in m_sources)
          AddVolatileDataTree(source.VolatileData);
      PostProcessData();
      OnVolatileDataCollected();
    }

    /// <summary>Called once the data is collected, to change it before it is used.</summary>
    public virtual void PostProcessData() { }

    /// <summary>Called last after the data is collected.</summary>
    protected virtual void OnVolatileDataCollected() { }

    /// <summary>The state tags the parameter shows beside its grip.</summary>
    public virtual GH_StateTagList StateTags => new GH_StateTagList();

    /// <summary>
    /// Where a parameter without wires gets its data; plain parameters have none of their own.
    /// </summary>
    protected virtual void CollectVolatileData_Custom() { }

    /// <summary>
    /// A standalone parameter has nothing to compute: its data is what it collected.
    /// </summary>
    public override void ComputeData() { }

    public bool AddVolatileDataList(GH_Path path, IEnumerable list)
    {
      var branch = m_data.EnsurePath(path);
      bool all = true;
      if (list is null)
        return false;
      foreach (var item in list)
      {
        var data = Cast(item);
        all &= item is null || data is object;
        branch.Add(data);
      }
      return all;
    }

    public bool AddVolatileDataTree(IGH_Structure tree)
    {
      bool all = true;
      foreach (var path in tree.Paths)
        all &= AddVolatileDataList(path, tree.get_Branch(path));
      return all;
    }

    /// <summary>
    /// Turns any value into this parameter's item type: items of the type pass as they are, then the
    /// preferred cast is tried, then a new item casting from the value. A failure is reported and
    /// leaves a null item.
    /// </summary>
    internal T Cast(object data)
    {
      if (data is null)
        return null;
      if (data is T item)
        return item;
      var cast = PreferredCast(data);
      if (cast is object)
        return cast;
      var target = InstantiateT();
      if (target is object && target.CastFrom(data))
        return target;
      string from = data is IGH_Goo goo ? goo.TypeName : data.GetType().Name;
      AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + from + " to " + typeof(T).Name.Replace("GH_", ""));
      return null;
    }

    protected virtual T PreferredCast(object data) => null;

    protected virtual T InstantiateT() => typeof(T).IsAbstract || typeof(T).IsInterface ? null : (T)Activator.CreateInstance(typeof(T));
  }
}
