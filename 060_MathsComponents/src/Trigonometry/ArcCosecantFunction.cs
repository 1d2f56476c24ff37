/*
 * Provides the arccosecant component: it maps a cosecant ratio to an angle, and the complex
 * overload returns a complex result instead. Real ratios strictly between -1 and +1 have no real
 * arccosecant, so Limit adds a warning and snaps them to -1 or +1 by sign.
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

  [IoId("00000000-8D6E-4396-8F5F-C98D7B929EE3"), Author("ObleDor")]
  public sealed class ArcCosecantFunction : EuclideanInverseTrigComponent
  {
    public ArcCosecantFunction() : base("Arccosecant", "Compute the angle implied by a cosecant ratio.") { }
    public ArcCosecantFunction(IReader reader) : base(reader) { }

    protected override double Limit(double x, IDataAccess access)
    {
      // Both bounds are inclusive, so exactly -1 and +1 pass silently. For example, 0.3 warns and
      // becomes 1, and -0.5 becomes -1. Zero and NaN fail both tests, and because neither is below
      // zero they become 1.
      if (x <= -1 || x >= 1) return x;
      access.AddWarning("Argument out of bounds.", "The " + Nomen.Name + " argument must be outside the range $(-1,+1)$.");
      return x < 0 ? -1 : 1;
    }

    protected override string FunctionName => "acsc";
    protected override IIcon IconInternal => AbstractIcon.FromResource("ArcCsc", GetType());
    protected override Angle Function(double x) => Angle.FromRadians(x.Acsc());
    protected override System.Numerics.Complex Function(System.Numerics.Complex x) => Grasshopper2.Maths.Acsc(x);

  }

}
