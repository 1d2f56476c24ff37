/*
 * Cuts an arc from a base circle using an interval of angles in radians, with no checks on the
 * interval.
 */
using System;
using Grasshopper2.Components;
using Rhino.Geometry;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-4463-48f6-8acd-1324459b5feb")]
public sealed class ArcFromInterval : Component
{

  public ArcFromInterval() : base(new Grasshopper2.UI.Nomen("Arc From Interval", "Create an arc out of a base circle and an angle interval.", "Curve", "Conic", 30, Grasshopper2.UI.Rank.Obscure))
  { }

  public ArcFromInterval(GrasshopperIO.IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCircle("Base Circle", "Ci", "Arc base circle.", Grasshopper2.Parameters.Access.Item).Set(new Circle(Plane.WorldXY, 1.0));
    inputs.AddInterval("Angle Interval", "In", "Arc angle interval, in radians.", Grasshopper2.Parameters.Access.Item).Set(new Interval(0.0, Math.PI / 2.0));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddArc("Arc", "Ar", "Arc defined by angle interval.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Circle cir);
    access.GetItem(1, out Interval ivl);
    // Interval values are angles measured on the circle's own plane; the default 0 to pi/2 gives a
    // quarter of the circle.
    access.SetItem(0, new Arc(cir, ivl));
  }
}
