// Stand-in for the older node editor's SDK: a parameter holding integers, optionally with names for
// some values (which the editor offers in the parameter's menu).
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Integer : GH_PersistentParam<GH_Integer>
  {
    public Param_Integer() : base("Integer", "Integer", "Contains a collection of integers", "Params", "Primitive") { }

    private readonly List<KeyValuePair<string, int>> m_namedValues = new List<KeyValuePair<string, int>>();

    public void AddNamedValue(string name, int value) => m_namedValues.Add(new KeyValuePair<string, int>(name, value));

    public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
  }
}
