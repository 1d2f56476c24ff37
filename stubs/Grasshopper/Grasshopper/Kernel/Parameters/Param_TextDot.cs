// Stand-in for the older node editor's SDK: a parameter holding text dot data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_TextDot : GH_PersistentParam<GH_TextDot>
  {
    public Param_TextDot() : base("Text Dot", "Text Dot", "Contains a collection of text dots", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("2773c606-0a71-46d2-9921-e63e22e09e3b");
  }
}
