/*
 * Removes outliers from a twig of arbitrary values and reports the removed indices. Values become
 * doubles through fast paths for double and int twigs, or through ConversionServer otherwise.
 * Nulls are skipped, and NaN, infinite or unconvertible leaves are flagged. The chosen detector
 * finds outliers among the surviving numbers, and their positions are mapped back to leaf indices.
 * A mask over all leaves then trims the original twig, so remaining items keep their original
 * type.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using Array = System.Array;
using Math = System.Math;

namespace MathsComponents.Statistics;

[IoId("00000000-f4b2-4552-b600-1109c0ccafad")]
[Author("ObleDor")]
public sealed class Truncate : Component
{
  public Truncate()
    : base(new Nomen("Truncate", "Remove the extreme values from a collection.", nameof(Maths), nameof(Statistics), 4, Rank.Normal))
  {
  }

  public Truncate(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    // The default input is 50 sorted samples from a Cauchy distribution, rounded to one decimal.
    // Its heavy tails give visible outliers. An unseeded System.Random makes the samples vary each
    // time the inputs are built.
    ContinuousDistribution distribution = ContinuousDistribution.CreateCauchy(20, 5);
    double[] cauchy = distribution.CreateSampling(new System.Random(), 50);
    cauchy = cauchy.Convert(x => Math.Round(x, 1));
    Array.Sort(cauchy);

    // 0
    inputs.AddGeneric("Values", "Vl", "Collection of values to truncate", Access.Twig);

    inputs[0].PersistentDataWeak = Garden.TreeFromList(cauchy);

    // 1
    inputs.AddEnum("Method", "Mt", "Outlier detection method.", TruncationMethod.Tukey);

    // 2
    inputs.AddNumber("Threshold", "Th", "Optional threshold parameter for detection algorithm. If unset, the canonical value for each method is used.", Access.Item, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    // 0
    outputs.AddGeneric("Remainder", "Rn", "Remaining values.", Access.Twig);

    // 1
    outputs.AddInteger("Indices", "Ix", "Outlier indices which were removed.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetITwig(0, out ITwig valuesTwig);
    access.GetItem(1, out TruncationMethod truncation);

    // Without a threshold, each method uses its own default, for example 1.5 for Tukey and 3.5 for
    // ZScoreMedian. An unrecognised method throws.
    if (!access.GetItem(2, out double threshold))
    {
      threshold = truncation switch
      {
        TruncationMethod.Percentile => 0.05,
        TruncationMethod.Tukey => 1.5,
        TruncationMethod.ZScoreMean => 3.0,
        TruncationMethod.ZScoreMedian => 3.5,
        TruncationMethod.Grubbs => 0.05,
        TruncationMethod.Trim => 0.05,
        _ => throw new Exception("Invalid method."),
      };
    }

    // Position j in values comes from leaf indices[j]. This pairing lets detector results be
    // mapped back to leaves.
    var values = new List<double>(valuesTwig.ItemCount);
    var indices = new List<int>(valuesTwig.ItemCount);

    // Optimise for double twigs
    bool[] bad = new bool[valuesTwig.LeafCount];

    // bad spans every leaf, including nulls. It collects non-finite and unconvertible entries now
    // and detected outliers later.
    if (valuesTwig is Twig<double> dTwig)
    {
      for (int i = 0; i < dTwig.LeafCount; i++)
        if (!dTwig.NullAt(i))
        {
          double val = dTwig.ItemAt(i);
          if (double.IsNaN(val) || double.IsInfinity(val))
            bad[i] = true;
          else
          {
            values.Add(val);
            indices.Add(i);
          }
        }
    }
    else if (valuesTwig is Twig<int> iTwig)
    {
      // Integers can never be NaN or infinite, so no finiteness check is needed on this path.
      for (int i = 0; i < iTwig.LeafCount; i++)
        if (!iTwig.NullAt(i))
        {
          values.Add(iTwig.ItemAt(i));
          indices.Add(i);
        }
    }
    else
    {
      for (int i = 0; i < valuesTwig.LeafCount; i++)
      {
        if (valuesTwig.NullAt(i)) continue;
        // A failed conversion adds a warning and flags the leaf without adding it to values.
        if (!ConversionServer.Convert(valuesTwig.ItemAt(i), out double dbl))
        {
          access.AddWarning("Invalid Value", "Only values which can be converted to numbers can be used in outlier detection.");
          bad[i] = true;
          continue;
        }
        if (double.IsNaN(dbl) || double.IsInfinity(dbl))
        {
          bad[i] = true;
          continue;
        }
        values.Add(dbl);
        indices.Add(i);
      }
    }

    // Each detector sees only the cleaned values and returns positions within that array. A null
    // result, which the default arm also gives, ends in an error.
    int[]? removal = truncation switch
    {
      TruncationMethod.Percentile => Maths.DetectOutliersPercentile(values.ToArray(), threshold),
      TruncationMethod.Tukey => Maths.DetectOutliersTukey(values.ToArray(), threshold),
      TruncationMethod.ZScoreMean => Maths.DetectOutliersZScore(values.ToArray(), threshold),
      TruncationMethod.ZScoreMedian => Maths.DetectOutliersModifiedZScore(values.ToArray(), threshold),
      TruncationMethod.Grubbs => Maths.DetectOutliersGrubbs(values.ToArray(), threshold),
      TruncationMethod.Trim => Maths.DetectOutliersTrim(values.ToArray(), threshold),
      _ => null,
    };

    if (removal is null)
    {
      access.AddError("Invalid Result", "The chosen method and data set do not allow for outlier computation.");
      return;
    }
    // With nothing detected, the input twig is passed through unchanged and the index output is
    // empty.
    if (removal.Length == 0)
    {
      access.SetTwig(0, valuesTwig);
      access.SetTwig(1, Array.Empty<int>());
      return;
    }

    // Each position is rewritten in place to its leaf index and flagged. For example, if values
    // came from leaves 0, 2 and 3 and the detector returns 2, that entry becomes 3 and leaf 3 is
    // flagged.
    for (int i = 0; i < removal.Length; i++)
    {
      removal[i] = indices[removal[i]];
      bad[removal[i]] = true;
    }

    // RemovePattern drops each leaf whose flag is true, so the remaining items keep their original
    // type instead of the converted doubles.
    valuesTwig = valuesTwig.RemovePattern(bad, RemovalMethod.RemoveWhenTrue);
    access.SetTwig(0, valuesTwig);
    access.SetTwig(1, removal);
  }
}
