/*
 * Supplies the sine to EuclideanTrigComponent: integers, decimals and angles (converted to
 * radians) use the real overload, and complex inputs use the complex one. FunctionName "sin"
 * appears in the input and output descriptions and is passed to the tooltip graph.
 */
using Grasshopper2.Components;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using GrasshopperIO;
using System.Numerics;

namespace MathsComponents.Trigonometry
{
  [IoId("00000000-AB72-474D-9522-F61E832DEB06"), Author("ObleDor")]
  public sealed class SineFunction : EuclideanTrigComponent
  {
    public SineFunction() : base("Sine", "Compute the sine of an angle.") { }
    public SineFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "sin";
    protected override IIcon IconInternal => AbstractIcon.FromResource("Sin", GetType());
    protected override double Function(double x) => x.Sin();
    protected override Complex Function(Complex x) => x.Sin();

  }

}
