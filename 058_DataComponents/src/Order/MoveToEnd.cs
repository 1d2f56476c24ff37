/*
 * Moves chosen items to the back of a list and outputs the permutation used, where map entry i is
 * the source index of the item at position i. Requested indices fill the map from its last slot
 * backwards. All other indices then fill it from the front in their original order.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using System;
using System.Collections.Generic;

namespace DataComponents.Order
{
  [Author("ObleDor")]
  [IoId("00000000-b7b0-44aa-b04c-71d0a1fdae7e")]
  public sealed class MoveToEnd
    : Component
  {
    #region Constructors

    public MoveToEnd()
    : base(new Nomen("Move To End", "Move indicated items to the end of a list.", "Data", "Order", 5))
    { }

    public MoveToEnd(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("List", "Li", "List to modify.", Access.Twig)
            .Set("Banana", "Dewberry", "Apricot", "Lime");

      inputs.AddIndex("Indices", "Ix", "Indices of the items to be moved to the end of the list.", Access.Twig)
            .Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Result", "Li", "Modified list.", Access.Twig);
      outputs.AddInteger("Index Map", "Mp", "Index map containing the changes applied to the list.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig twig);
      int count = twig.LeafCount;

      access.GetIndices(1, count, out Twig<int> indices);

      // Populate the index map:
      var map = new int[count];
      var seen = new HashSet<int>();

      // offset runs down from the last slot while insertion later runs up from zero. Each index is
      // stored exactly once, so the two cursors meet exactly and every slot gets filled.
      int offset = count - 1;

      foreach (int index in indices.NonNullItems)
      {
        // Out-of-range indices add an error but do not stop the loop, so the valid indices are
        // still moved.
        if (index < 0)
        {
          var param = Parameters.Input(1);
          access.AddError(CommonMessages.IndexTooLowText(param), CommonMessages.IndexTooLowInfo(param), CommonMessages.IndexingActions(param));
        }
        else if (index >= count)
        {
          var param = Parameters.Input(1);
          access.AddError(CommonMessages.IndexTooHighText(param), CommonMessages.IndexTooHighInfo(param), CommonMessages.IndexingActions(param));
        }
        else
        {
          // Duplicate indices are ignored. Because filling runs backwards, the first listed index
          // ends up last: for four items and indices 0, 2, the map becomes 1,3,2,0.
          if (seen.Add(index))
            map[offset--] = index;
        }
      }

      int insertion = 0;
      for (int i = 0; i < count; ++i)
      {
        if (!seen.Contains(i))
          map[insertion++] = i;
      }

      access.SetTwig(0, twig.Map(new IndexMap(map)));
      access.SetTwig(1, map);
    }
    #endregion
  }
}
