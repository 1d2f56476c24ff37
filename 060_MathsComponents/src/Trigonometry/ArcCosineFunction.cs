/*
 * Provides the arccosine component, turning a cosine ratio into an angle built from radians, or a
 * complex ratio into a complex result. Limit keeps real ratios inside [-1, +1], the only real
 * domain of arccosine, and adds a warning that names the component whenever it has to clip one.
 */
using Grasshopper2.Components;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using Grasshopper2;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;

namespace MathsComponents.Trigonometry
{

  [IoId("00000000-34CA-4B2E-9C49-CD5A6B591965"), Author("ObleDor")]
  public sealed class ArcCosineFunction : EuclideanInverseTrigComponent
  {
    public ArcCosineFunction() : base("Arccosine", "Compute the angle implied by a cosine ratio.") { }
    public ArcCosineFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "acos";
    protected override double Limit(double x, IDataAccess access)
    {
      // Both bounds are inclusive, so exactly -1 and +1 pass without a warning, while 1.5 warns
      // and is clipped to 1.
      if (x >= -1 && x <= 1) return x;
      access.AddWarning("Argument out of bounds.", "The " + Nomen.Name + " argument must be in the range $[-1,+1]$.");
      return x.Clip(-1, 1);
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource("ArcCos", GetType());
    protected override Angle Function(double x) => Angle.FromRadians(x.Acos());
    protected override System.Numerics.Complex Function(System.Numerics.Complex x) => Grasshopper2.Maths.Acos(x);
  }

}
