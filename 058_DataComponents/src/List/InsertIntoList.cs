/*
 * Inserts values into a copy of a list at positions given in terms of the original list. Indices
 * are processed in input order. After each insertion, every later index at or past the insertion
 * point moves up by one, so several values aimed at the same original index stay in their given
 * order. The values are consumed as a queue: the last one repeats if the indices outnumber them,
 * and any surplus goes in together at the final index.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-4309-4d30-b44f-56af12fd02a5")]
  [Author("ObleDor")]
  public sealed class InsertIntoList : Component
  {
    #region Constructor

    public InsertIntoList()
      : base(new Nomen("Insert Into List", "Insert values into a list at indexed locations.", "Data", "List", 1, Rank.Obscure))
    {
    }

    public InsertIntoList(IReader reader)
      : base(reader)
    {
    }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric(     "List", "Li", "List to modify.", Access.Twig, Requirement.MustExist)
                         .Set(new object?[] { "Apricot", "Banana", "Cherry", "Dewberry", "Eggplant" });
        inputs.AddGeneric(     "Items", "It", "Values to insert. If not specified, nulls will be inserted.", Access.Twig, Requirement.MayBeMissing)
                         .Set(new object?[] { "Lemon", "Lime", "Kumquat" });
        inputs.AddIndex(     "Indices", "Ix", "Insertion indices for each item. The indices refer to positions in the original list.", Access.Twig, Requirement.MustExist)
                .Set(        new      [] { 2, 2, 2 });
    }

    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddGeneric("Result", "Li", "List with inserted items.", Access.Twig);

    protected override void Process(IDataAccess access)
    {
      access.GetITwig( 0, out ITwig? list);
      access.GetITwig( 1, out ITwig? items);
      access.GetIndices( 2, list.LeafCount + 1, out Twig<int> indicesTwig);

      var indices = indicesTwig.NonNullItems.ToArray();
      if (indices.Length == 0)
      {
        access.AddError         ("Insufficient indices", $"The '{access.NameIn(2)}' input must provide at least one valid index.");
        access.SetTwig          (0, list);
        return;
      }

      var result = new List<IPear?>(list.ToPearArray(ToArrayMethod.Always));
      Queue < IPear ?> pears;
      // Without items, a queue holding one null makes a null be inserted at every index.
      if (items is null || items.LeafCount == 0)
        pears = new Queue<IPear?>(new IPear[1]);
      else
        pears = new Queue<IPear?>(items.Pears);

      for (int i = 0; i < indices.Length; i++)
      {
        var index = indices[i];
        // A negative index stops processing with an error, and this method sets no output in that
        // case.
        if (index < 0)
        {
          access.AddError("Out of range index.", $"The '{access.NameIn(2)}' input contains a negative index.");
          return;
        }
        // An index past the current end pads the list with nulls, so the insert lands exactly at
        // that position.
        while (index > result.Count)
          result.Add(null);

        // At the final index, all values still queued are inserted there together, in order.
        if (i == indices.Length - 1 && pears.Count > 1)
        {
          result.InsertRange(index, pears);
          break;
        }

        var item = pears.Dequeue();
        result.Insert(index, item);

        // Putting the last value back means that, once values run out, the same value is reused
        // for every remaining index.
        if (pears.Count == 0)
          pears.Enqueue(item);

        // Example with five items, values Lemon, Lime, Kumquat and indices 2, 2, 2. Lemon goes in
        // at 2 and the others shift to 3. Lime goes in at 3 and the last shifts to 4. Kumquat goes
        // in at 4. The result is Apricot, Banana, Lemon, Lime, Kumquat, Cherry, Dewberry,
        // Eggplant.
        for (int j = i + 1; j < indices.Length; j++)
        {
          if (indices[j] >= index)
            indices[j]++;
        }
      }

      access.SetTwig( 0, Garden.ITwigFromPears(result));
    }
  }
}
