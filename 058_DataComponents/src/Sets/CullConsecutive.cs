using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using GrasshopperIO;

namespace DataComponents.Sets
{
  [IoId("00000000-0d3f-4a60-b13f-b12506813ca0")]
  [Author("JaneQ")]
  public sealed class CullConsecutive : Component
  {
    public CullConsecutive()
      : base(new Grasshopper2.UI.Nomen("Cull Consecutive", "Delete consecutive identical values from a list.", "Data", "Filter", 10, Grasshopper2.UI.Rank.Normal))
    {
    }

    public CullConsecutive(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      var list = inputs.AddGeneric("List", "Li", "List with repeated values to cull.", Access.Twig);
      list.Set(["Apricot", "Banana", "Banana", "Cherry", "Apricot", "Lemon", "Lemon"]);

      var cyclical = inputs.AddBoolean(
        "Cyclical", "Cy", "Treat the list as a cyclical collection.",
      ("Cyclical", "The last item is considered adjacent to the first."),
      ("Linear", "The first and last items terminate the list."),
      Access.Item, Requirement.MayBeMissing);
      cyclical.Set(false);

      inputs.AddEnum(
        "Method", "Mt", "Culling method to apply.", CullConsecutiveMethod.RetainFirst);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
        "List", "Li", "List with remaining values.", Access.Twig);
      outputs.AddBoolean(
        "Culling Pattern", "Cp", "The applied culling pattern.", Access.Twig);
    }

    /// <summary>
    /// Works in three passes. It labels each run of equal neighbours with an id, optionally joins
    /// the wrap-around run, then marks items to cull per run.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Unpack inputs.
      access.GetITwig(0, out ITwig twig);
      access.GetItem(1, out bool cyclical);
      access.GetItem(2, out CullConsecutiveMethod method);

      // With fewer than two items there are no neighbours, so the input passes through with an
      // all-false pattern of the same length.
      if (twig.LeafCount < 2)
      {
        access.SetTwig(0, twig);
        access.SetTwig(1, ArrayEx.Create(false, twig.LeafCount));
        return;
      }

      // 1. Identify all runs of consecutive numbers.
      WorkDraft draft;
      draft.sequenceIds = new int[twig.LeafCount];

      draft.identifier = -1; // Our internal unique identifier for each subsequence.
      draft.seqFirstIndex = 0; // First index for our current subsequence.
      // Nulls are held as a null blob, so consecutive nulls count as one run and a null never
      // equals a value.
      draft.seqBlob = twig.NullAt(0) ? null : new AgnosticHashSet.Blob(twig[0]);
      for (int i = 1; i < twig.LeafCount; i++)
      {
        AgnosticHashSet.Blob? blob = twig.NullAt(i) ? null : new AgnosticHashSet.Blob(twig[i]);

        // Get the next blob and test its equality with the current one.
        if (EqualBlobs(blob, ref draft))
        {
          continue;
        }

        // If no match, set all subsequence ids from the first index to i, then move forwards.
        NextPattern(i, ref draft);
        draft.seqFirstIndex = i;
        draft.seqBlob = blob;
      }

      // Handle the last item.
      NextPattern(twig.LeafCount, ref draft);

      // Hacky fix for culling cyclical.
      if (cyclical)
      {
        // Adjacent if both are null, false if only one is null.
        bool a_b_adjacent;
        int lastIndex = twig.LeafCount - 1;
        bool firstNull = twig.NullAt(0);
        bool lastNull = twig.NullAt(lastIndex);
        if (firstNull && lastNull)
        {
          a_b_adjacent = true;
        }
        else if (firstNull || lastNull)
        {
          a_b_adjacent = false;
        }
        else
        {
          var a = new AgnosticHashSet.Blob(twig[0]);
          var b = new AgnosticHashSet.Blob(twig[lastIndex]);

          a_b_adjacent = a.Equals(b);
        }

        // The first and last runs are joined only when the ends are equal and are still separate
        // runs. This also means identifier == 0 is not affected by this step.
        if (a_b_adjacent && draft.sequenceIds[0] != draft.sequenceIds[lastIndex])
        {
          // Merge the first and last sequences together.
          int n;
          // Stops at index 1 so the first run's own ids are never overwritten. The last run always
          // carries the highest id, so relabelling it and decrementing identifier keeps the ids in
          // the range 0..identifier.
          for (n = lastIndex - 1; n > 0; n--)
          {
            if (draft.sequenceIds[n] != draft.sequenceIds[lastIndex])
            {
              break;
            }
            draft.sequenceIds[n] = draft.sequenceIds[0];
          }

          draft.sequenceIds[lastIndex] = draft.sequenceIds[0];

          draft.identifier--;
        }
      }

