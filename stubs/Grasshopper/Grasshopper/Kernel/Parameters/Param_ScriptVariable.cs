// Stand-in for the older node editor's SDK: an input of a script component. It holds data of any
// kind; its type hint tells the script the type it sees the data as, and is archived by its id (TypeHintID).
using System;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_ScriptVariable : GH_Param<IGH_Goo>
  {
    public Param_ScriptVariable() : base("Variable", "V", "Script variable", "Maths", "Script", GH_ParamAccess.item)
    {
      Optional = true;
    }

    public override Guid ComponentGuid => new Guid("08908df5-fa14-4982-9ab2-1aa0927566aa");

    /// <summary>The type the script sees the data as; null for no hint (object).</summary>
    public IGH_TypeHint TypeHint { get; set; }

    public bool ShowHints { get; set; }

    public bool AllowTreeAccess { get; set; } = true;

    protected override IGH_Goo PreferredCast(object data) => GH_Convert.ToGoo(data);

    public override bool Write(GH_IWriter writer)
    {
      base.Write(writer);
      if (TypeHint is object)
        writer.SetGuid("TypeHintID", TypeHint.HintID);
      return true;
    }

    /// <summary>Reads the type hint back as a new hint of this SDK with the archived id.</summary>
    public override bool Read(GH_IReader reader)
    {
      base.Read(reader);
      var id = Guid.Empty;
      TypeHint = reader.TryGetGuid("TypeHintID", ref id)
        ? typeof(IGH_TypeHint).Assembly.GetTypes()
          .Where(t => !t.IsAbstract && typeof(IGH_TypeHint).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) is object)
          .Select(t => (IGH_TypeHint)Activator.CreateInstance(t)).FirstOrDefault(hint => hint.HintID == id)
        : null;
      return true;
    }
  }
}
