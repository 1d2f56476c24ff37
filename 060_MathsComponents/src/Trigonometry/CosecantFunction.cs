/*
 * Provides the cosecant component on top of EuclideanTrigComponent, which reads the input,
 * converts angles to radians and calls one of these two overloads. The real overload returns a
 * plain number and the complex one a complex number.
 */
using Grasshopper2.Components;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using GrasshopperIO;
using System.Numerics;

namespace MathsComponents.Trigonometry
{
  [IoId("00000000-07D7-458C-9AF1-18B36DC8DAC6"), Author("ObleDor")]
  public sealed class CoSecantFunction : EuclideanTrigComponent
  {
    public CoSecantFunction() : base("Cosecant", "Compute the cosecant of an angle.") { }
    public CoSecantFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "csc";
    protected override IIcon IconInternal => AbstractIcon.FromResource("Csc", GetType());
    protected override double Function(double x) => x.Csc();
    protected override Complex Function(Complex x) => x.Csc();

  }

}
