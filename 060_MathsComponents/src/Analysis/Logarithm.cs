/*
 * Takes the logarithm of a value in a given base for number-like inputs of any type, passing both
 * to Arithmetic.Apply with the binary Log operation. The value defaults to 100 and the base to 10.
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
  [IoId("00000000-F2E4-4549-B6ED-364DBF1D4E8D")]
  [Author("ObleDor")]
  public sealed class Logarithm : Component
  {
    public Logarithm()
      : base(new Nomen(
        "Logarithm",
        "Compute the logarithm of a value.",
        "Maths",
        "Special",
        2,
        Rank.Normal,
        "aaa"))
    { }
    public Logarithm(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      ((Parameter)inputs.AddGeneric("Value", "x", "Logarithm argument.")).Set(new object[] { 100 });
      ((Parameter)inputs.AddGeneric("Base", "b", "Logarithmic base.")).Set(new object[] { 10 });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Logarithm", "Log", "Logarithm result.");
    }

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem(0, out object x)) return;
      if (!access.GetItem(1, out object b)) return;

      // A failure comes back as an Exception object in the result, which is turned into a
      // component error with no output.
      dynamic result = Arithmetic.Apply(Arithmetic.Binary.Log, x, b);

      if (result is Exception e)
      {
        access.AddError("Logarithm failure.", e.Message);
        return;
      }

      // The result goes to the generic output in whatever type Apply produced, without conversion.
      access.SetItem(0, result);
    }
  }
}
