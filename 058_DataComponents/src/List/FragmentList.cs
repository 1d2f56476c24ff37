/*
 * Splits one list into consecutive fragments at a set of indices and outputs each fragment as a
 * branch of a tree. The indices are sorted and de-duplicated, then checked against bounds that
 * depend on the method, and a leading index that would only make an empty first fragment is
 * dropped. A single pass over the items fills a buffer of pears. At every split index the buffer
 * is flushed as a fragment, and that index's item (plus the previous item for IncludingIndices)
 * seeds the next fragment.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-9957-4829-a67d-b09ef365014e")]
  [Author("ObleDor")]
  public sealed class FragmentList : Component
  {
    #region Constructor

    public FragmentList()
      : base(new Nomen("Fragment List", "Break a list of items into consecutive fragments at specified indices.", "Data", "List", 2, Rank.Obscure))
    {
    }

    public FragmentList(IReader reader)
      : base(reader)
    {
    }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric(     "List", "Li", "List to fragment.",           Access.Twig, Requirement.MustExist)
                         .Set(new object?[] { "Apricot", "Banana", "Cherry", "Dewberry", "Eggplant", "Orange", "Lemon", "Lime" });
        inputs.AddIndex(     "Indices", "Ix", "Fragmentation indices.",      Access.Twig, Requirement.MustExist)
                         .Set(new      [] { 3, 5 });
        inputs.AddEnum<FragmentationMethod>("Method", "Mt", "Fragmentation method.", FragmentationMethod.BeginAtIndex, Access.Item, Requirement.MayBeMissing);
    }


    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddGeneric("Fragments", "Fr", "Fragments of the input list.", Access.Tree);

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig? twig);
      access.GetIndices(1, twig.LeafCount + 1, out var idTwig);
      access.GetItem(    2, out FragmentationMethod method);

      // Sorting is required: the split loop consumes indices from the front, and
      // RemoveDuplicateIndices only compares neighbours.
      var indices = idTwig.NonNullItems.ToList();
      indices.Sort();

      LowerUpper(method, twig, out var lower, out var upper);
      RemoveDuplicateIndices(access, indices);

      // Every index that is dropped here adds its own error, but the remaining indices are still
      // used.
      RemoveOutOfBoundsIndices(access, indices, lower, upper);
      // With no usable index, the whole list is output as the tree's only branch.
      if (indices.Count == 0)
      {
        access.AddWarning("No Indices", "No valid fragmentation indices were supplied.");
        access.SetTree(0, Garden.ITreeFromITwigs(new[] { twig }));
        return;
      }

      // This can empty the list (for example when the only index is 0), which is why the split
      // index below falls back to int.MaxValue.
      CleanInitialIndex(method, indices);

      List<ITwig> twigs = new List<ITwig>();
      List<IPear> pears = new List<IPear>();
      // An empty buffer still produces an empty branch, so the fragments keep their positions. For
      // example, BetweenIndices with indices 3 and 4 yields an empty fragment between the two
      // dropped items.
      void PearsToTwig()
      {
        if (pears.Count == 0)
        {
          twigs.Add(Garden.ITwigEmpty());
          return;
        }
        twigs.Add(Garden.ITwigFromPears(pears));
        pears.Clear();
      }

      // int.MaxValue is never reached by i, so once all indices are used up, every remaining item
      // goes into the last fragment.
      int index = indices.Count == 0 ? int.MaxValue : indices[0];
      for (int i = 0; i < twig.LeafCount; i++)
      {
        bool add = true;

        // Trace with 8 items and indices {3,5}. BeginAtIndex gives [0..2], [3,4], [5..7].
        // EndAtIndex (i <= index) gives [0..3], [4,5], [6,7]. IncludingIndices gives [0..3],
        // [3,4,5], [5,6,7]. BetweenIndices gives [0..2], [4], [6,7], dropping items 3 and 5.
        switch (method)
        {
          case FragmentationMethod.BeginAtIndex:
          case FragmentationMethod.BetweenIndices:
            add = i < index;
            break;                                                 
          case FragmentationMethod.EndAtIndex:
          case FragmentationMethod.IncludingIndices:
            add = i <= index;
            break;
        }

        if (add)
          pears.Add(twig[i]);
        else
        {
          // At i == 0 nothing has been collected yet, so no empty leading fragment is emitted.
          // This happens with BetweenIndices at index 0, where item 0 is simply dropped.
          if (i > 0 || pears.Count > 0)
            PearsToTwig();
          else
            pears.Clear();

          indices.RemoveAt(0);
          if (indices.Count == 0)
            index = int.MaxValue;
          else
            index = indices[0];

          // For IncludingIndices a split happens at i = index + 1, with index at least 1 after
          // cleaning, so i - 1 is at least 1. The item at the split index therefore ends one
          // fragment and also starts the next.
          if (method == FragmentationMethod.IncludingIndices)
            pears.Add(twig[i - 1]);
          if (method != FragmentationMethod.BetweenIndices)
            pears.Add(twig[i]);
        }
      }
      // Flushes the items after the last split index. If the last index consumed the final item,
      // this adds an empty branch.
      PearsToTwig();

      var tree = Garden.ITreeFromITwigs(twigs);
      access.SetTree(0, tree);
    }
    /// <summary>
    /// The default bounds are 0 to count - 1. EndAtIndex also accepts count, and BetweenIndices
    /// accepts -1 and count. An index of count never triggers a split, because i stays below it.
    /// </summary>
    private static void LowerUpper(FragmentationMethod method, ITwig twig, out int lower, out int upper)
    {
      lower = 0;
      upper = twig.LeafCount - 1;
      switch (method)
      {
        case FragmentationMethod.EndAtIndex:
          upper += 1;
          return;
        case FragmentationMethod.BetweenIndices:
          lower -= 1;
          upper += 1;
          return;
      }
    }

    private void RemoveOutOfBoundsIndices( IDataAccess access, List<int> indices, int lower, int upper)
    {
      // Walking backwards lets RemoveAt run without shifting the indices still to be checked.
      for (int i = indices.Count - 1; i >= 0; i--)
      {
        if (indices[i] < lower)
        {
          indices.RemoveAt(i);
          var index = Parameters.Input(1);
          access.AddError(CommonMessages.IndexTooLowText(index), CommonMessages.IndexTooLowInfo(index), CommonMessages.IndexingActions(index));
          continue;
        }
        else if (indices[i] > upper)
        {
          indices.RemoveAt(i);
          var index = Parameters.Input(1);
          access.AddError(CommonMessages.IndexTooHighText(index), CommonMessages.IndexTooHighInfo(index), CommonMessages.IndexingActions(index));
          continue;
        }
      }
    }

    private static void RemoveDuplicateIndices(IDataAccess access, List<int> indices)
    {
      // This only catches duplicates because the list is sorted, so equal values are adjacent. The
      // loop stops at 1 because index 0 has no left neighbour.
      for (int i = indices.Count - 1; i > 0; i--)
      {
        if (indices[i] == indices[i - 1])
        {
          access.AddWarning("Duplicate Index", $"The '{indices[i]}' index occurs more than once. Any duplicate indices will be ignored.");
          indices.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// A split at index 0 for BeginAtIndex or IncludingIndices would only emit an empty or
    /// duplicate leading fragment, so that index is dropped.
    /// </summary>
    private void CleanInitialIndex(FragmentationMethod method, List<int> indices)
    {
      switch (method)
      {
        case FragmentationMethod.BeginAtIndex:
        case FragmentationMethod.IncludingIndices:
          if (indices[0] == 0)
            indices.RemoveAt(0);
          break;
        case FragmentationMethod.BetweenIndices:
          // Index -1 sits before item 0 and has no item to drop, so it is removed.
          if (indices[0] == -1)
            indices.RemoveAt(0);
          break;
      }
    }
  }
}
