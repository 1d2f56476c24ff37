/*
 * Supplies the cotangent to EuclideanTrigComponent: integers, decimals and angles reach the real
 * overload, angles converted to radians, and complex inputs reach the complex overload. The name
 * "cot" is used in the input and output descriptions and is passed to the tooltip graph.
 */
using Grasshopper2.Components;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using GrasshopperIO;
using System.Numerics;


namespace MathsComponents.Trigonometry
{
  [IoId("00000000-C2BF-4D80-AAA1-896C2813CDD1"), Author("ObleDor")]
  public sealed class CotangentFunction : EuclideanTrigComponent
  {
    public CotangentFunction() : base("Cotangent", "Compute the sine of an angle.") { }
    public CotangentFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "cot";
    protected override IIcon IconInternal => AbstractIcon.FromResource("Cot", GetType());
    protected override double Function(double x) => x.Cot();
    protected override Complex Function(Complex x) => x.Cot();

  }

}
