/*
 * Provides the arccotangent component, which converts a cotangent ratio into an angle built from
 * radians, or a complex ratio into a complex value. It has no Limit override, since every real
 * number has an arccotangent.
 */
using Grasshopper2.Components;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using Grasshopper2;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;

namespace MathsComponents.Trigonometry
{

  [IoId("00000000-434E-4B09-8454-BE31AEBF41C2"), Author("ObleDor")]
  public sealed class ArcCotangentFunction : EuclideanInverseTrigComponent
  {
    public ArcCotangentFunction() : base("Arccotangent", "Compute the angle implied by a cotangent ratio.") { }
    public ArcCotangentFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "acot";
    protected override IIcon IconInternal => AbstractIcon.FromResource("ArcCot", GetType());
    /// <summary>
    /// The real result is taken in radians and wrapped as an Angle.
    /// </summary>
    protected override Angle Function(double x) => Angle.FromRadians(x.Acot());
    protected override System.Numerics.Complex Function(System.Numerics.Complex x) => Grasshopper2.Maths.Acot(x);
  }

}
