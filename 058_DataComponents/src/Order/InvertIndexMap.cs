/*
 * Computes the inverse of an integer index map, so that applying it after the original restores
 * the first order. Maps with nulls or out-of-range entries cause an error and produce no output.
 * Entries that would land in a slot already claimed cause a warning and are skipped.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using System;

namespace DataComponents.Order
{
  [Author("ObleDor")]
  [IoId("00000000-9f06-4d70-b7c8-762692d939a5")]
  public sealed class InvertIndexMap
    : Component
  {
    #region Constructors

    public InvertIndexMap()
    : base(new Nomen("Invert Map", "Invert an index map. An inverted map undoes the changes indicated by the original map.", "Data", "Order", 2))
    { }

    public InvertIndexMap(IReader reader)
    : base(reader)
    { }

    #endregion

    #region Protected methods

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Map", "Mp", "Index map to invert.", Access.Twig)
            .Set(0, 2, 1, 6, 3, 4, 5);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Inverted Map", "Pm", "Inverted index map.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<int> twig);

      // Validate values:
      if (twig.NullCount > 0)
      {
        access.AddError("Null inputs.", "An index map may not contain null values.");
        return;
      }

      // Every entry must lie in 0..Length-1, because the loop below uses each entry as an array
      // index twice.
      var array = twig.ToPearArray(ToArrayMethod.Always);
      for (int i = 0; i < array.Length; ++i)
      {
        if (array[i].Item < 0 || array[i].Item >= array.Length)
        {
          access.AddError("Out of bound index.", "An index map may not contain integers which exceed the valid indices of the map collection.");
          return;
        }
      }

      // Invert:
      var inverted = new Pear<int>[array.Length];
      var flags = new bool[array.Length];
      // For each i, the entry j = array[i] is written at slot array[j], which gives inverted[p(j)]
      // = j. With the default 0,2,1,6,3,4,5 the result is 0,2,1,4,5,6,3.
      for (int i = 0; i < array.Length; ++i)
      {
        // Look at the current pear:
        int original_location = array[i].Item;

        // We need to locate where THAT pear ends up going:
        int original_destination = array[original_location].Item;

        // If this location is already flagged, then something else also wants to go there:
        if (flags[original_destination])
        {
          // The first entry to claim a slot keeps it, and a later colliding entry is dropped.
          access.AddWarning("Colliding indices.", "An index map ought not contain two or more indices which map to the same location.");
          continue;
        }

        // Assign pear to the right position in the LIST:
        inverted[original_destination] = array[i];

        // Use for a sanity check
        flags[original_destination] = true;
      }

      // Slots that no entry claimed keep the default value of the array element.
      access.SetTwig(0, Garden.TwigFromPears(inverted));
    }
    #endregion
  }
}
