/*
 * Provides the arctangent component, which turns a tangent ratio into an angle built from radians,
 * or a complex ratio into a complex result. It has no Limit override, because arctangent accepts
 * every real number.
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

  [IoId("00000000-5BAA-4EA7-BBF9-E760DCEAD5AB"), Author("ObleDor")]
  public sealed class ArcTangentFunction : EuclideanInverseTrigComponent
  {
    public ArcTangentFunction() : base("Arctangent", "Compute the angle implied by a tangent ratio.") { }
    public ArcTangentFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "atan";
    protected override IIcon IconInternal => AbstractIcon.FromResource("ArcTan", GetType());
    /// <summary>
    /// The radian result is wrapped as an Angle.
    /// </summary>
    protected override Angle Function(double x) => Angle.FromRadians(x.Atan());
    protected override System.Numerics.Complex Function(System.Numerics.Complex x) => Grasshopper2.Maths.Atan(x);
  }

}
