/*
 * Replaces list items at given indices, taking values from a replacement list. When that list is
 * missing or empty, it writes nulls instead. Any index outside the list stops the component with
 * an error and no output.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataComponents.List
{
  [Author("ObleDor")]
  [IoId("00000000-11d9-4337-b6cf-7d952d1bcd2a")]
  public sealed class ReplaceItems : Component
  {
    public ReplaceItems() : base(new Nomen(
      "Replace Indices", "Replace items in a list by index.", "Data", "List"))
    {
    }

    public ReplaceItems(IReader reader) : base(reader)
    {
      // Components read from a file get the same MayBeMissing requirement on the replacements
      // input that AddInputs declares.
      Parameters.Input(2).Requirement = Requirement.MayBeMissing;
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("List", "Li", "List whose items to replace.", Access.Twig).Set("Banana", "Banana", "Banana");
      inputs.AddIndex("Indices", "Ix", "Indices of items to replace.", Access.Twig).Set(0);
      inputs.AddGeneric("Replacements", "Rp", "Replacing values. If not specified, the items will be replaced with nulls.", Access.Twig, Requirement.MayBeMissing).Set("Orange");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Modified List", "Li", "List with replaced items.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out var items);
      access.GetIndices(1, items.LeafCount, out var indices);
      access.GetITwig(2, out var replacements);
      var replacementsLCount = replacements?.LeafCount ?? 0;

      // Without any indices the list is returned unchanged.
      if (indices.ItemCount == 0)
      {
        access.SetTwig(0, items);
        return;
      }

      if (replacementsLCount > indices.LeafCount)
      {
        access.AddWarning($"The '{access.NameIn(2)}' input contains too much data.", "The number of replacements is limited to the number of indices, any replacement values specified beyond that will be ignored.");
      }

      var pears = items.ToPearArray(ToArrayMethod.Always);

      // Replacements are matched by position in the index list, and the last one is reused once
      // they run out: indices 0, 1, 2 with replacements X, Y give X, Y, Y. Null indices are
      // skipped but still use up their position.
      for (var i = 0; i < indices.LeafCount; i++)
      {
        if (indices.NullAt(i))
          continue;

        var par = indices.ItemAt(i);

        if (par < 0)
        {
          var parData = Parameters.Input(1);
          access.AddError(CommonMessages.IndexTooLowText(parData), CommonMessages.IndexTooLowInfo(parData), CommonMessages.IndexingActions(parData));
          return;
        }

        if (par >= items.LeafCount)
        {
          var parData = Parameters.Input(1);
          access.AddError(CommonMessages.IndexTooHighText(parData), CommonMessages.IndexTooHighInfo(parData), CommonMessages.IndexingActions(parData));
          return;
        }

        // If the same index appears twice, the value written last wins.
        pears[par] = replacementsLCount == 0 ? null : replacements[Math.Min(i, replacementsLCount - 1)];
      }

      access.SetTwig(0, Garden.ITwigFromPears(pears));
    }
  }
}
