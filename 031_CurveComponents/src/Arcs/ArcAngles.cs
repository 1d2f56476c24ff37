/*
 * Reads one arc and reports its start, sweep and end angles, each converted from the arc's radian
 * values into Angle items. The end angle is not stored on the arc, so it is derived by adding the
 * sweep to the start.
 */
using System;
using System.Linq;

using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.Types.Numeric;

namespace CurveComponents.Arcs
{
  [Author("ExampleAuthor")]
  [IoId("00000000-f05c-48d3-9616-b18964949027")]
  public sealed class ArcAngles : Component
  {
    public ArcAngles()
      : base(new Grasshopper2.UI.Nomen("Arc Angles", "Find the start, sweep and end angles of an arc within its own plane.", "Curve", "Conic", 30, Grasshopper2.UI.Rank.Normal))
    { }
    /// <summary>
    /// Constructor used when the component is read back from a reader; it hands the reader straight
    /// to the base component.
    /// </summary>
    public ArcAngles(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default arc is a unit circle on world XY cut to a sweep of pi, so with no input the
      // outputs are start 0, sweep pi and end pi.
      inputs.AddArc("Arc", "Ar", "Arc to dissect.", Access.Item, Requirement.MayBeMissing).Set(new Arc(new Circle(Plane.WorldXY, 1.0), Math.PI));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddAngle("Start Angle", "As", "Angle of the start of the arc, as measured anti-clockwise from the arc plane x-axis.", Access.Item);
      outputs.AddAngle("Sweep Angle", "Aw", "Angle of  the interior of the arc, as measured anti-clockwise within the arc plane.", Access.Item);
      outputs.AddAngle("End Angle", "Ae", "Angle of the end of the arc.", Access.Item);
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Arc arc);

      access.SetItem(0, Angle.FromRadians(arc.StartAngle));
      access.SetItem(1, Angle.FromRadians(arc.Angle));
      // End equals start plus sweep, e.g. a start of pi/2 with a sweep of pi gives 3pi/2; the sum
      // is not wrapped back into 0 to 2pi here.
      access.SetItem(2, Angle.FromRadians(arc.StartAngle + arc.Angle));
    }
  }
}