      // 2. Count all parial runs.
      var totals = new int[draft.identifier + 1];
      for (int i = 0; i < draft.sequenceIds.Length; i++)
      {
        totals[draft.sequenceIds[i]]++;
      }

      // A single run, or a non-cyclical list, does not wrap around its ends.
      bool linear = !cyclical || draft.identifier == 0;

      // 4. Build culling pattern from counts.
      int removeCount = 0;
      var removePattern = new bool[draft.sequenceIds.Length];
      for (int i = 0; i < twig.LeafCount; i++)
      {
        int seqId = draft.sequenceIds[i];

        // Skip all runs of a single item.
        if (totals[seqId] < 2)
        {
          continue;
        }

        bool shouldCull = false;
        switch (method)
        {
          case CullConsecutiveMethod.CullAll:
          case CullConsecutiveMethod.CullAllRecursive:
            // Delete the whole run.
            shouldCull = true;
            break;
          case CullConsecutiveMethod.CullLast:
            // Delete only the last item of the run.
            // If the next index does not share an id with current, this is the last one.
            int nextIndex = Maths.Wrap(i + 1, 0, draft.sequenceIds.Length);
            // In the linear case the final index is always the end of its run. In the cyclical
            // case the next index wraps to 0.
            shouldCull = (linear && i == draft.sequenceIds.Length - 1) || draft.sequenceIds[nextIndex] != seqId;
            break;
          case CullConsecutiveMethod.RetainFirst:
            // Delete all items but the first.
            int prevIndex = Maths.Wrap(i - 1, 0, draft.sequenceIds.Length);
            // In the example, RetainFirst culls indices 2 and 6, leaving Apricot, Banana, Cherry,
            // Apricot, Lemon.
            shouldCull = !(linear && i == 0) && draft.sequenceIds[prevIndex] == seqId;
            break;
        }

        if (shouldCull)
        {
          removePattern[i] = true;
          removeCount++;
        }
      }

      // Output the result of subtracting the deletion pattern from the input.
      if (removeCount == 0)
      {
        access.SetTwig(0, twig);
      }
      else
      {
        access.SetTwig(0, twig.RemovePattern(removePattern, RemovalMethod.RemoveWhenTrue));
      }

      // Output the pattern that we applied.
      access.SetTwig(1, removePattern);
    }

    /// <summary>
    /// Two nulls compare equal. A null and a value never do.
    /// </summary>
    private static bool EqualBlobs(AgnosticHashSet.Blob? other, ref WorkDraft a)
    {
      if (other is null) { return a.seqBlob is null; }
      if (a.seqBlob is null) { return false; }
      return a.seqBlob.Equals(other);
    }

    /// <summary>
    /// Gives a new id to every index from seqFirstIndex up to, but not including, index.
    /// </summary>
    private static void NextPattern(int index, ref WorkDraft a)
    {
      a.identifier++;

      // Set identifier for all items in this pattern.
      for (int i = a.seqFirstIndex; i < index; i++)
      {
        a.sequenceIds[i] = a.identifier;
      }
    }

    private struct WorkDraft
    {
      public AgnosticHashSet.Blob? seqBlob;
      public int identifier;
      public int seqFirstIndex;
      public int[] sequenceIds;
    }
  }
}
