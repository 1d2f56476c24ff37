/*
 * Builds an arc on a base plane from a radius field and start and sweep angles given in radians.
 * The radius is sampled at the plane origin. A start angle outside 0 to Tau raises a warning and
 * is wrapped, and a sweep beyond one full turn either way raises a warning and is clipped to plus
 * or minus Tau. The arc is then cut from a circle on the plane using the interval from the start
 * angle to the start angle plus the sweep.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-da19-4be0-a80d-2ebf2f4af349")]
public sealed class ArcFromAngles : Component
{
  public ArcFromAngles() : base(new Grasshopper2.UI.Nomen("Arc From Angles", "Create an arc out of start and sweep angles.", "Curve", "Conic", 20, Grasshopper2.UI.Rank.Obscure))
  { }

  public ArcFromAngles(GrasshopperIO.IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPlane("Base Plane", "Pl", "Arc base plane.", Grasshopper2.Parameters.Access.Item).Set(Plane.WorldXY);
    inputs.AddField("Radius", "Rd", "Arc radius.", new Grasshopper2.UI.UiNumber(2, 1, 0.1m, 100), Grasshopper2.Parameters.Access.Item);
    inputs.AddAngle("Start Angle", "As", "Arc start angle, measured anti-clockwise from the base plane's x-axis", Grasshopper2.Parameters.Access.Item).Set(Angle.FromDegrees(0));
    inputs.AddAngle("Sweep Angle", "Aw", "Arc sweep angle, measured anti-clockwise from the start angle.", Grasshopper2.Parameters.Access.Item).Set(Angle.FromDegrees(90));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddArc("Arc", "Ar", "Arc defined by start and sweep angles.", Grasshopper2.Parameters.Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Plane pl);
    access.GetItem(1, out Field rd);
    access.GetItem(2, out Angle sa);
    access.GetItem(3, out Angle sw);

    // The radius field is sampled at the plane origin, which is the arc centre, and is not checked
    // here.
    var dataRd = rd.ScalarAt(pl.Origin);
    var dataStart = sa.Radians;
    var dataSwep = sw.Radians;
    // A start of 7 rad exceeds Tau (about 6.283) and takes this branch; values inside the range
    // pass unchanged.
    if (dataStart < 0.0 || dataStart > Math.Tau)
    {
      access.AddWarning("Out of bounds angle.", "Start angles which exceed a full circle will be wrapped.");
      dataStart = Grasshopper2.Maths.Wrap(dataStart, 0, Math.Tau);
    }
    // Sweeps may be negative down to -Tau, so only magnitudes above a full turn are limited.
    if (dataSwep > Math.Tau || dataSwep < -Math.Tau)
    {
      access.AddWarning("Out of bounds angle.", "Sweep angles which exceed a full circle are not allowed.");
      dataSwep = Grasshopper2.Maths.Clip(dataSwep, -Math.Tau, Math.Tau);
    }

    var circle = new Circle(pl, dataRd);
    // A negative sweep gives an interval whose end lies below its start.
    var arc = new Arc(circle, new Interval(dataStart, dataStart + dataSwep));

    access.SetItem(0, arc);
  }
}
