/*
 * Provides the arcsine component, mapping a sine ratio to an angle made from radians, or a complex
 * ratio to a complex result. Limit confines real ratios to [-1, +1] and adds a warning naming the
 * component whenever it clips one.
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

  [IoId("00000000-6AF0-4090-8E44-9B6554D83A03"), Author("ObleDor")]
  public sealed class ArcSineFunction : EuclideanInverseTrigComponent
  {
    public ArcSineFunction() : base("Arcsine", "Compute the angle implied by a sine ratio.") { }
    public ArcSineFunction(IReader reader) : base(reader) { }

    protected override string FunctionName => "asin";
    protected override double Limit(double x, IDataAccess access)
    {
      // The test is inclusive, so -1 and +1 pass silently, while -2 warns and is clipped to -1.
      if (x >= -1 && x <= 1) return x;
      access.AddWarning("Argument out of bounds.", "The " + Nomen.Name + " argument must be in the range $[-1,+1]$.");
      return x.Clip(-1, 1);
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource("ArcSin", GetType());
    protected override Angle Function(double x) => Angle.FromRadians(x.Asin());
    protected override System.Numerics.Complex Function(System.Numerics.Complex x) => Grasshopper2.Maths.Asin(x);
  }

}
