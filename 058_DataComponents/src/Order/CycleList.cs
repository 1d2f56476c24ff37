/*
 * Rotates a list by a signed offset and also outputs the index map it used, where entry i is the
 * source index of the item placed at position i. A zero offset returns the input list unchanged
 * together with an identity map.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using System;
using System.Collections.Generic;

namespace DataComponents.Order
{
  [Author("ObleDor")]
  [IoId("00000000-13f7-4289-9397-9f280756ac3f")]
  public sealed class CycleList
    : Component
  {
    #region Constructors

    public CycleList()
    : base(new Nomen("Cycle", "Cycle the items in a list by shifting them forwards or backwards.", "Data", "Order", 3))
    { }

    public CycleList(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("List", "Li", "List to cycle.", Access.Twig)
            .Set("Lemon", "Lime", "Apricot", "Dewberry");

      inputs.AddInteger("Offset", "Of", "Number of steps in the cycling process. Negative offsets move items backwards.", Access.Item)
            .Set(1);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Result", "Li", "Cycled list.", Access.Twig);
      outputs.AddInteger("Index Map", "Mp", "Index map containing the changes applied to the list.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig twig);
      access.GetItem(1, out int offset);

      // Early exit for no offset:
      if (offset is 0)
      {
        access.SetTwig(0, twig);
        // The identity map 0..count-1 keeps the map output consistent with the unchanged list.
        access.SetTwig(1, 0.ArrayTo(twig.LeafCount));
        return;
      }

      // Compute a new index map:
      var map = new int[twig.LeafCount];
      for (int i = 0; i < map.Length; ++i)
        map[i] = Maths.Wrap(i - offset, 0, map.Length);

      access.SetTwig(0, twig.Map(new IndexMap(map)));
      access.SetTwig(1, map);
    }
    #endregion
  }
}
