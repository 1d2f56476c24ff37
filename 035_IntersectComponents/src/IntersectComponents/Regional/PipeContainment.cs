/*
 * Tests whether a point lies inside implied pipes, each given by an axis curve and a radius,
 * without building any pipe geometry. For each axis, a curve type assistant finds the closest
 * curve point. The test point counts as inside when its distance to that point is less than the
 * radius adjusted by the tolerance. The outputs report whether any pipe contains the point and
 * list the indices of those that do.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;

using Rhino.Geometry;

using static Grasshopper2.Extensions.ArrayEx;

namespace IntersectComponents.Regional
{
  [IoId("00000000-1664-4e0e-a97d-52c93497edaf")]
  [Author("ObleDor")]
  public sealed class PipeContainment : Component, IPinCushion
  {
    public PipeContainment() : base(new Nomen("Pipe Containment", "Determine whether a point is contained inside one or more implied curve pipes.", "Intersect", "Relation", 3, Rank.Obscure)) { }
    public PipeContainment(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Pipe Axes", "Px", "Pipe axis curves.", Access.Twig).Set(new Line(0, 0, 0, 5, 0, 0));
      inputs.AddNumber("Pipe Radii", "Pr", "Radius for each pipe.", Access.Twig).Set(1.0);
      inputs.AddPoint("Point", "Pt", "Point for inclusion test.", Access.Item).Set(Point3d.Origin);
      inputs.AddBoolean("Strict", "St", "If true, the inclusion is strict.", Access.Item).Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Inside", "In", "True if the point is on the inside of at least one of the pipes.", Access.Item);
      outputs.AddInteger("Indices", "Ix", "Indices of all pipes which contain the point.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins { get { yield return AbsoluteTolerancePin.Id; } }

    protected override void Process(IDataAccess access)
    {
      var branches_curve = default(ITwig);
      access.GetITwig(0, out branches_curve);
      var input_radii = default(Twig<double>);
      access.GetTwig(1, out input_radii);
      var point = default(Point3d);
      access.GetItem(2, out point);
      var strict = default(bool);
      access.GetItem(3, out strict);
      var tolerance = default(double);
      access.GetTolerance(out tolerance);

      var inside = false;
      var indices = new List<Pear<int>>();
      for (var i = 0; i < branches_curve.LeafCount; i++)
      {
        // Radii are matched to axes by index, and the last radius is reused for any further axes:
        // with three axes and one radius, all three use the radius at index 0.
        var j = Math.Min(i, input_radii.LeafCount - 1);
        if (branches_curve.NullAt(i) || input_radii.NullAt(j))
        {
          continue;
        }

        var radius = Math.Abs(input_radii.ItemAt(j));
        // With radius 1 and tolerance 0.01, strict mode tests against 0.99 and non-strict mode
        // against 1.01. A strict radius no larger than the tolerance drops to 0, and that pipe is
        // skipped.
        if (strict) { radius = Math.Max(0, radius - tolerance); } else { radius += tolerance; }

        if (radius <= 0)
        {
          continue;
        }

        var curve = branches_curve.ItemAt(i);
        var curve_assistant = TypeAssistantServer.FindCurveAssistant(curve);
        if (curve_assistant is null)
        {
          access.AddError("Invalid Pipe Axis", "Pipe axis is not a known curve type."); continue;
        }

        // Distance is measured to the closest point on the axis, so the region is rounded past an
        // open curve's ends. For the default line from (0,0,0) to (5,0,0), the point (-0.5,0,0)
        // lies 0.5 from the start and counts as inside.
        var t = curve_assistant.FindClosestParameter(curve, point);
        if (double.IsNaN(t))
        {
          continue;
        }

        var cp = curve_assistant.EvaluatePosition(curve, t);
        if (!cp.IsValid || cp.DistanceTo(point) >= radius)
        {
          continue;
        }

        inside = true;
        // The recorded index is the axis's leaf position in the input, paired with that axis's
        // metadata.
        indices.Add(Grasshopper2.Data.Garden.Pear(i, branches_curve.MetaAt(i)));
      }

      access.SetItem(0, inside);
      access.SetTwig(1, Garden.TwigFromPears(indices));
    }
  }
}
