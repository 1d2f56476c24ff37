/*
 * Pairs up items of one list by index and splits each pair (a, b) across two outputs: item a goes
 * to the primary list and item b to the secondary. The pairing enum decides which index pairs the
 * nested loops visit. An optional flag drops any pair that holds a null. The two lists always grow
 * together, so entry k of each forms one pair.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Collections.Generic;

namespace DataComponents.Order
{
  [Author("ObleDor")]
  [IoId("00000000-2cb2-4a4b-8ab7-040ac61fe4a2")]
  public sealed class CrossingPairs
    : Component
  {
    #region Constructors

    public CrossingPairs()
    : base(new Nomen("Crossing Pairs", "Create pairs out of the elements of a given list.", "Data", "Order", 6))
    { }

    public CrossingPairs(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("List", "Li", "List whose elements to pair up.", Access.Twig)
            .Set("Apricot", "Banana", "Cherry", "Dewberry", "Eggplant", "Kumquat", "Lemon");

      inputs.AddEnum<CrossPairing>("Pairing", "Pr", "Pairing mechanism to apply.", CrossPairing.Diagonal, Access.Item);

      inputs.AddBoolean("Omit Nulls", "On", "If true, omit any pairs containing null elements.",
        ("Exclude", "Omit pairs containing null values."), ("Include", "Output pairs containing one or two null values."), Access.Item)
        .Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Primary Items", "P1", "List containing the primary elements of all pairs.", Access.Twig);
      outputs.AddGeneric("Secondary Items", "P2", "List containing the secondary elements of all pairs.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig twig);
      access.GetItem(1, out CrossPairing method);
      access.GetItem(2, out bool omitNulls);

      // Collect the values to output:
      var primary = new List<IPear>();
      var secondary = new List<IPear>();
      // Every pairing mode adds pairs through this method. The null filter runs before either list
      // grows, which keeps both lists the same length. The cancellation check runs once for each
      // kept pair.
      void AddPair(int a, int c)
      {
        var pair_a = twig[a];
        var pair_c = twig[c];

        // Omit nulls if so desired:
        if (omitNulls && (pair_a is null || pair_c is null))
          return;

        primary.Add(pair_a);
        secondary.Add(pair_c);

        access.Solution.Token.ThrowIfCancellationRequested();
      }

      // For the seven default items, All gives 49 pairs and Diagonal gives 42. LowerTriangle and
      // UpperTriangle give 28 each, and the two strict triangles give 21 each.
      switch (method)
      {
        case CrossPairing.All:
          for (int a = 0; a < twig.LeafCount; ++a)
            for (int b = 0; b < twig.LeafCount; ++b)
              AddPair(a, b);
          break;

        case CrossPairing.Diagonal:
          for (int a = 0; a < twig.LeafCount; ++a)
            for (int b = 0; b < twig.LeafCount; ++b)
              if (a != b)
                AddPair(a, b);
          break;

        case CrossPairing.LowerTriangle:
          // The lower triangle puts the larger index first. With three items it yields (0,0),
          // (1,0), (1,1), (2,0), (2,1) and (2,2).
          for (int a = 0; a < twig.LeafCount; ++a)
            for (int b = 0; b <= a; ++b)
              AddPair(a, b);
          break;

        case CrossPairing.LowerTriangleStrict:
          for (int a = 0; a < twig.LeafCount; ++a)
            for (int b = 0; b < a; ++b)
              AddPair(a, b);
          break;

        case CrossPairing.UpperTriangle:
          // The upper triangle puts the smaller index first, so each unordered pair appears once,
          // along with the self-pairs.
          for (int a = 0; a < twig.LeafCount; ++a)
            for (int b = a; b < twig.LeafCount; ++b)
              AddPair(a, b);
          break;

        case CrossPairing.UpperTriangleStrict:
          for (int a = 0; a < twig.LeafCount; ++a)
            for (int b = a + 1; b < twig.LeafCount; ++b)
              AddPair(a, b);
          break;
      }

      // Output the pairs:
      access.SetTwig(0, Garden.ITwigFromPears(primary));
      access.SetTwig(1, Garden.ITwigFromPears(secondary));
    }
    #endregion
  }
}
