/*
 * Reorders a list by an integer index map of the same length, using the list's Map method. Maps
 * that differ in length or contain nulls are rejected before any reordering.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using System;

namespace DataComponents.Order
{
  [Author("ObleDor")]
  [IoId("00000000-09f4-4421-854d-31e5ed65b8f9")]
  public sealed class MapItems
    : Component
  {
    #region Constructors

    public MapItems()
    : base(new Nomen("Map Items", "Reorder the items in a list as indicated by an index map.", "Data", "Order", 2))
    { }

    public MapItems(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("List", "Li", "List to reorder.", Access.Twig);
      inputs.AddInteger("Map", "Mp", "Index map.", Access.Twig);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Result", "Li", "Reordered list.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig list);
      access.GetTwig(1, out Twig<int> map);

      // The length check runs first, so a mismatched map is reported even if it also holds nulls.
      // Neither error sets any output.
      if (map.LeafCount != list.LeafCount)
      {
        access.AddError("Input mismatch.", "The index map must have the same size as the list.");
        return;
      }

      // Validate indices:
      if (map.NullCount > 0)
      {
        access.AddError("Null inputs.", "An index map may not contain null values.");
        return;
      }

      // Entry i of the map names the source item to place at position i.
      var shuffled = list.Map(new IndexMap(map.ToItemArray(ToArrayMethod.Always)));
      access.SetTwig(0, shuffled);
    }
    #endregion
  }
}
