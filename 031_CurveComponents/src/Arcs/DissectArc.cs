/*
 * Splits one arc into the values that define it: the plane carrying centre and orientation, the
 * radius, and the start and sweep angles. The angles are converted from radians into Angle items.
 * Unlike the arc angles component, no end angle is produced.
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
  [IoId("00000000-2329-41a3-8814-7ef66d9eb7c6")]
  public sealed class DissectArc : Component
  {
    public DissectArc()
      : base(new Grasshopper2.UI.Nomen("Dissect Arc", "Dissect an arc into its core properties.", "Curve", "Conic", 30, Grasshopper2.UI.Rank.Normal))
    { }
    public DissectArc(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is a half circle of radius 1 centred at the world origin in the XY plane,
      // giving radius 1, start 0 and sweep pi.
      inputs.AddArc("Arc", "Ar", "Arc to dissect.", Access.Item, Requirement.MayBeMissing).Set(new Arc(new Circle(Plane.WorldXY, 1.0), Math.PI));
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPlane("Base Plane", "Pl", "Base plane representing both the centre and the orientation of the arc.", Access.Item);
      outputs.AddNumber("Radius", "Rd", "Radius of the arc.", Access.Item);
      outputs.AddAngle("Start Angle", "As", "Angle of the start of the arc, as measured anti-clockwise from the arc plane x-axis.", Access.Item);
      outputs.AddAngle("Sweep Angle", "Aw", "Angle of  the interior of the arc, as measured anti-clockwise within the arc plane.", Access.Item);
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Arc arc);

      access.SetItem(0, arc.Plane);
      // The radius goes out as a plain number, while the two angles below are wrapped with
      // Angle.FromRadians because those outputs are angle-typed.
      access.SetItem(1, arc.Radius);
      access.SetItem(2, Angle.FromRadians(arc.StartAngle));
      access.SetItem(3, Angle.FromRadians(arc.Angle));
    }
  }
}
