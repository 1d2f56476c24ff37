/*
 * Trims a curve to a parameter sub-interval. The requested interval is clamped to the curve's own
 * domain, with a warning for each side that overhangs. The clamped interval is then intersected
 * with that domain. Only a valid intersection of non-zero length is passed to the curve
 * assistant's Trim.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [IoId("00000000-8489-471e-a62b-5bb1b7f270fd")]
  [Author("ObleDor")]
  public sealed class TrimCurve : Component
  {
    public TrimCurve() : base(new Nomen("Trim Curve", "Trim a curve to a subdomain.", "Curve", "Fragment", 4, Rank.Normal))
    {
    }

    public TrimCurve(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cr", "Curve to trim.").Set(new Line(-2.0, -2.0, 0.0, 2.0, 2.0, 0.0));
      inputs.AddInterval("Domain", "Dm", "Trimming domain.").Set(new Interval(0.25, 0.75));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Trimmed curve.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var cr, out var ccr);
      access.GetItem<Interval>(1, out var dom);

      var crDom = ccr.GetDomain(cr);
      // Each end is clamped on its own. For example, with curve domain [0,1] and input [−0.5,0.4],
      // this branch warns and yields [0,0.4].
      if (dom.T0 < crDom.T0)
      {
        access.AddWarning("Out of bounds domain.", "The trimming domain may not be larger to the left than the original curve domain.");
        dom.T0 = crDom.T0;
      }
      if (dom.T1 > crDom.T1)
      {
        access.AddWarning("Out of bounds domain.", "The trimming domain may not be larger to the right than the original curve domain.");
        dom.T1 = crDom.T1;
      }

      // The intersection guards against inputs that still do not overlap the curve domain after
      // clamping.
      var sect = Interval.FromIntersection(dom, crDom);
      if (!sect.IsValid)
      {
        access.AddError("Out of bounds domain.", "The trimming domain must overlap at least somewhat with the original curve domain.");
        return;
      }
      // A zero-length overlap such as [1,1] would describe a point, not a curve, so it is
      // rejected.
      if (sect.IsSingleton)
      {
        access.AddError("Out of bounds domain.", "The intersection of the trimming domain and the curve domain may not be empty.");
        return;
      }

      cr = ccr.Trim(cr, sect);

      access.SetItem(0, cr);
    }
  }
}
