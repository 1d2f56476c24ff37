// Stand-in for the older node editor's SDK: a parameter holding text entity data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_TextEntity : GH_PersistentParam<GH_TextEntity>
  {
    public Param_TextEntity() : base("Text Entity", "Text Entity", "Contains a collection of text entities", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("b590ca17-b3cc-5a8f-a7b1-1e55e69663d6");
  }
}
