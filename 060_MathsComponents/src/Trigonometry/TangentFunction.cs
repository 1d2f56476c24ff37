/*
 * Supplies the tangent to EuclideanTrigComponent, whose Process routes real and angle inputs, the
 * latter as radians, to the real overload and complex inputs to the complex one. FunctionName
 * "tan" labels the descriptions and the tooltip graph.
 */
using Grasshopper2.Components;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using GrasshopperIO;
using System.Numerics;

namespace MathsComponents.Trigonometry
{
  [IoId("00000000-6ED6-4721-BB46-C5F84C505483"), Author("ObleDor")]
  public sealed class TangentFunction : EuclideanTrigComponent
  {
    public TangentFunction() : base("Tangent", "Compute the tangent of an angle.") { }
    public TangentFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "tan";
    protected override IIcon IconInternal => AbstractIcon.FromResource("Tan", GetType());
    protected override double Function(double x) => x.Tan();
    protected override Complex Function(Complex x) => x.Tan();

  }

}
