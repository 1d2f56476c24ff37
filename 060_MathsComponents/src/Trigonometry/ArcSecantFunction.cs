/*
 * Provides the arcsecant component: a secant ratio becomes an angle, while a complex ratio goes to
 * the complex overload and stays complex. Real ratios strictly inside (-1, +1) have no real
 * arcsecant, so Limit warns and moves them to -1 or +1 by sign.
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

  [IoId("00000000-4140-426A-917B-5B7AD9F84118"), Author("ObleDor")]
  public sealed class ArcSecantFunction : EuclideanInverseTrigComponent
  {
    public ArcSecantFunction() : base("Arcsecant", "Compute the angle implied by a secant ratio.") { }
    public ArcSecantFunction(IReader reader) : base(reader) { }

    protected override double Limit(double x, IDataAccess access)
    {
      // Exactly -1 and +1 pass. For example, 0.2 becomes 1 and -0.9 becomes -1, while zero and NaN
      // both become 1 because neither is below zero.
      if (x <= -1 || x >= 1) return x;
      access.AddWarning("Argument out of bounds.", "The " + Nomen.Name + " argument must be outside the range $(-1,+1)$.");
      return x < 0 ? -1 : 1;
    }

    protected override string FunctionName => "asec";
    protected override IIcon IconInternal => AbstractIcon.FromResource("ArcSec", GetType());
    protected override Angle Function(double x) => Angle.FromRadians(x.Asec());
    protected override System.Numerics.Complex Function(System.Numerics.Complex x) => Grasshopper2.Maths.Asec(x);
  }

}
