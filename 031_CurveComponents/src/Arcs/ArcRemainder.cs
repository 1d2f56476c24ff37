/*
 * Replaces an arc's angle domain with the part of its circle it leaves out, starting where the
 * input arc ends and running the same way round.
 */
using System;
using Grasshopper2.Components;
using Rhino.Geometry;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-ce77-4516-a4ea-dd223f4b1bab")]
public sealed class ArcRemainder : Component
{
  public ArcRemainder() : base(new Grasshopper2.UI.Nomen("Arc Remainder", "Create the missing part of an arc.", "Curve", "Conic", 20, Grasshopper2.UI.Rank.Obscure))
  { }

  public ArcRemainder(GrasshopperIO.IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    var arc = new Arc(Plane.WorldXY, 1.0, Math.PI / 2.0);
    inputs.AddArc("Arc", "Ar", "Incomplete arc.", Grasshopper2.Parameters.Access.Item).Set(arc);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddArc("Arc", "Ar", "Arc spanning the gap of the input arc.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Arc arc);
    var ivl = arc.AngleDomain;

    // A full-turn arc only raises a warning here; below, la becomes 0 and the output has an empty
    // domain.
    if (Math.Abs(Math.Abs(ivl.Length) - Math.Tau) < 1E-64)
      access.AddWarning("Complete Arc", "A complete arc has no valid remainder.");

    double la;
    // Zero length gives a full circle. For a positive domain [0, pi/2], la is 3pi/2 and the result
    // is [pi/2, 2pi]. For a negative [0, -pi/2], la is -3pi/2 and the result is [-pi/2, -2pi].
    if (ivl.Length == 0.0) la = Math.Tau;
    else if (ivl.Length > 0.0) la = Math.Tau - ivl.Length;
    else la = -Math.Tau - ivl.Length;

    // The remainder starts at T1, the input arc's end angle, so the two arcs meet there.
    arc.AngleDomain = new Interval(ivl.T1, ivl.T1 + la);
    access.SetItem(0, arc);
  }
}
