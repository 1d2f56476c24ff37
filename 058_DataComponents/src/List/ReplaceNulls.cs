/*
 * Fills the nulls in a list, either with one given value or with a neighbouring non-null item, and
 * reports how many were filled. A list without nulls, the None method and a missing replacement
 * value all pass the list through with a count of zero. The neighbour methods go through the local
 * FindPear. FindPear uses FindLeading and FindTrailing to locate the nearest non-null items before
 * and after an index.
 */
using System.Collections.Generic;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;

namespace DataComponents.List
{
  [Author("ObleDor")]
  [IoId("00000000-aa54-4348-a25e-d9bb116246b7")]
  public sealed class ReplaceNulls : Component
  {
    public ReplaceNulls() : base(new Nomen(
      "Replace Nulls", "Replace all the nulls in a list.", "Data", "List"))
    {
    }

    public ReplaceNulls(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("List", "Li", "List with nulls to replace.", Access.Twig).Set(@"Apple", null, null, @"Cherry");
      inputs.AddGeneric("Replacement", "Rp", "Optional replacement value.", Access.Item, Requirement.MayBeMissing).Set(@"Banana");
      inputs.AddEnum("Method", "Mt", "Replacement method.", NullReplacementMethod.Value);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Repaired List", "Li", "List with replaced nulls.", Access.Twig);
      outputs.AddInteger("Replacement Count", "Rn", "Number of replacements.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out var twig);
      access.GetIPear(1, out var replacement);
      access.GetItem(2, out NullReplacementMethod method);

      if (twig.NullCount == 0)
      {
        access.SetTwig(0, twig);
        access.SetItem(1, 0);
        return;
      }

      switch (method)
      {
        case NullReplacementMethod.None:
          access.SetTwig(0, twig);
          access.SetItem(1, 0);
          return;
        case NullReplacementMethod.Value:
          if (replacement is null)
          {
            access.SetTwig(0, twig);
            access.SetItem(1, 0);
            return;
          }

          var arr = twig.ToPearArray(ToArrayMethod.Always);

          for (var i = 0; i < arr.Length; i++)
            if (arr[i] is null)
              arr[i] = replacement;

          access.SetTwig(0, Garden.ITwigFromPears(arr));
          access.SetItem(1, twig.NullCount);
          break;
        default:
          // A list of only nulls has no neighbour to copy from, so it is returned as is, with a
          // warning.
          if (twig.NullCount == twig.LeafCount)
          {
            var text = method.ToString();
            access.AddWarning("Empty Twig", $"Twigs with only null values cannot be repaired using replacement method: {text}");
            access.SetTwig(0, twig);
            access.SetItem(1, 0);
            return;
          }

          var repairs = 0;
          var array = twig.ToPearArray(ToArrayMethod.Always);

          // Neighbours are searched in the original twig, not in the array being filled, so a
          // filled value never feeds the next null.
          for (var i = 0; i < array.Length; i++)
          {
            if (array[i] is null)
            {
              var pear = FindPear(i);
              // Strict methods find nothing at the ends of the list; those nulls stay and are not
              // counted.
              if (!(pear is null))
              {
                repairs++;
                array[i] = pear;
              }
            }
          }

          access.SetTwig(0, Garden.ITwigFromPears(array));
          access.SetItem(1, repairs);
          break;
      }

      // Returns the index of the nearest non-null item before other, or -1 if there is none.
      int FindLeading(int other)
      {
        for (var i = other - 1; i >= 0; i--)
          if (!twig.NullAt(i)) return i;

        return -1;
      }

      // Same search after other, towards the end of the list.
      int FindTrailing(int other)
      {
        for (var i = other + 1; i < twig.LeafCount; i++)
          if (!twig.NullAt(i)) return i;

        return -1;
      }

      IPear FindPear(int index)
      {
        var leading = FindLeading(index);
        var trailing = FindTrailing(index);
        // A missing neighbour gets the largest possible gap, so the closest rules pick the other
        // side. The all-null check above ensures one side exists.
        var gapLeading = leading < 0 ? int.MaxValue : (index - leading);
        var gapTrailing = trailing < 0 ? int.MaxValue : (trailing - index);

        // E.g. Apple, null, null, Cherry: for index 1 the gaps are 1 and 2, so both closest rules
        // pick Apple; for index 2 they pick Cherry. On equal gaps, BiasLeading takes the leading
        // item and BiasTrailing the trailing one.
        switch (method)
        {
          case NullReplacementMethod.ClosestBiasLeading:
            return gapLeading > gapTrailing ? twig[trailing] : twig[leading];
          case NullReplacementMethod.ClosestBiasTrailing:
            return gapTrailing > gapLeading ? twig[leading] : twig[trailing];
          case NullReplacementMethod.LeadingStrict:
            return leading < 0 ? null : twig[leading];
          case NullReplacementMethod.TrailingStrict:
            return trailing < 0 ? null : twig[trailing];
          case NullReplacementMethod.LeadingPliable:
            return leading < 0 ? (trailing < 0 ? null : twig[trailing]) : twig[leading];
          case NullReplacementMethod.TrailingPliable:
            return trailing < 0 ? (leading < 0 ? null : twig[leading]) : twig[trailing];
          default:
            return null;
        }
      }
    }
  }
}
