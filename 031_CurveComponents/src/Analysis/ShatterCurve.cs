using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

// ReSharper disable once CheckNamespace

namespace CurveComponents.Analysis
{
  /// <summary>
  /// Default ShatterCurve component type definition.
  /// </summary>
  [IoId("00000000-808a-4862-ae81-785a8b4c959e")]
#pragma warning disable RSBP007 // Misplaced Author Attribute
  [Author("ObleDor")]
#pragma warning restore RSBP007 // Misplaced Author Attribute
  public sealed class ShatterCurve : Component
  {
    /// <inheritdoc/>
    public ShatterCurve()
      : base(new Nomen("Shatter Curve", "Split a curve into subcurve fragments at a collection of curve loci.",
        "Curve", "Fragment", 1, Rank.Normal))
    { }

    /// <inheritdoc/>
    public ShatterCurve(IReader reader)
      : base(reader) { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      var curveP = inputs.AddCurve("Curve", "Cr", "Curve to shatter into fragments.");
      curveP.Set(new Circle(Plane.WorldXY, 2.0));
      curveP.Display = Grasshopper2.Doc.ObjectDisplay.Visible;

      var lociP = inputs.AddCurveLocus("Loci", "Lc", "Collection of splitting loci.",
        Access.Twig);

      lociP.Set((CurveLocus)0.5, (CurveLocus)0.25);
    }

    /// <inheritdoc/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Fragments", "Fr", "Curve fragments after shattering.", Access.Twig);

      outputs.AddInterval("Domains", "Ds", "Curve subdomains coincident with the fragments.", Access.Twig);
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      // Both outputs are twigs, so Fragments and Domains line up item for item.
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);

      access.GetTwig(1, out Twig<CurveLocus> loci);

      var domain = assistant.GetDomain(curve);
      var isClosed = assistant.IsClosed(curve);

      var splits = new List<double>(loci.ItemCount);
      foreach (var curveLocus in loci.NonNullItems)
      {
        if (curveLocus.ResolveToParameter(curve, assistant, out double t))
        {
          if (domain.IncludesParameter(t))
          {
            splits.Add(t);
            continue;
          }

          access.AddWarning("Invalid Locus", $"The '{curveLocus}' locus falls outside of the curve domain.");
          continue;
        }

        access.AddWarning("Invalid Locus", $"The '{curveLocus}' locus could not be resolved to a valid curve parameter.");
      }

      if (splits.Count == 0)
      {
        access.SetTwig(0, new[] { curve });
        access.SetTwig(1, new[] { domain });
        return;
      }

      // Clean up splits to build intervals.
      splits.Sort();

      // Walking backwards lets RemoveAt run without shifting the indices still to be compared.
      // Only exact duplicates are removed, so near-equal parameters still yield very short
      // fragments.
      for (int i = splits.Count - 1; i > 0; i--)
      {
        if (splits[i] == splits[i - 1])
          splits.RemoveAt(i);
      }

      // On a closed curve a single parameter would give no interval at all, because the seam is
      // not added as an end.
      if (splits.Count == 1 && isClosed)
      {
        access.AddWarning("Insufficient Shatter Points", "Closed curves require at least two points in order to be shattered.");
        access.SetTwig(0, new[] { curve });
        access.SetTwig(1, new[] { domain });
        return;
      }

      // Open curves get their domain ends added so the first and last fragments reach the curve
      // ends. Closed curves instead get a wrap-around piece from the last split back across the
      // seam to the first.
      if (!isClosed)
      {
        if (splits[0] != domain.T0) splits.Insert(0, domain.T0);
        if (splits.Last() != domain.T1) splits.Add(domain.T1);
      }

      // N sorted parameters give N-1 intervals. For example, splits 0, 0.25, 0.5, 1 give [0,0.25],
      // [0.25,0.5] and [0.5,1].
      var subdomains = new List<Interval>(splits.Count - 1);
      for (int i = 1; i < splits.Count; i++)
      {
        double t0 = splits[i - 1];
        double t1 = splits[i];
        subdomains.Add(new Interval(t0, t1));
      }

      // On a closed curve the last fragment runs from the last split across the seam to the first,
      // unless splits at both domain ends already close the loop.
      if (isClosed && (splits[0] != domain.T0 || splits.Last() != domain.T1))
        subdomains.Add(new Interval(splits.Last(), splits[0]));

      var fragments = new List<object?>();
      foreach (var sub in subdomains)
      {
        // Trim may return null, and null stays in the list so that fragments stay aligned
        // index-for-index with Domains.
        object? fragment = assistant.Trim(curve, sub);
        fragments.Add(fragment);
      }

      access.SetTwig(0, fragments.ToArray());
      access.SetTwig(1, subdomains.ToArray());
    }
  }
}
