/*
 * Removes the items at the given indices from a list and outputs a boolean mask, as long as the
 * list, marking which positions were removed. Each requested index is checked against the list
 * length. Out-of-range indices add an error and are left out, while the valid ones are still
 * culled.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;


namespace DataComponents.Filter
{
  [IoId("00000000-1790-4c5e-B073-86E3C88B37C9")]
  [Author("JDoe")]
  public sealed class CullByIndex : Component
  {
    public CullByIndex()
    : base(new Nomen("Cull By Index", "Remove all specified items from a list.", "Data", "Filter", 10, Rank.Normal))
    { }


    public CullByIndex(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      var tmpList1 = new object[] { "Apricot", "Banana", "Cherry", "Dewberry" };
      inputs.AddGeneric("List", "Li", "List whose items to cull.", Access.Twig)
            .Set(tmpList1);

      var tmpList2 = new int[] { 0 };
      inputs.AddIndex("Indices", "Ix", "Indices of the items to be culled.", Access.Twig)
            .Set(tmpList2);
    }


    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Culled List", "Li", "List without the culled items.", Access.Twig);
      outputs.AddBoolean("Culling Pattern", "Cp", "The applied culling pattern.", Access.Twig);
    }


    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig list);
      int listLength = list.LeafCount;
      access.GetIndices(1, listLength, out var indices);


      // Validate requested indices.
      var tmpIndices = new List<int>();
      bool[] tmpCullingPattern = new bool[listLength];
      // Null entries in the index list are ignored by iterating NonNullItems.
      foreach (var i in indices.NonNullItems)
      {
        // An out-of-range index does not stop the loop, so one bad value still lets every valid
        // index be culled. Listing the same valid index twice adds it to tmpIndices twice but sets
        // the same mask slot.
        if (i < 0)
        {
          var info = base.Parameters.Input(1);
          access.AddError(CommonMessages.IndexTooLowText(info), CommonMessages.IndexTooLowInfo(info), CommonMessages.IndexingActions(info));
        }
        else if (i >= listLength)
        {
          var info = base.Parameters.Input(1);
          access.AddError(CommonMessages.IndexTooHighText(info), CommonMessages.IndexTooHighInfo(info), CommonMessages.IndexingActions(info));
        }
        else
        {
          tmpIndices.Add(i);
          tmpCullingPattern[i] = true;
        }
      }


      // With no valid index the input list is passed on as it is, while the mask output is still
      // set, all false.
      if (tmpIndices.Count == 0)
      {
        access.SetTwig(0, list);
      }
      else
      {
        // Return remaining objects.
        access.SetTwig(0, list.RemoveIndices(tmpIndices));
      }
      access.SetTwig(1, tmpCullingPattern);
    }
  }
}
