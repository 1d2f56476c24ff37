/*
 * Keeps the part of a curve between two loci. A missing start locus falls back to ratio 0 and a
 * missing end locus to ratio 1. Both loci are resolved to curve parameters and the resulting
 * interval is cut down to the curve domain. That interval keeps the direction given by the two
 * loci and is checked before trimming. If the trim returns nothing, the original curve is output
 * along with an error.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [IoId("00000000-655d-4437-b75c-d5fa8e2d145f")]
  [Author("ObleDor")]
  public sealed class TrimCurveWithLoci : Component
  {
    public TrimCurveWithLoci() : base(new Nomen("Trim Curve at Loci", "Trim away the portions of a curve outside two loci.", "Curve", "Fragment", 4, Rank.Normal))
    {
    }

    public TrimCurveWithLoci(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Curve", "Cr", "Curve to trim.").Set(new Line(-2.0, -2.0, 0.0, 2.0, 2.0, 0.0));
      inputs.AddCurveLocus("Start Locus", "L1", "Optional first trimming position. If omitted, the start of the curve is retained.", Access.Item, Requirement.MayBeMissing);
      inputs.AddCurveLocus("End Locus", "L2", "Optional second trimming position. If omitted, the end of the curve is retained.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Portion of curve in between the loci.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var crv, out var ccr);
      var hasL1 = access.GetItem<CurveLocus>(1, out var l1);
      var hasL2 = access.GetItem<CurveLocus>(2, out var l2);

      // Defaulting to ratios 0 and 1 means omitting both loci keeps the whole curve.
      if (!hasL1)
        l1 = CurveLocus.FromRatio(0.0);
      if (!hasL2)
        l2 = CurveLocus.FromRatio(1.0);

      if (!l1.ResolveToParameter(crv, ccr, out var t1))
      {
        access.AddError("Invalid Locus", "The first locus could not be resolved.");
        return;
      }
      if (!l2.ResolveToParameter(crv, ccr, out var t2))
      {
        access.AddError("Invalid Locus", "The second locus could not be resolved.");
        return;
      }

      // The order of t1 and t2 is kept here, so a decreasing interval is possible when the end
      // locus comes before the start locus.
      var domTrim = new Interval(t1, t2);
      var domCurve = ccr.GetDomain(crv);
      var dom = Interval.FromIntersection(domTrim, domCurve);

      // The intersection may not keep the direction of domTrim. This swap restores it, so a
      // reversed request such as (0.8, 0.2) stays reversed after clamping.
      if (domTrim.IsIncreasing != dom.IsIncreasing)
        dom = new Interval(dom.T1, dom.T0);

      if (!dom.IsValid)
      {
        access.AddError("Invalid Domain", "The trimming domain is invalid.");
        return;
      }
      if (dom.IsSingleton)
      {
        access.AddError("Empty Domain", "The trimming domain is empty.");
        return;
      }

      // Trim can return null; that case is handled below rather than aborting.
      var trim = ccr.Trim(crv, dom);
      if (trim is null)
      {
        access.AddError("Invalid Trim", "The trimming operation failed to produce a result, the original curve will be retained.");
      }

      // On a failed trim the untrimmed curve is still written, so downstream components receive a
      // value next to the error.
      access.SetItem(0, trim ?? crv);
    }
  }
}
