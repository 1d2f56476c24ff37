/*
 * Reports the parameter intervals over which a curve is locally circular, plus their count, using
 * the absolute and angular tolerances from the two pins the class advertises. Curves that the
 * assistant finds linear within tolerance yield no domains. Curves that cannot be converted to a
 * Rhino curve give an empty result rather than an error. Domains found on the converted curve are
 * mapped back to the input's parameterisation by arc length when the two objects differ.
 */
namespace CurveComponents.Analysis;

[Author("ObleDor")]
[IoId("00000000-dec6-4707-bb18-d7779f6ead3f")]
public sealed class CurveCircularDomains : Component, IPinCushion
{
  public CurveCircularDomains([NotNull] IReader reader) : base(reader) { }
  public CurveCircularDomains() : base(new Nomen("Circular Domains", "Find all subdomains where a curve is locally circular.", "Curve", "Analysis", 3)) { }

  protected override void AddInputs([NotNull] InputAdder inputs)
  {
    var curve = new PolyCurve();
    curve.Append(new Line(new Point3d(-1, 0, 0), new Point3d(-1, 1, 0)));
    curve.Append(new Arc(new(-1, 1, 0), Vector3d.YAxis, new(0, 1, 0)));
    curve.Append(new Line(new Point3d(0, 1, 0), new Point3d(1, 1, 0)));

    inputs.AddCurve("Curve", "Cr", "Curve to evaluate.").Set(curve);
  }

  protected override void AddOutputs([NotNull] OutputAdder outputs)
  {
    outputs.AddInterval("Domains", "Ds", "Subdomain where curve is locally circular.", Access.Twig);
    outputs.AddInteger("Count", "Cn", "Number of locally circular regions.", Access.Item);
  }

  /// <summary>
  /// Lists the tolerance pins this component accepts, and Process reads both of them through
  /// GetTolerance.
  /// </summary>
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
      yield return AngularTolerancePin.Id;
    }
  }

  protected override void Process([NotNull] IDataAccess access)
  {
    if (!access.GetItemWithCurveAssistant(0, out var goo, out var assist)) return;
    access.GetTolerance(out double atol);
    Angle aatol = default;
    access.GetTolerance(out aatol);

    Line line = default;
    double devn = default;
    assist.IsLinear(goo, out line, out devn);
    // A straight curve cannot have circular regions, so the search is skipped and zero domains
    // with a count of 0 are output.
    if (devn < atol)
    {
      access.SetTwig(0, Array.Empty<Interval>());
      access.SetItem(1, 0);
      return;
    }

    var locus = assist.ConvertToRhinoCurve(goo);
    var domains = new List<Interval>();
    if (locus is null)
    {
      access.SetTwig(0, domains.ToArray());
      access.SetItem(1, domains.Count);
      return;
    }
    foreach (var domain in locus.FindCocircularDomains(atol, aatol.Radians))
    {
      var t0 = domain.T0;
      var t1 = domain.T1;

      // Converted parameters need not match the input's, so the same length from the start is
      // looked up on the input. For example, a subdomain starting 2.5 units along becomes the
      // input parameter 2.5 units from its start.
      if (locus != goo)
      {
        var dist_0 = locus.GetLength(new Interval(locus.Domain.T0, t0));
        var dist_1 = locus.GetLength(new Interval(locus.Domain.T0, t1));

        assist.ParameterAtLength(goo, dist_0, out t0);
        assist.ParameterAtLength(goo, dist_1, out t1);
      }

      domains.Add(new(t0, t1));
    }

    access.SetTwig(0, domains.ToArray());
    access.SetItem(1, domains.Count);
  }
}
