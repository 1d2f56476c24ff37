/*
 * Finds the parameter intervals over which a curve is straight within the absolute and angular
 * tolerances. A curve that is linear as a whole returns its full domain as the only result.
 * Otherwise the search runs on a Rhino curve conversion. When that conversion is a different
 * object from the input, each interval is mapped back to the input's parameters by arc length.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace CurveComponents.Analysis
{
  [Grasshopper2.Author("MaryK")]
  [GrasshopperIO.IoId("00000000-8DF0-468C-A660-9D1379CB0123")]
  public sealed class CurveLinearDomains : Component, IPinCushion
  {
    /// <inheritdoc />
    public CurveLinearDomains() : base(new Nomen("Linear Domains", "Find all subdomains where a curve is locally linear.", "Curve", "Analysis", 3))
    { }

    /// <inheritdoc />
    public CurveLinearDomains(GrasshopperIO.IReader reader) : base(reader)
    { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      // The default arc–line–arc polycurve has a single straight middle segment.
      var crv = new PolyCurve();
      crv.Append(new Arc(new Point3d(-2, 0, 0), Vector3d.YAxis, new Point3d(-1, 1, 0)));
      crv.Append(new Line(new Point3d(-1, 1, 0), new Point3d(1, 1, 0)));
      crv.Append(new Arc(new Point3d(1, 1, 0), Vector3d.XAxis, new Point3d(1, -1, 0)));

      inputs.AddCurve("Curve", "Cr", "Curve to evaluate.").Set(crv);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInterval("Domains", "Ds", "Subdomain where curve is locally linear.", Access.Twig);
      outputs.AddInteger("Count", "Cn", "Number of locally linear regions.");
    }

    /// <summary>
    /// Lists the absolute and angular tolerance pins that this component declares support for.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var input, out var assistant);
      access.GetTolerance(out double absTol);
      Angle angTol = default;
      access.GetTolerance(out angTol);

      Line line = default;
      double error = default;
      assistant.IsLinear(input, out line, out error);
      // The comparison is strict: an error exactly equal to the tolerance falls through to the
      // segment search.
      if (error < absTol)
      {
        access.SetTwig(0, new[] { assistant.GetDomain(input) });
        access.SetItem(1, 1);
        return;
      }

      var crv = assistant.ConvertToRhinoCurve(input);
      var doms = new List<Interval>();
      // A failed conversion yields an empty twig and a count of zero rather than an error.
      if (crv == null)
      {
        access.SetTwig(0, doms.ToArray());
        access.SetItem(1, doms.Count);
        return;
      }

      // The angular tolerance is passed in radians.
      foreach (var domain in crv.FindCollinearDomains(absTol, angTol.Radians))
      {
        double t0 = domain.T0;
        double t1 = domain.T1;

        // Lengths measured from the converted curve's start locate the same points on the input.
        // For example, a domain spanning lengths 1.5 to 2.5 becomes the input parameters found at
        // those two lengths.
        if (!ReferenceEquals(crv, input))
        {
          var len0 = crv.GetLength(new Interval(crv.Domain.T0, t0));
          var len1 = crv.GetLength(new Interval(crv.Domain.T0, t1));
          assistant.ParameterAtLength(input, len0, out t0);
          assistant.ParameterAtLength(input, len1, out t1);
        }

        doms.Add(new Interval(t0, t1));
      }

      access.SetTwig(0, doms.ToArray());
      access.SetItem(1, doms.Count);
    }
  }
}
