/*
 * Splits a curve into alternating dash and gap fragments by walking along its arc length with a
 * repeating pattern of lengths. Each pattern entry adds to a running length, which is turned into
 * a curve parameter, and the piece between the previous and new parameters is trimmed off. The
 * local Add function sends each piece to the dash or gap list in turn. Whatever is left at the end
 * goes to whichever list is due next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;

namespace CurveComponents.Analysis;

[IoId("00000000-458d-46c6-8d22-0b2e61fb0f80")]
[Author("ObleDor")]
public sealed class DashPattern
  : Component
{
  public DashPattern()
    : base(new Nomen("Dash Pattern", "Convert a curve into a sequence of dashes and gaps.", "Curve", "Fragment", 1, Rank.Important))
  {
  }

  public DashPattern(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to convert into dashes and gaps.", Access.Item, Requirement.MustExist)
      .Set(new Circle(Plane.WorldXY, 2.0))
      .Display = ObjectDisplay.Hidden;
    inputs.AddNumber("Pattern", "Pt", "Sequence of dash and gap lengths.", Access.Twig, Requirement.MustExist)
      .Set([0.5, 0.25]);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Dashes", "Ds", "Dash fragments.", Access.Twig);
    outputs.AddCurve("Gaps", "Gp", "Gap fragments.", Access.Twig)
      .Display = ObjectDisplay.Hidden;
  }

  protected override void Process(IDataAccess access)
  {
    access.GetCurve(0, out var curve);
    access.GetTwig(1, out Twig<double> pattern);

    // Null entries are dropped, so only numeric pattern values take part in the cycle.
    var patternArray = pattern.NonNullItems.ToArray();
    if (patternArray.Length < 1)
    {
      access.AddError("Invalid dash pattern.", "Dash pattern must contain at least one number.");
      return;
    }

    var interval = curve.Domain;
    var totalLength = 0.0;

    // Negative entries are clamped to zero with a warning rather than rejected.
    for (var i = 0; i < patternArray.Length; i++)
    {
      if (patternArray[i] < 0.0)
      {
        access.AddWarning("Negative pattern element.", "Dash pattern element may not be negative.");
        patternArray[i] = 0.0;
      }

      totalLength += patternArray[i];
    }

    // A positive total guarantees the running length grows every cycle, so the loop below cannot
    // run forever.
    if (totalLength < 1e-12)
    {
      access.AddError("Zero length pattern.", "Dash pattern total length must be significantly positive.");
      return;
    }

    var dashes = new List<object>();
    var gaps = new List<object>();

    // The first fragment is always a dash. Add flips this flag on every call, including calls with
    // null.
    var isDash = true;
    var patternIndex = 0;

    var length = 0.0;
    var start = interval.Min;

    while (true)
    {
      // The pattern repeats. With [0.5, 0.25], the cut points fall at lengths 0.5, 0.75, 1.25, 1.5
      // and so on.
      var dashLength = patternArray[patternIndex];
      patternIndex = (patternIndex + 1) % patternArray.Length;

      object? trimmed = null;

      // A zero entry cuts nothing but still calls Add(null), which keeps dash and gap alternation
      // aligned. For example, [1, 0] gives abutting dashes with null gaps between them.
      if (dashLength > 0.0)
      {
        length += dashLength;

        // The walk stops once the target length cannot be resolved or lands past the domain end.
        // That final entry is never added.
        if (
          !curve.Assistant.ParameterAtLength(curve.Curve, length, out var t) ||
          t > interval.Max
        )
        {
          break;
        }

        trimmed = curve.Assistant.Trim(curve.Curve, new Interval(start, t));
        start = t;
      }

      Add(trimmed);
    }

    // On a circle of radius 2 (length about 12.566) with [0.5, 0.25], the last full dash ends at
    // 12.5 and the next cut at 12.75 stops the loop. The remaining piece then goes to the gap
    // list.
    if (start < interval.Max)
    {
      Add(
        curve.Assistant.Trim(curve.Curve, new Interval(start, interval.Max))
      );
    }

    access.SetTwig(0, dashes.ToArray()); // Dashes
    access.SetTwig(1, gaps.ToArray()); // Gaps

    // Local functions follow
    void Add(object? fragment)
    {
      if (isDash)
      {
        dashes.Add(fragment);
      }
      else
      {
        gaps.Add(fragment);
      }

      isDash = !isDash;
    }
  }
}
