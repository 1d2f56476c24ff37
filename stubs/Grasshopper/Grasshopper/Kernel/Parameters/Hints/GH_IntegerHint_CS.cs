// Stand-in for the older node editor's SDK: the type hint int (data cast to int).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_IntegerHint_CS : IGH_TypeHint
  {
    public Guid HintID => new Guid("56921d3e-970a-461d-9a29-e8b75ccbf5fc");
    public string TypeName => "int";
    public bool Cast(object data, out object target) => GH_HintCast.To<int>(data, out target);
  }
}
