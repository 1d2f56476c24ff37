using System;
using Grasshopper.Kernel;

namespace MathComponents.ExpressionComponents
{
  /// <summary>
  /// An expression variable input. Incoming data is converted to a variant (numbers, integers,
  /// booleans, text, points and vectors); other data fails to convert.
  /// </summary>
  public class VariantParameter : GH_Param<VariantType>
  {
    public VariantParameter()
      : base("Variable", "V", "Expression variable", "Maths", "Script", GH_ParamAccess.item)
    {
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("{5E1D06B8-4D63-4F1A-9C7C-1B0B62E5D3A4}"); }
    }
  }
}
