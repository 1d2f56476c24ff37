// Stand-in for the older node editor's SDK: an input of a script component. It holds data of any
// kind; its type hint tells the script the type it sees the data as.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_ScriptVariable : GH_Param<IGH_Goo>
  {
    public Param_ScriptVariable() : base("Variable", "V", "Script variable", "Maths", "Script", GH_ParamAccess.item)
    {
      Optional = true;
    }

    public override Guid ComponentGuid => new Guid("3e6b2f1c-8e41-4b5a-9d0e-5a1f7c2b6d43");

    /// <summary>The type the script sees the data as; null for no hint (object).</summary>
    public IGH_TypeHint TypeHint { get; set; }

    public bool ShowHints { get; set; }

    public bool AllowTreeAccess { get; set; } = true;

    protected override IGH_Goo PreferredCast(object data) => GH_Convert.ToGoo(data);
  }
}
