/*
 * Supplies the cosine function to EuclideanTrigComponent, whose Process feeds integers, decimals
 * and angles in radians to the real overload and complex inputs to the complex one. FunctionName
 * "cos" also labels the input, the output and the tooltip graph.
 */
using Grasshopper2.Components;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using GrasshopperIO;
using System.Numerics;

namespace MathsComponents.Trigonometry
{
  [IoId("00000000-A280-42EC-88D6-5CE5D998DCA7"), Author("ObleDor")]
  public sealed class CosineFunction : EuclideanTrigComponent
  {
    public CosineFunction() : base("Cosine", "Compute the cosine of an angle.") { }
    public CosineFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "cos";
    protected override IIcon IconInternal => AbstractIcon.FromResource("Cos", GetType());
    protected override double Function(double x) => x.Cos();
    protected override Complex Function(Complex x) => x.Cos();

  }

}
