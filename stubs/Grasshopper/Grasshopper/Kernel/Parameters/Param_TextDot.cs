// Stand-in for the older node editor's SDK: a parameter holding text dot data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_TextDot : GH_PersistentParam<GH_TextDot>
  {
    public Param_TextDot() : base("Text Dot", "Text Dot", "Contains a collection of text dots", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("a6c4bac0-cb6a-5787-b24d-2c8f37648022");
  }
}
