/*
 * Reorders a list by swapping items pair by pair, with each pair formed from matching positions in
 * the two index inputs. The swaps are applied in sequence to an integer map that starts as
 * 0.ArrayTo(LeafCount). The list is then reordered through that map, and the map itself is also
 * output so the same reordering can be reused elsewhere.
 */
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Order
{
  [IoId("00000000-6a52-43a9-80d9-ff274d07e785")]
  [Author("ObleDor")]
  public sealed class SwapItems : Component
  {
    #region Constructor

    public SwapItems()
      : base(new Nomen("Swap Items", "Swap the places of items in a list, pair by pair.", "Data", "Order", 5, Rank.Obscure))
    {
    }

    public SwapItems(IReader reader)
      : base(reader)
    {
    }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric(       "List", "Li", "List whose items to swap.",           Access.Twig, Requirement.MustExist)
               .Set(new object?[] { "Apricot", "Banana", "Cherry", "Dewberry", "Lemon", "Lime" });
        inputs.AddIndex(        "Index A", "Ia", "First index of each swapping pair.", Access.Twig, Requirement.MustExist).Set(new [] { 0 });
        inputs.AddIndex(        "Index B", "Ib", "Second index of each swapping pair.", Access.Twig, Requirement.MustExist).Set(new [] { 1 });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric( "Result",    "Li", "Modified list.", Access.Twig);
        outputs.AddInteger("Index Map", "Mp", "Index map containing the changes applied to the list.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig? twig);
      access.GetIndices(1, twig.LeafCount, out var indices);
      access.GetIndices(2, twig.LeafCount, out var swaps);

      var iA = indices.NonNullItems.ToArray();
      var iB = swaps.NonNullItems.ToArray();

      // All swaps act on this map, not on the list. The list is rearranged only once at the end.
      var map = 0.ArrayTo(twig.LeafCount);

      // Pairs are formed by position, so the two inputs must hold the same number of valid
      // indices. Otherwise the list and the starting map are output unchanged.
      if (iA.Length != iB.Length)
      {
        access.AddError            ($"Mismatch between inputs '{access.NameIn(1)}' and '{access.NameIn(2)}'.",
                                    "An equal number of indices must be provided in the second and third inputs.");
        access.SetTwig             (0, twig);
        access.SetTwig<int>        (1, map);
        return;
      }

      for (int i = 0; i < iA.Length; i++)
      {
        bool allowed = true;

        // Both indices of a pair are checked before deciding, so a pair with two bad indices
        // reports two errors.
        if (iA[i] < 0)                  {var inputA = Parameters.Input(1); access.AddError(CommonMessages.IndexTooLowText (inputA), CommonMessages.IndexTooLowInfo (inputA), CommonMessages.IndexingActions (inputA)); allowed = false;}
        else if (iA[i] >= twig.LeafCount) {var inputA = Parameters.Input(1); access.AddError(CommonMessages.IndexTooHighText(inputA), CommonMessages.IndexTooHighInfo(inputA), CommonMessages.IndexingActions(inputA)); allowed = false;}
        
        if (iB[i] < 0)                  {var inputA = Parameters.Input(2); access.AddError(CommonMessages.IndexTooLowText (inputA), CommonMessages.IndexTooLowInfo (inputA), CommonMessages.IndexingActions (inputA)); allowed = false;}
        else if (iB[i] >= twig.LeafCount) {var inputA = Parameters.Input(2); access.AddError(CommonMessages.IndexTooHighText(inputA), CommonMessages.IndexTooHighInfo(inputA), CommonMessages.IndexingActions(inputA)); allowed = false;}

        // An invalid pair is skipped, but the remaining pairs are still applied.
        if (!allowed)
          continue;

        // Swaps build on one another in order. On a three-item map, the pairs (0,1) and then (1,2)
        // first swap positions 0 and 1, and then positions 1 and 2 of that result.
        map.Swap(iA[i], iB[i]);
      }

      // The list is rearranged once, through the finished map.
      access.SetTwig              (0, twig.Map(new IndexMap(map)));
      access.SetTwig       (1,  map);
      return;
    }
  }
}
