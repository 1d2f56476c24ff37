/*
 * Builds combinations that take one item from each of several lists, filtered by a chosen pairing
 * rule, and outputs each combination as a twig in one tree. Every input but the last is a
 * user-managed list; the last is the pairing enum, and parameter creation and removal keep it
 * last. Process drops missing or empty lists, then walks index tuples like an odometer: indices
 * holds the position at each level and lengths holds the exclusive end that the rule sets on
 * descent.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;
using System.Collections.Generic;

namespace DataComponents.Order
{
  [Author("ObleDor")]
  [IoId("00000000-bca1-4949-9460-d5b60c810eec")]
  public sealed class CrossReference
    : Component
  {
    #region Constructors

    public CrossReference()
    : base(new Nomen("Cross Reference", "Cross reference values in multiple lists with each other.", "Data", "Order", 6))
    { }

    public CrossReference(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("", "", "", Access.Twig, Requirement.MayBeMissing)
        .Set("Apricot", "Banana", "Cherry");

      inputs.AddGeneric("", "", "", Access.Twig, Requirement.MayBeMissing)
        .Set("Orange", "Kumquat", "Lemon");

      inputs.AddEnum<CrossReferencing>("Pairing", "Pr", "Pairing mechanism to apply.", CrossReferencing.Diagonal, Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Groups", "Gr", "Groups consisting of all cross-references value combinations.", Access.Tree);
    }

    /// <summary>
    /// Requiring index below InputCount means new lists are inserted before the pairing input,
    /// which therefore stays last.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index)
      => side == Side.Input && index < Parameters.InputCount;

    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      var param = new GenericParameter(Nomen.Empty, Access.Twig)
      {
        Requirement = Requirement.MayBeMissing,
      };

      Parameters.AddInput(param, index, undo);
    }

    /// <summary>
    /// The InputCount - 1 bound excludes the final pairing input, so only list inputs can be
    /// removed.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index)
      => side == Side.Input && index < Parameters.InputCount - 1;

    public override void VariableParameterMaintenance()
    {
      // The loop stops before the last input so the pairing enum keeps its own name; list i gets
      // the nickname L(i+1).
      for (int i = 0; i < Parameters.InputCount - 1; ++i)
      {
        int k = i + 1;

        var nickname = $"L{k}";

        var param = Parameters.Input(i);
        param.FallbackName = nickname;
        param.ModifyNameAndInfo($"List {k}", $"The {k.ToEnglishOrdinal()} list whose items to cross reference.");
      }
    }

    protected override void Process(IDataAccess access)
    {
      // Decide how many branch-elements to iterate over:
      var twigs = new List<ITwig>(access.CountIn - 1);
      // Empty or missing lists are skipped, so depth counts only the lists that contribute items.
      for (int i = 0; i < access.CountIn - 1; ++i)
      {
        access.GetITwig(i, out ITwig twig);

        if (twig is not null && twig.LeafCount > 0)
          twigs.Add(twig);
      }

      if (twigs.Count is 0)
        return;

      // Get settings:
      access.GetItem(access.CountIn - 1, out CrossReferencing method);

      // Collect output pairings:
      var pairs = new List<ITwig>();

      int depth = twigs.Count;
      var indices = new int[depth];

      // Builds one combination from the item each level currently points at. The walk calls it
      // only after every level's index has passed its bounds check.
      void AddPair()
      {
        var pear = new IPear[depth];

        for (int i = 0; i < depth; ++i)
          pear[i] = twigs[i][indices[i]];

        pairs.Add(Garden.ITwigFromPears(pear));
      }

      bool AllEqual()
      {
        // A single list has no diagonal, so with depth 1 every item is emitted even in Diagonal
        // mode.
        if (depth < 2)
          return false;

        for (int i = 1; i < depth; ++i)
        {
          if (indices[i] != indices[0])
            return false;
        }

        return true;
      }

      // Iterate over all items using odometer approach:
      // We use lengths to track the ends at each level
      // This enables the triangular cases:
      var lengths = new int[depth];

      indices[0] = 0;
      lengths[0] = twigs[0].LeafCount;
      int level = 0;
      // The walk ends when backing up from level 0 sets level to -1. For two lists of three items,
      // the default rule gives 9 tuples and Diagonal gives 6, dropping (0,0), (1,1) and (2,2).
      // UpperTriangle gives (0,0), (0,1), (0,2), (1,1), (1,2) and (2,2), and UpperTriangleStrict
      // gives (0,1), (0,2) and (1,2).
      while (level >= 0)
      {
        if (indices[level] >= lengths[level])
        {
          // Move back up to previous level:
          --level;
          if (level >= 0)
            ++indices[level];
        }
        else
        {
          // Check for coincidence rule, to omit combinations
          // of the same indices, such as (A,A,A), (B,B,B), etc.:
          if (method is CrossReferencing.Coincident && level > 0)
          {
            // Coincident rejects an index that repeats at any earlier level, while Diagonal
            // rejects only tuples where all levels match. With three lists, (0,0,1) passes
            // Diagonal but fails Coincident.
            bool isCoincident = false;
            for (int i = 0; i < level; ++i)
            {
              if (indices[i] == indices[level])
              {
                isCoincident = true;
                break;
              }
            }

            if (isCoincident)
            {
              ++indices[level];
              continue;
            }
          }

          if (level == depth - 1)
          {
            // Process leaf, unless this is a diagonal result
            // in which the co-ordinates coincide:
            if (method is not CrossReferencing.Diagonal || !AllEqual())
              AddPair();

            // Increment leaf and repeat loop:
            // This will either repeat the leaf or move up the stack.
            ++indices[level];
          }
          else
          {
            // Traverse outwards to leaf:
            int current = indices[level];
            ++level;
            // Each triangular rule relates the new level only to the index one level up. Capping
            // lengths by this list's own count keeps lists of different lengths in range.
            int currentCount = twigs[level].LeafCount;

            // Apply triangular rules:
            switch (method)
            {
              case CrossReferencing.UpperTriangle:
                indices[level] = current;
                lengths[level] = currentCount;
                break;

              case CrossReferencing.UpperTriangleStrict:
                // This starting index can already equal the length; in that case the next pass
                // backs up at once and the level yields nothing.
                indices[level] = current + 1;
                lengths[level] = currentCount;
                break;

              case CrossReferencing.LowerTriangle:
                indices[level] = 0;
                // With current 1, the lower triangle gets length 2 (indices 0 and 1), while the
                // strict form below gets length 1 (index 0 only).
                lengths[level] = (current + 1 < currentCount) ? current + 1 : currentCount;
                break;

              case CrossReferencing.LowerTriangleStrict:
                indices[level] = 0;
                lengths[level] = (current < currentCount) ? current : currentCount;
                break;

              default:
                indices[level] = 0;
                lengths[level] = currentCount;
                break;
            }
          }
        }
      }

      // Output everything:
      access.SetTree(0, Garden.ITreeFromITwigs(pairs));
    }

    #endregion
  }
}
