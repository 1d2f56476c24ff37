/*
 * Supplies the secant to EuclideanTrigComponent, which passes numbers and angles in radians to the
 * real overload and complex inputs to the complex one. FunctionName "sec" names the function in
 * the descriptions and the tooltip graph.
 */
using Grasshopper2.Components;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using GrasshopperIO;
using System.Numerics;

namespace MathsComponents.Trigonometry
{
  [IoId("00000000-F871-4560-90FF-2165290BFC2F"), Author("ObleDor")]
  public sealed class SecantFunction : EuclideanTrigComponent
  {
    public SecantFunction() : base("Secant", "Compute the secant of an angle.") { }
    public SecantFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "sec";
    protected override IIcon IconInternal => AbstractIcon.FromResource("Sec", GetType());
    protected override double Function(double x) => x.Sec();
    protected override Complex Function(Complex x) => x.Sec();

  }
}
