/*
 * Moves chosen items to the front of a list and outputs the permutation used, where map entry i is
 * the source index of the item at position i. Requested indices fill the map from the front in the
 * order given. The remaining indices then follow in their original order.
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
  [IoId("00000000-3e6d-4336-b72e-23d3bd71b7fe")]
  public sealed class MoveToStart
    : Component
  {
    #region Constructors

    public MoveToStart()
    : base(new Nomen("Move To Start", "Move indicated items to the start of a list.", "Data", "Order", 5))
    { }

    public MoveToStart(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("List", "Li", "List to modify.", Access.Twig)
            .Set("Banana", "Dewberry", "Apricot", "Lime");

      inputs.AddIndex("Indices", "Ix", "Indices of the items to be moved to the start of the list.", Access.Twig)
            .Set(1);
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

      // One cursor serves both passes. It ends at count because each valid index is written once
      // and the second pass writes exactly the indices that remain.
      int insertion = 0;
      foreach (int index in indices.NonNullItems)
      {
        // Out-of-range indices add an error, but the loop goes on with the rest.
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
          // Repeated indices are written only once. For four items and indices 2, 0, the map
          // becomes 2,0,1,3. The default list with index 1 becomes Dewberry, Banana, Apricot,
          // Lime.
          if (seen.Add(index))
            map[insertion++] = index;
        }
      }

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
