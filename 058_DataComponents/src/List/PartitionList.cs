/*
 * Cuts one list into consecutive segments whose lengths follow the pattern input, cycling through
 * the pattern until the list runs out, and outputs each segment as its own branch. Pattern entries
 * are validated first; the list is then sliced in a single forward pass.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-aa32-43fb-a8f8-d6cc344eec67")]
  [Author("JaneDoe")]
  public sealed class PartitionList : Component
  {
    public PartitionList()
      : base(new Nomen(
               "Partition List",
               "Divide a list into consecutive shorter lists, using a specified pattern.",
               "Data", "List",
               2,
               Rank.Normal))
    {

    }
    public PartitionList(IReader reader)
      : base(reader)
    {

    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs
        .AddGeneric(
          "List", "Li", "List to partition.", Access.Twig)
        .Set(new object[] { "Apricot", "Banana", "Cherry", "Dewberry", "Eggplant", "Kumquat", "Lemon", "Lime", "Orange" });

      inputs
        .AddInteger(
          "Partition Pattern", "Pp", "Lengths of partitioned segments.", Access.Twig)
        .Set(new int[] { 2, 3 });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
        "Segments", "Sg",
        "Consecutive parts of the original list.",
        Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig input);
      access.GetTwig(1, out Twig<int> partitions);

      var partAll = new List<int>();
      int partTotal = 0;
      // Null pattern items are skipped. Negative lengths are reported and dropped, zeros are kept
      // but warned about, and only positive lengths add to partTotal.
      foreach (int p in partitions.NonNullItems)
      {
        if (p < 0)
        {
          access.AddError(
            $"The '{access.NameIn(1)}' input contains negative values.",
            $"Partitioning patterns may not contain negative values. This element will be skipped.");
        }
        else if (p == 0)
        {
          access.AddWarning(
            $"The '{access.NameIn(1)}' input contains an empty partition.",
            $"Partitioning patterns may contain zero length elements, but they result in empty lists and are probably a mistake.");
          partAll.Add(p);
        }
        else
        {
          partTotal += p;
          partAll.Add(p);
        }
      }

      // A positive total guarantees that idx advances during every cycle through the pattern, so
      // the slicing loop ends. Without one, the method returns without setting any output.
      if (partTotal == 0)
      {
        access.AddError(
          $"The '{access.NameIn(1)}' input contains only empty partitions.",
          $"Patterns must contain at least a single positive partitioning length.");
        return;
      }

      var items = input.ToPearArray(ToArrayMethod.Always);
      var output = new List<ITwig>();
      int idx = 0;
      int ptr = 0;
      // ptr wraps around the pattern. With the default nine items and pattern {2, 3}, idx goes 0,
      // 2, 5, 7, 10, giving segments of 2, 3, 2 and 2 items; the last segment is cut short at the
      // end of the list.
      while (true)
      {
        int p = partAll[ptr];
        ptr = (ptr + 1) % (partAll.Count);

        // A zero entry emits an empty segment without moving idx.
        if (p == 0)
        {
          output.Add(Garden.ITwigEmpty());
        }
        else
        {
          int cut = idx + p;
          if (cut <= items.Length)
            output.Add(Garden.ITwigFromPears(items.Slice(idx, cut)));
          else
            output.Add(Garden.ITwigFromPears(items.Slice(idx, items.Length)));

          idx = cut;

          // Stops right after the segment that reaches the end, so zeros that follow it add
          // nothing. An empty list still yields one empty segment from the first positive length.
          if (idx >= items.Length)
            break;
        }
      }
      access.SetTree(0, Garden.ITreeFromITwigs(output));
    }
  }
}
