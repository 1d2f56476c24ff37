// Stand-in for the older node editor's SDK: the input and output parameters of a component. The
// editor raises the change events when a user renames or rewires a parameter; the stand-in has no
// such user interface.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
  public class GH_ComponentParamServer : IEnumerable<IGH_Param>
  {
    public delegate void ParameterChangedEventHandler(object sender, GH_ParamServerEventArgs e);
    public delegate void ParameterNickNameChangedEventHandler(object sender, GH_ParamServerEventArgs e);

    private readonly IGH_Component m_owner;

    public GH_ComponentParamServer(IGH_Component owner)
    {
      m_owner = owner;
    }

    public List<IGH_Param> Input { get; } = new List<IGH_Param>();
    public List<IGH_Param> Output { get; } = new List<IGH_Param>();

    public event ParameterChangedEventHandler ParameterChanged;
    public event ParameterNickNameChangedEventHandler ParameterNickNameChanged;

    public bool RegisterInputParam(IGH_Param new_param) => Register(Input, new_param, Input.Count);
    public bool RegisterInputParam(IGH_Param new_param, int index) => Register(Input, new_param, index);
    public bool RegisterOutputParam(IGH_Param new_param) => RegisterOutputParam(new_param, Output.Count);
    public bool RegisterOutputParam(IGH_Param new_param, int index) => Register(Output, new_param, index);

    public bool UnregisterInputParameter(IGH_Param param) => Unregister(Input, param);
    public bool UnregisterOutputParameter(IGH_Param param) => Unregister(Output, param);

    /// <summary>Removes every input and output.</summary>
    public void Clear()
    {
      foreach (var param in Input.Concat(Output).ToList())
        if (param is GH_DocumentObject obj)
          obj.m_owner = null;
      Input.Clear();
      Output.Clear();
    }

    public int IndexOfInputParam(string name) => Input.FindIndex(p => p.Name == name);

    private bool Register(List<IGH_Param> side, IGH_Param param, int index)
    {
      if (param is null || side.Contains(param))
        return false;
      side.Insert(Math.Max(0, Math.Min(index, side.Count)), param);
      if (param is GH_DocumentObject obj)
        obj.m_owner = m_owner;
      return true;
    }

    private bool Unregister(List<IGH_Param> side, IGH_Param param)
    {
      if (!side.Remove(param))
        return false;
      if (param is GH_DocumentObject obj)
        obj.m_owner = null;
      return true;
    }

    /// <summary>
    /// The first letter of the candidates not used as a nickname yet; letters with a number appended
    /// once all are taken.
    /// </summary>
    public static string InventUniqueNickname(string candidates, IEnumerable<string> existing)
    {
      var taken = new HashSet<string>(existing ?? Enumerable.Empty<string>());
      for (int round = 0; ; round++)
        foreach (char c in candidates)
        {
          var name = round == 0 ? c.ToString() : c.ToString() + round;
          if (!taken.Contains(name))
            return name;
        }
    }

    public static string InventUniqueNickname(string candidates, List<IGH_Param> existing) => InventUniqueNickname(candidates, existing.Select(p => p.NickName));

    /// <summary>
    /// Records the wires of every parameter, so that Sync can restore them after parameters are
    /// added, removed or moved.
    /// </summary>
    public object EmitSyncObject() => this.ToDictionary(p => p, p => p.Sources.ToList());

    public void Sync(object syncObject)
    {
      if (!(syncObject is Dictionary<IGH_Param, List<IGH_Param>> wires))
        return;
      foreach (var param in this)
        if (wires.TryGetValue(param, out var sources))
        {
          param.Sources.Clear();
          foreach (var source in sources)
            param.AddSource(source);
        }
    }

    /// <summary>
    /// After parameters were added or removed, the component's canvas layout is redone.
    /// </summary>
    public void OnParametersChanged() => m_owner.Attributes.ExpireLayout();

    /// <summary>Makes every parameter of the server know its component again.</summary>
    public void RepairParamAssociations()
    {
      foreach (var param in Input.Concat(Output))
        if (param is GH_DocumentObject obj)
          obj.m_owner = m_owner;
    }

    public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
