/*
 * Evaluates the Hankel functions of the first and second kind for a complex argument and a real
 * order, which defaults to 0, through Maths.Hankel1 and Maths.Hankel2.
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
  [IoId("00000000-43C1-4CFD-B5E8-72202E3D07FA")]
  [Author("ObleDor")]
  public sealed class Hankel : Component
  {
    public Hankel()
      : base(new Nomen(
        "Hankel(z)",
        "Compute the complex Hankel functions.",
        "Maths",
        "Special",
        10))
    { }
    public Hankel(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddComplex("Argument", "z", "Complex Hankel argument.");
      ((Parameter<double>)inputs.AddNumber("Order", "o", "Order of the Hankel function.")).Set(new[] { 0.0 });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddComplex("First Result", "H₁", "Result of Hankel function of the first kind.");
      outputs.AddComplex("Second Result", "H₂", "Result of Hankel function of the second kind.");
    }
    
    protected override void Process(IDataAccess access)
    {
      // A missing argument or order ends the item with neither output set.
      if (!access.GetItem(0, out Complex arg))
        return;

      if (!access.GetItem(1, out double order))
        return;

      // Each kind is computed in its own try block, so an exception from one still lets the other
      // output be set. The exception message becomes an error on the component.
      try
      {
        access.SetItem(0, Maths.Hankel1(order, arg));
      } 
      catch (Exception e)
      {
        access.AddError("H₁ error", e.Message);
      }

      try
      {
        access.SetItem(1, Maths.Hankel2(order, arg));
      }
      catch (Exception e)
      {
        access.AddError("H₂ error", e.Message);
      }
    }
  }
}
