/*
 * Applies the unary Log operation of Arithmetic.Apply to one number-like value, presented as the
 * natural logarithm, with the value defaulting to 10. It works like the two-input logarithm
 * component but has no base input.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using System.Numerics;

namespace MathsComponents.Analysis
{
  [IoId("00000000-F2E4-4549-B6ED-364DBF1D4E8E")]
  [Author("ObleDor")]
  public sealed class NaturalLogarithm : Component
  {
    public NaturalLogarithm()
      : base(new Nomen(
        "Natural Logarithm",
        "Compute the natural logarithm of a value.",
        "Maths",
        "Special",
        2,
        Rank.Normal,
        "aab"))
    { }
    public NaturalLogarithm(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      ((Parameter)inputs.AddGeneric("Value", "x", "Logarithm argument.")).Set(new object[] { 10 });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Natural Logarithm", "Ln", "Natural logarithm result.");
    }

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem(0, out object value)) return;

      // A failed operation is returned as an Exception object, which is checked here and shown as
      // a component error, leaving the output empty.
      dynamic result = Arithmetic.Apply(Arithmetic.Unary.Log, value);

      if (result is Exception e)
      {
        access.AddError("Logarithm failure.", e.Message);
        return;
      }

      // Whatever type Apply produced is written to the generic output as it is.
      access.SetItem(0, result);
    }
  }
}
